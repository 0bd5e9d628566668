/*
 * Scripts the app through the camera review screen reached from the settings page and checks what
 * happens there: opening the screen, the marker filter modes, picking markers, and adding,
 * editing, deleting, fine-tuning and marking records as reviewed. Each test makes a fresh data
 * folder and seeds it with app records, a camera database, preferences or device places. It then
 * runs a command script that begins with Open. Finally it checks the printed screen changes and
 * the files the run left in the folder. Cam, WithCameras and SeedDatabase build the seeded data,
 * and Db, ImportedList and Markers read the results back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SpeedCam.Utility;
using Xunit;
using static SpeedCam.Tests.AppRun;

namespace SpeedCam.Tests
{
    /// <summary>The camera review screen, opened from the settings page.</summary>
    public class ReviewTests
    {
        /// <summary>
        /// allow grants the location permission, and after a one-second wait the two taps move from
        /// the settings page to the review screen, so every script built on this prefix starts
        /// there.
        /// </summary>
        const string Open = "allow\nwait 1\ntap btnSetting\ntap btn_record_verify\n";

        /// <summary>
        /// Builds a verified record with the Empty action. Only interval cameras get an alarm
        /// interval ("800"); the rest get null. The address "app " plus the latitude lets an
        /// assertion tell records apart by text, as the delete test does with "app 24.7955".
        /// </summary>
        static CamRecord Cam(string lat, string lon, string type, string heading = "0") => new CamRecord
        {
            Address = "app " + lat, limit = "60", direct = "南向北", Latitude = lat, Longitude = lon, CamHeading = heading,
            CamType = type, CamVerify = CamVerify.Verified, CamAction = CamAction.Empty, CamAlarmInterval = type == CamType.Interval ? "800" : null,
        };

        /// <summary>A data folder whose camera database holds these records under keys a0, a1, …</summary>
        static string WithCameras(params CamRecord[] cams)
        {
            // Each call gets its own folder, so tests do not share seeded data.
            var dir = NewDataDir();
            // Pairing each record with its index gives the keys a0, a1, a2 in argument order, and
            // the tests read those keys back from CamRecords.Data.
            SeedDatabase(dir, new { SpeedCam = new { CamRecords = new { Data = cams.Select((c, i) => (c, i)).ToDictionary(p => "a" + p.i, p => p.c) } } });
            return dir;
        }

        /// <summary>
        /// An anonymous type cannot have a property name that starts with a digit, so names like
        /// _00 and _010 are written with a leading underscore. The Replace turns every quoted text
        /// beginning "_0" into "0", so _010 becomes "010". This rewrites values as well as keys.
        /// </summary>
        static void SeedDatabase(string dir, object tree) => AppRun.SeedDatabase(dir, JObject.Parse(JsonConvert.SerializeObject(tree).Replace("\"_0", "\"0")));

        /// <summary>
        /// Reads firebase/&lt;name&gt;.json from the data folder. The default name is the camera
        /// database, and passing "camdata.example" reads the list index file instead.
        /// </summary>
        static JToken Db(string dir, string name = "camera-db.example") => JObject.Parse(File.ReadAllText(Path.Combine(dir, "firebase", name + ".json")));

        /// <summary>
        /// The imported list is kept in preferences as a JSON string under the CSV file name, so it
        /// is parsed twice: once by Prefs, then as the string value.
        /// </summary>
        static List<CamRecord> ImportedList(string dir) => JsonConvert.DeserializeObject<List<CamRecord>>((string)Prefs(dir)["NPA_TD1_20230220.csv"]);

        /// <summary>Tags of the markers visible in the last full screen of the output.</summary>
        static List<string> Markers(string output)
        {
            // Throws if the output holds no "> screen" command, so every script read this way has
            // to end with one.
            var screen = output.Substring(output.LastIndexOf("> screen"));
            // Untagged "  marker -" lines are the pilot bitmap and are skipped. For "  marker 0
            // @24.79,121.0", splitting on spaces gives "", "", "marker", "0", so index 3 is the
            // tag.
            return screen.Split('\n').Where(l => l.StartsWith("  marker ") && !l.StartsWith("  marker -")).Select(l => l.Split(' ')[3]).ToList();
        }

        [Fact]
        public void OpeningMergesTheChangeLogImportsTheListMarksVerifiedAndFillsTheDistances()
        {
            var dir = NewDataDir();
            // The saved change number is 10, and the last verify position is the place the map is
            // expected to open on.
            Seed(dir, new[] { new CamRecord { CamKey = "local", Address = "local", Latitude = "24.80", Longitude = "121.0", CamVerify = CamVerify.Verified, CamAction = CamAction.Empty } },
                new { RecordChangeNo = 10, GPSLatitudeLastVerify = 24.79, GPSLongitudeLastVerify = 121.01 });
            var added = Cam("24.7949", "121.0012", null);
            added.CamKey = "new";
            added.CamAction = CamAction.Add;
            // Following the numbering in SettingsTests.Database, the path 00/01/010 holds change
            // number 10. The log's counter stands at 11, one past it. The added record has no
            // type, and the assertions expect it to come out Fixed.
            SeedDatabase(dir, new { SpeedCam = new { CamRecordChanges = new { CamRecordChangeNo = 11, Data = new { _00 = new { _01 = new { _010 = added } } } } } });
            // The index file marks list row 3 under entry "0", which the assertions check as a
            // verified row whose marker is gone.
            File.WriteAllText(Path.Combine(dir, "firebase", "camdata.example.json"), "{\"DataGovTw\":{\"NPA_TD1_20230220\":{\"ChangeNo\":1,\"Index\":{\"0\":3}}}}");

            var output = RunIn(dir, Open + "wait 1.5\nscreen");

            var app = AppList(dir);
            Assert.Equal(new[] { "local", "new" }, app.Select(r => r.CamKey));
            Assert.Equal(new[] { CamType.Fixed, CamType.Fixed }, app.Select(r => r.CamType));
            // Markers 0 and 1 are the two app records, and 10000 plus the row number marks a list
            // row. 10003 is absent because row 3 is the verified one.
            Assert.Equal(new[] { "0", "1", "10000", "10001", "10002", "10004", "10005", "10006" }, Markers(output).OrderBy(t => t));
            Assert.Contains("  map @24.79,121.01 zoom 16", output);
            var list = ImportedList(dir);
            Assert.Equal(CamVerify.Verified, list[3].CamVerify);
            // The distances are stored as a JSON string under the list key plus "Dist", one entry
            // per list row.
            var dist = JsonConvert.DeserializeObject<List<double>>((string)Prefs(dir)["NPA_TD1_20230220.csvDist"]);
            Assert.Equal(7, dist.Count);
            Assert.InRange(dist[0], 30, 60);
            Assert.Equal(1000, dist[6]);
        }

        [Theory]
        [InlineData("經國路一段區間測速起點", "西向東", CamType.Interval)]
        [InlineData("光復路至公道五路", "北向南", CamType.Interval)]
        [InlineData("中華路二段科技執法路口", "南向北", CamType.TechLawEnforce)]
        [InlineData("科技執法區間", "東向西", CamType.TechLawEnforce)]
        [InlineData("東大路與食品路口", "多向", CamType.TechLawEnforce)]
        [InlineData("光復路二段與建功路口", "南向北", CamType.Fixed)]
        public void ListRecordsWithoutATypeGetOneFromTheirAddressAndDirection(string address, string direct, string type)
        {
            // Each case writes preferences directly with one unverified record that has no
            // CamType. Opening the review screen must then assign a type. An address holding 科技執法
            // gives tech enforcement even when it also holds 區間. A 多向 direction also gives tech
            // enforcement.
            var dir = NewDataDir();
            var kept = new[] { new CamRecord { Address = address, direct = direct, Latitude = "24.79", Longitude = "121.0", CamVerify = CamVerify.Unverified } };
            File.WriteAllText(Path.Combine(dir, "preferences.json"), JsonConvert.SerializeObject(new Dictionary<string, string> { ["NPA_TD1_20230220.csv"] = JsonConvert.SerializeObject(kept) }));
            RunIn(dir, Open);
            Assert.Equal(type, ImportedList(dir)[0].CamType);
        }

        [Fact]
        public void TheCsvImportTypesEachRow()
        {
            // With nothing seeded, the list comes from the CSV import: seven rows, typed row by
            // row, all Unverified with the None action.
            var dir = NewDataDir();
            RunIn(dir, Open);
            var list = ImportedList(dir);
            Assert.Equal(new[] { CamType.Fixed, CamType.Fixed, CamType.Interval, CamType.Interval, CamType.TechLawEnforce, CamType.TechLawEnforce, CamType.Fixed }, list.Select(r => r.CamType));
            Assert.All(list, r => Assert.Equal((CamVerify.Unverified, CamAction.None), (r.CamVerify, r.CamAction)));
            Assert.Equal(("光復路二段與建功路口", "24.794500", "121.001200", "南向北", "50"), (list[0].Address, list[0].Latitude, list[0].Longitude, list[0].direct, list[0].limit));
        }

        // a0 stands 44 m from list row 0; a1 (an interval zone) is nearest to rows 2 (667 m) and 5 (831 m); row 4 is 842 m from a0.
        [Theory]
        [InlineData("1: 舊 + 新", "0 1 10000 10001 10002 10003 10004 10005 10006")]
        [InlineData("2: 舊 + 新 > 1000 M", "0 1 10001 10003 10006")]
        [InlineData("3: 新 > 1000 M", "10001 10003 10006")]
        [InlineData("4: 舊 + 新 > 100 M", "0 1 10001 10002 10003 10004 10005 10006")]
        [InlineData("5: 新 > 100 M", "10001 10002 10003 10004 10005 10006")]
        [InlineData("6: 舊 + 新 區間", "1 10002 10003")]
        public void MarkerModesFilterByDistanceToAppCamerasAndType(string mode, string visible)
        {
            // Two app cameras, a Fixed one (marker 0) and an Interval one (marker 1), are set
            // against the seven list rows whose distances are given above.
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed), Cam("24.8072", "120.9958", CamType.Interval));
            var output = RunIn(dir, Open + "wait 1.5\ntap btnMarkerVisible\npress " + mode + "\nscreen");
            // Sorting by length and then by text puts 0 and 1 before the 1000x tags. The cases
            // follow from the distances: beyond 1000 m leaves rows 1, 3 and 6, since rows 0, 2, 4
            // and 5 lie at 44, 667, 842 and 831 m. Beyond 100 m drops only row 0. The 新-only modes
            // leave out the app markers, and 區間 keeps the interval zone with rows 2 and 3.
            Assert.Equal(visible, string.Join(" ", Markers(output).OrderBy(t => t.Length).ThenBy(t => t)));
        }

        [Fact]
        public void PickingAMarkerShowsItsInfoTurnsThePilotAndIsWhereTheNextOpeningStarts()
        {
            // A heading of 45 is what the pilot rotation and the street view bearing are checked
            // against.
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed, "45"));
            var output = RunIn(dir, Open + "marker 0\nmap 24.7960 121.0030");
            var pick = Of(output, "marker 0");
            Assert.Contains("+   marker 0 @24.7949,121.0012 hue 120 | app 24.7949 | 固定測速, 南向北, 限速 60 (info shown)", pick);
            Assert.Contains("+   marker - @24.7949,121.0012 bitmap rotation 45", pick);
            Assert.Contains("+   street view @24.7949,121.0012 bearing 45", pick);
            // Tapping the map moves the pilot and street view to the tapped point and keeps the
            // picked marker's bearing of 45.
            var tap = Of(output, "map");
            Assert.Contains("+   marker - @24.796,121.003 bitmap rotation 45", tap);
            Assert.Contains("+   street view @24.796,121.003 bearing 45", tap);

            // A second run on the same folder opens on the last picked marker, not on the point
            // tapped afterwards.
            output = RunIn(dir, Open + "screen");
            Assert.Contains("  map @24.7949,121.0012 zoom 16", output);
            Assert.Contains("  street view @24.7949,121.0012 bearing 45", output);
        }

        [Fact]
        public void FarFromEveryCameraOnlyAPickedMarkerCanBeReviewed()
        {
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed));
            // At 25.3,121.6 with nothing picked, the first tap on btnRecordVerify opens no dialog.
            // After marker 0 is picked and the map moves back out, the second tap offers the five
            // review options.
            var output = RunIn(dir, Open + "map 25.3 121.6\ntap btnRecordVerify\nmarker 0\nmap 25.3 121.6\ntap btnRecordVerify");
            Assert.DoesNotContain("dialog:", Of(output, "tap btnRecordVerify"));
            Assert.Contains("+ dialog: 測速照相 - 審查選項 | items: 新增 / 修改 / 刪除 / 位置微調 / 移至已讀", Of(output, "tap btnRecordVerify", 2));
        }

        [Fact]
        public void AddingARecordPutsItInTheDatabaseAndTheAppList()
        {
            var dir = NewDataDir();
            // The map centre 24.7950,121.0 becomes the new record's position. The typed 500
            // becomes the interval, and the address, direction and limit 70 come from the
            // following menus.
            var output = RunIn(dir, Open + "map 24.7950 121.0\ntap btnRecordVerify\npress 新增\npress 區間測速\ntype dialog 500\npress 確定\npress 光復路二段與建功路口\npress 南向北\npress 70\npress 確定");
            Assert.Contains("+   marker 0 @24.795,121 hue 30 | 光復路二段與建功路口 | 區間測速, 南向北, 限速 70，區間 500 M", Of(output, "press 確定", 2));
            var stored = ((JObject)Db(dir)["SpeedCam"]["CamRecords"]["Data"]).Properties().Single();
            // The database key and the record's CamKey must agree.
            Assert.Equal(("Interval", "500", "70", "24.795", stored.Name), ((string)stored.Value["CamType"], (string)stored.Value["CamAlarmInterval"], (string)stored.Value["limit"], (string)stored.Value["Latitude"], (string)stored.Value["CamKey"]));
            // In an empty database the first change lands at 00/00/00, number 0 under the Database
            // numbering.
            Assert.Equal(CamAction.Add, (string)Db(dir)["SpeedCam"]["CamRecordChanges"]["Data"]["00"]["00"]["00"]["CamAction"]);
            Assert.Equal(stored.Name, Assert.Single(AppList(dir)).CamKey);
        }

        [Fact]
        public void CancelOrANonNumericIntervalChangesNothing()
        {
            var dir = NewDataDir();
            // Three attempts are made: a non-numeric interval confirmed, a cancel on the type
            // menu, and a cancel on the options dialog. None reaches the location prompt 相機地點.
            var output = RunIn(dir, Open + "tap btnRecordVerify\npress 新增\npress 區間測速\ntype dialog abc\npress 確定\ntap btnRecordVerify\npress 新增\npress 取消\ntap btnRecordVerify\npress 取消");
            Assert.DoesNotContain("相機地點", output);
            Assert.DoesNotContain("+   marker 0", output);
            // Passes when the database file was never written or when it holds no record data.
            Assert.False(File.Exists(Path.Combine(dir, "firebase", "camera-db.example.json")) && Db(dir)["SpeedCam"]?["CamRecords"]?["Data"] != null);
            Assert.Empty(AppList(dir));
        }

        [Fact]
        public void EditingAnAppRecordUpdatesItAndEditingAListRecordCopiesItIn()
        {
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed));
            // The first pass edits app record a0 with a typed address. The second edits list row 1
            // (marker 10001), which copies it into the database as a second record instead of
            // changing a0.
            var output = RunIn(dir, Open + "marker 0\ntap btnRecordVerify\npress 修改\npress 科技執法\npress 自行輸入\ntype dialog 新地址\npress 確定\npress 東向西\npress 50\npress 確定\n"
                + "marker 10001\ntap btnRecordVerify\npress 修改\npress 固定測速\npress 公道五路三段\npress 東向西\npress 60\npress 確定");
            var data = (JObject)Db(dir)["SpeedCam"]["CamRecords"]["Data"];
            Assert.Equal(("新地址", "TechLawEnforce", "50", "東向西"), ((string)data["a0"]["Address"], (string)data["a0"]["CamType"], (string)data["a0"]["limit"], (string)data["a0"]["direct"]));
            Assert.Equal(2, data.Count);
            Assert.Equal(new[] { "新地址", "公道五路三段" }, AppList(dir).Select(r => r.Address));
            // The index entry records which list row was copied in.
            Assert.Equal(1, (int)Db(dir, "camdata.example")["DataGovTw"]["NPA_TD1_20230220"]["Index"]["0"]);
            var row = ImportedList(dir)[1];
            // The copied list row keeps no CamKey and is left Verified with the Delete action, and
            // its marker 10001 gives way to app marker 1.
            Assert.Equal(("公道五路三段", null, CamVerify.Verified, CamAction.Delete), (row.Address, row.CamKey, row.CamVerify, row.CamAction));
            Assert.Contains("+   marker 1 @24.7876,121.0083 hue 120 | 公道五路三段 | 固定測速, 東向西, 限速 60", output);
            Assert.Contains("-   marker 10001", Of(output, "press 確定", 3));
        }

        [Fact]
        public void DeletingOneAppRecordLeavesTheOthersMarkersOnTheirOwnRecords()
        {
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed), Cam("24.7955", "121.0020", CamType.Fixed), Cam("24.7960", "121.0030", CamType.Fixed));
            // Marker 0 is picked and deleted twice in a row.
            var output = RunIn(dir, Open + "marker 0\ntap btnRecordVerify\npress 刪除\npress 確定\nmarker 0\ntap btnRecordVerify\npress 刪除\npress 確定");
            // After the first deletion, marker 0 stands for the record that was a1, as this
            // location line shows, so a0 and a1 go and a2 stays.
            Assert.Contains("相機地點：app 24.7955", Of(output, "press 刪除", 2));
            Assert.Equal(new[] { "a2" }, ((JObject)Db(dir)["SpeedCam"]["CamRecords"]["Data"]).Properties().Select(p => p.Name));
            Assert.Equal("a2", Assert.Single(AppList(dir)).CamKey);
        }

        [Fact]
        public void DeletingRemovesAnAppRecordOrLogsAListRecord()
        {
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed));
            var output = RunIn(dir, Open + "marker 0\ntap btnRecordVerify\npress 刪除\npress 確定\nmarker 10003\ntap btnRecordVerify\npress 刪除\npress 確定");
            // Deleting the only app record leaves CamRecords.Data null rather than an empty
            // object.
            Assert.Null(Db(dir)["SpeedCam"]["CamRecords"]["Data"]);
            Assert.Empty(AppList(dir));
            Assert.Contains("-   marker 0", Of(output, "press 確定"));
            // Deleting list row 3 sets index entry "0" to 3 and removes marker 10003.
            Assert.Equal(3, (int)Db(dir, "camdata.example")["DataGovTw"]["NPA_TD1_20230220"]["Index"]["0"]);
            Assert.Contains("-   marker 10003", Of(output, "press 確定", 2));
        }

        [Fact]
        public void FineTuningMovesTheRecordOnlyWhenFinished()
        {
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed));
            // The first pass moves south once and cancels. The second moves north twice, then west
            // once, and finishes.
            var output = RunIn(dir, Open + "marker 0\ntap btnRecordVerify\npress 位置微調\ntap btnShiftS\ntap btnShiftCancel\n"
                + "marker 0\ntap btnRecordVerify\npress 位置微調\ntap btnShiftN\ntap btnShiftN\ntap btnShiftW\ntap btnShiftFinish");
            Assert.Contains("+   btnShiftFinish \"完成\"", Of(output, "press 位置微調"));
            // One step is 0.000005 degrees: 24.7949 minus one step gives 24.794895.
            Assert.Contains("+   marker 0 @24.794895,121.0012", Of(output, "tap btnShiftS"));
            Assert.Contains("+   marker 0 @24.7949,121.0012", Of(output, "tap btnShiftCancel"));
            // Two north steps give 24.7949 + 0.00001 = 24.79491, and one west step gives 121.0012
            // − 0.000005 = 121.001195. Only this finished position is stored, with an Update
            // change.
            Assert.Contains("+   marker 0 @24.79491,121.001195", Of(output, "tap btnShiftW"));
            var stored = Db(dir)["SpeedCam"]["CamRecords"]["Data"]["a0"];
            // Rounding to six places absorbs floating-point error in the stored coordinates.
            Assert.Equal((24.79491, 121.001195), (System.Math.Round((double)stored["Latitude"], 6), System.Math.Round((double)stored["Longitude"], 6)));
            Assert.Equal(CamAction.Update, (string)Db(dir)["SpeedCam"]["CamRecordChanges"]["Data"]["00"]["00"]["00"]["CamAction"]);
        }

        [Fact]
        public void MarkingReviewedHidesTheRecord()
        {
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed));
            // 移至已讀 sets CamVerify to Reviewed in both the database and the app list, and removes
            // the marker.
            var output = RunIn(dir, Open + "marker 0\ntap btnRecordVerify\npress 移至已讀\npress 確定");
            Assert.Equal(CamVerify.Reviewed, (string)Db(dir)["SpeedCam"]["CamRecords"]["Data"]["a0"]["CamVerify"]);
            Assert.Equal(CamVerify.Reviewed, Assert.Single(AppList(dir)).CamVerify);
            Assert.Contains("-   marker 0", Of(output, "press 確定"));
        }

        [Fact]
        public void TheDevicesKnownPlacesAnswerTheQueryAndTheGoogleAddressesOfANewRecord()
        {
            var dir = WithCameras(Cam("24.7949", "121.0012", CamType.Fixed));
            // The device's known places answer both the location query and the Google address
            // menu.
            File.WriteAllText(Path.Combine(dir, "device.json"), "{\"Places\":[{\"Address\":\"新竹市東區中華路二段445號\",\"Latitude\":24.8016,\"Longitude\":120.9716},"
                + "{\"Address\":\"新竹市東區光復路二段101號\",\"Latitude\":24.796,\"Longitude\":121.001}]}");
            var output = RunIn(dir, Open + "type edtQueryLocation 中華路\ntap btnQueryLocation\ntype edtQueryLocation 台北101\ntap btnQueryLocation\n"
                + "marker 0\ninfo 0 long\ninfo 0\nstreet 24.7990 120.9850\nstreet 200\n"
                + "tap btnRecordVerify\npress 新增\npress 固定測速\npress Google 地址\npress 自行輸入\npress 確定\npress 南向北\npress 50\npress 確定");
            // 中華路 occurs in the first place's address, so the map and street view move there.
            // 台北101 occurs in neither address and gets the toast.
            var found = Of(output, "tap btnQueryLocation");
            Assert.Contains("+   map @24.8016,120.9716 zoom 16", found);
            Assert.Contains("+   street view @24.8016,120.9716", found);
            Assert.Contains("toast: 問不到", Of(output, "tap btnQueryLocation", 2));
            Assert.Contains("+   edtQueryLocation \"app 24.7949\"", Of(output, "info 0 long"));
            // A long press on the info copies the address into the query box; a plain tap hides
            // the info.
            Assert.Contains("-   marker 0 @24.7949,121.0012 hue 120 | app 24.7949 | 固定測速, 南向北, 限速 60 (info shown)", Of(output, "info 0\n"));
            Assert.Contains("+   map @24.799,120.985 zoom 16", Of(output, "street 24"));
            Assert.Contains("+   marker - @24.799,120.985 bitmap rotation 200", Of(output, "street 200"));
            Assert.Contains("items: 新竹市東區中華路二段445號 / 新竹市東區光復路二段101號 |", Of(output, "press Google"));
            var added = AppList(dir)[1];
            // The new record takes the first place's address, the street view bearing of 200 and
            // the street view latitude 24.799.
            Assert.Equal(("新竹市東區中華路二段445號", "200", "24.799"), (added.Address, added.CamHeading, added.Latitude));
        }
    }
}
