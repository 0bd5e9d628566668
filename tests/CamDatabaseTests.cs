/*
 * Exercises CamDatabase against the file-backed database selected through FIREBASE_DATA_DIR, and
 * checks the JSON tree it leaves in camera-db.example.json. xUnit builds a new instance for each
 * test, so each test gets its own temp folder. The process-wide environment variables stay
 * consistent because the assembly turns off parallel test runs. The tests cover the numbered
 * change log and its bucket paths, reading and merging changes into a local list, and whole-record
 * reads and deletes. They also cover feedback records, photo links, backup copies and tracked
 * positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SpeedCam.Utility;
using Xunit;

namespace SpeedCam.Tests
{
    /// <summary>The data layer against the Firebase replacement, each test in a fresh database folder.</summary>
    public class CamDatabaseTests
    {
        readonly string dir = AppRun.NewDataDir();
        readonly CamDatabase db = new CamDatabase();

        public CamDatabaseTests()
        {
            // Points the database at this test's folder and sets the latency to zero, so the
            // awaited calls do not wait.
            Environment.SetEnvironmentVariable("FIREBASE_DATA_DIR", dir);
            Environment.SetEnvironmentVariable("FIREBASE_LATENCY_MS", "0");
        }

        /// <summary>
        /// Builds a verified record at 24.8, 121.0 whose Address is "A" plus its key, so copies can
        /// be told apart by address.
        /// </summary>
        static CamRecord Cam(string key, string action = null, string verify = CamVerify.Verified, string limit = "60") =>
            new CamRecord { CamKey = key, CamAction = action, CamVerify = verify, limit = limit, Latitude = "24.8", Longitude = "121.0", Address = "A" + key };

        JToken Tree() => JObject.Parse(File.ReadAllText(Path.Combine(dir, "camera-db.example.json")));

        /// <summary>
        /// Sets the counter to from, then logs count Add changes, so change number n carries key
        /// "k"+n. For example, LogChanges(40, 22) writes k40 to k61 and leaves the counter at 62.
        /// </summary>
        async Task LogChanges(int from, int count)
        {
            await new FireDatabase("https://camera-db.example").Put("SpeedCam/CamRecordChanges/CamRecordChangeNo", from);
            for (int i = 0; i < count; i++) await db.AddCamRecordChange(Cam("k" + (from + i)), CamAction.Add);
        }

        [Fact]
        public async Task ChangesAreFiledInBucketsOfHundredsAndTens()
        {
            await new FireDatabase("https://camera-db.example").Put("SpeedCam/CamRecordChanges/CamRecordChangeNo", 1234);
            var cam = Cam("k1", CamAction.Empty);
            await db.AddCamRecordChange(cam, CamAction.Delete);
            // Worked trace for number 1234: 1234/100 = 12 gives the hundreds bucket "012",
            // (1234/10)%10 = 3 gives the tens bucket "03", and the full number padded to five
            // digits gives "01234". The stored change carries Delete, while the caller's record
            // keeps its own Empty action.
            Assert.Equal(CamAction.Delete, (string)Tree()["SpeedCam"]["CamRecordChanges"]["Data"]["012"]["03"]["01234"]["CamAction"]);
            Assert.Equal(1235, await db.GetCamRecordChangeNo());
            Assert.Equal(CamAction.Empty, cam.CamAction);
            Assert.Equal("k1", (await db.GetCamRecordChange(1234)).CamKey);
        }

        [Theory]
        [InlineData(40, 22, 47, 15)]    // up to 50 behind: buckets of ten 4x, 5x, 6x
        [InlineData(0, 200, 120, 80)]   // 51 to 500 behind: buckets of a hundred
        [InlineData(0, 200, 150, 50)]
        public async Task ChangesFromANumberAreThoseUpToTheCounter(int first, int count, int from, int expected)
        {
            // Rows traced: LogChanges(40, 22) then from 47 yields k47 to k61, which is 15 changes.
            // LogChanges(0, 200) then from 120 yields 80 changes, and from 150 yields 50. Keys are
            // compared sorted, so bucket read order does not matter.
            await LogChanges(first, count);
            var changes = await db.GetCamRecordChangesFrom(from);
            Assert.Equal(Enumerable.Range(from, expected).Select(n => "k" + n).OrderBy(k => k), changes.Select(c => c.CamKey).OrderBy(k => k));
        }

        [Fact]
        public async Task ChangesFromAreEmptyWhenUpToDateAndNullWhenAheadOrTooFarBehind()
        {
            // The counter ends at 602. From 602 nothing is missing, so the result is empty. 603 is
            // ahead of the counter and 101 is 501 behind, past the 500 limit, so both return null.
            await LogChanges(600, 2);
            Assert.Empty(await db.GetCamRecordChangesFrom(602));
            Assert.Null(await db.GetCamRecordChangesFrom(603));
            Assert.Null(await db.GetCamRecordChangesFrom(101));
        }

        [Fact]
        public async Task RecordsFromChangesMergeTheLastChangeOfEachCamera()
        {
            // Worked case: local holds k1 and k2. k1 is updated in place to limit 80, k2 is
            // removed, and k3 and k4 are appended. k5 was added and then deleted, so its last
            // change drops it. k4, marked Feedback, keeps its Add action while k3 ends with Empty.
            await new FireDatabase("https://camera-db.example").Put("SpeedCam/CamRecordChanges/CamRecordChangeNo", 10);
            await db.AddCamRecordChange(Cam("k1", limit: "80"), CamAction.Update);
            await db.AddCamRecordChange(Cam("k2"), CamAction.Delete);
            await db.AddCamRecordChange(Cam("k3"), CamAction.Add);
            await db.AddCamRecordChange(Cam("k4", verify: CamVerify.Feedback), CamAction.Add);
            await db.AddCamRecordChange(Cam("k5"), CamAction.Add);
            await db.AddCamRecordChange(Cam("k5"), CamAction.Delete);
            var local = new List<CamRecord> { Cam("k1", CamAction.Empty), Cam("k2", CamAction.Empty) };

            var merged = await db.GetCamRecordsFromChanges(local, 10);

            Assert.Same(local, merged);
            Assert.Equal(new[] { "k1", "k3", "k4" }, merged.Select(r => r.CamKey));
            Assert.Equal("80", merged[0].limit);
            Assert.Equal(new[] { CamAction.Empty, CamAction.Empty, CamAction.Add }, merged.Select(r => r.CamAction));
        }

        [Fact]
        public async Task RecordsFromChangesReloadEverythingWhenTheLogCannotCoverTheGap()
        {
            var added = await db.AddCamRecord(Cam(null, limit: "70"));
            // The log cannot supply changes from number 5 here, so the full record set replaces
            // the local list. That drops "old" and leaves only the record added above.
            var merged = await db.GetCamRecordsFromChanges(new List<CamRecord> { Cam("old") }, 5);
            Assert.Equal(added.CamKey, Assert.Single(merged).CamKey);
            Assert.Equal("70", merged[0].limit);
        }

        [Fact]
        public async Task AnUnreadableChangeCounterStopsTheChangeInsteadOfRestartingTheLog()
        {
            await LogChanges(0, 1);
            await new FireDatabase("https://camera-db.example").Put("SpeedCam/CamRecordChanges/CamRecordChangeNo", "x");
            // With the counter set to "x", the add must throw. Change 0 and the counter value must
            // stay as they were, rather than the log restarting from zero.
            await Assert.ThrowsAnyAsync<Exception>(() => db.AddCamRecordChange(Cam("k1"), CamAction.Add));
            Assert.Equal("k0", (await db.GetCamRecordChange(0)).CamKey);
            Assert.Equal("x", (string)Tree()["SpeedCam"]["CamRecordChanges"]["CamRecordChangeNo"]);
        }

        [Fact]
        public async Task ARecordReadsByItsKeyAndAsNullOnceDeleted()
        {
            // Adding a record with a null key returns it with a generated key, which the later
            // reads use.
            var added = await db.AddCamRecord(Cam(null, limit: "70"));
            Assert.Equal((added.CamKey, "70"), ((await db.GetCamRecord(added.CamKey)).CamKey, (await db.GetCamRecord(added.CamKey)).limit));
            await db.DeleteCamRecord(added);
            Assert.Null(await db.GetCamRecord(added.CamKey));
        }

        [Fact]
        public async Task FeedbackIsDerivedAddedUpdatedListedAndDeleted()
        {
            // A derived feedback points at its parent camera, has an empty key until it is added,
            // and carries the phone id.
            var feedback = db.DeriveCamFeedback(Cam("c1"), "phone");
            Assert.Equal(("c1", "", "phone"), (feedback.CamParentKey, feedback.CamKey, feedback.PhoneID));
            feedback = await db.AddCamFeedback(feedback);
            feedback.limit = "50";
            await db.UpdateCamFeedback(feedback);
            var listed = Assert.Single(await db.GetCamFeedbacks());
            Assert.Equal((feedback.CamKey, "50", "c1"), (listed.CamKey, listed.limit, listed.CamParentKey));
            await db.DeleteCamFeedback(feedback);
            Assert.Empty(await db.GetCamFeedbacks());
            Assert.Equal(3, await db.GetCamFeedbackNo());
        }

        [Fact]
        public async Task PhotosAreStoredLinkedMovedAndDeleted()
        {
            var cam = Cam("c1");
            var other = Cam("c2");
            byte[] jpeg = { 0xFF, 0xD8, 1, 2, 3 };
            // The bytes read back through FileDatabase from the photo's object must match the
            // stream that was stored.
            await db.AddPhoto(cam, new MemoryStream(jpeg));
            var photo = Assert.Single(await db.GetPhotoList(cam));
            using (var copy = new MemoryStream())
            {
                await (await new FileDatabase().GetFile(photo.Object)).CopyToAsync(copy);
                Assert.Equal(jpeg, copy.ToArray());
            }

            // Moving the links makes the same stored object appear under the other camera, and
            // removes it from the first.
            await db.MovePhotoLinks(cam, other);
            Assert.Empty(await db.GetPhotoList(cam));
            Assert.Equal(photo.Object, Assert.Single(await db.GetPhotoList(other)).Object);

            var link = await db.AddPhotoLink(cam, photo);
            await db.DeletePhotoLink(cam, link);
            Assert.Empty(await db.GetPhotoList(cam));

            await db.DeletePhotos(other);
            Assert.Empty(await db.GetPhotoList(other));
            // Once the photos are deleted, asking for a URL of the removed photo must throw.
            await Assert.ThrowsAnyAsync<Exception>(() => db.GetPhotoUrl(other, photo));
        }

        [Fact]
        public async Task BackupCopiesEachNextRecordOnceAndTrackedPositionsPileUp()
        {
            var list = new List<CamRecord> { Cam("a"), Cam("b", CamAction.Add), Cam("c"), Cam("d") };
            // Five calls over four records: each record is copied once, with no duplicate from the
            // fifth call. The copies come back with verify and action cleared, including b's Add,
            // and CamUpdateNo ends at 4.
            for (int i = 0; i < 5; i++) await db.BackupNextRecord(list);
            var copies = await db.GetCamRecords();
            Assert.Equal(new[] { "Aa", "Ab", "Ac", "Ad" }, copies.Select(c => c.Address).OrderBy(a => a));
            Assert.Equal((CamVerify.Empty, CamAction.Empty), (copies[0].CamVerify, copies[0].CamAction));
            Assert.Equal(4, (int)Tree()["SpeedCam"]["CamRecords"]["CamUpdateNo"]);

            // Two positions for the same camera are both kept under its key, in the order they
            // were added.
            await db.AddCamTracked(Cam("c1"), new Android.Locations.Location("gps") { Latitude = 24.8, Speed = 20 });
            await db.AddCamTracked(Cam("c1"), new Android.Locations.Location("gps") { Latitude = 24.9, Speed = 20 });
            var tracked = (JObject)Tree()["SpeedCam"]["CamTracked"]["Data"]["c1"];
            Assert.Equal(new[] { 24.8, 24.9 }, tracked.Properties().Select(p => (double)p.Value["Latitude"]));
        }
    }
}
