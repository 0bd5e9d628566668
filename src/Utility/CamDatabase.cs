/*
 * Reads and writes speed camera data in a Firebase Realtime Database under SpeedCam: camera
 * records, feedback records, a numbered change log, counters, photo links through FileDatabase,
 * and tracked positions. Each add, delete or update of a camera record first bumps CamRecordNo,
 * then writes Data, then appends a clone tagged with the action to CamRecordChanges under the
 * number taken from CamRecordChangeNo. A client that holds a list and the change number it last
 * saw passes both to GetCamRecordsFromChanges. That method reads the log from that number up to
 * the counter and replays it onto the list, or reloads everything when the gap is negative or too
 * large. Counters are read and then written in separate calls, and the database methods share the
 * one client chosen at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Database;
using Firebase.Database.Query;
using System.IO;

namespace SpeedCam.Utility
{
    public class CamDatabase
    {
        FirebaseClient firebaseClient = new FirebaseClient("https://camera-db.example");

        string urlBase = "https://camera-db.example";
                
        /// <summary>
        /// A null url keeps the default address for both the client and urlBase; any other value
        /// replaces both.
        /// </summary>
        public CamDatabase (string url = null)
        {
            if(url != null)
            { 
                urlBase = url;

                firebaseClient = new FirebaseClient(url);
            }
        }

        #region CamRecordChanges

        public async Task AddCamRecordChange(CamRecord record, string action)
        {
            // AddCamRecordChangeNo returns the counter after the increment, so subtracting 1 gives
            // this change its own number. A counter of 237 becomes 238, and the change is stored
            // as number 237, so the counter names the next free slot.
            int changeNo = await AddCamRecordChangeNo(1) - 1;

            CamRecord recordWithAction = record.Clone();

            recordWithAction.CamAction = action;

            // Changes are stored three levels deep: by hundreds, then by tens, then by full
            // number, each prefixed with "0". For 237, sL1 is "02", sL2 is "03" and the leaf is
            // "0237", giving Data/02/03/0237. A tens node holds up to 10 changes and a hundreds
            // node up to 100, which is what the grouped readers below fetch.
            string sL1 = "0" + (changeNo / 100).ToString();
            string sL2 = "0" + (changeNo % 100 / 10).ToString();
            await firebaseClient
                    .Child("SpeedCam/CamRecordChanges/Data")
                    .Child(sL1)
                    .Child(sL2)
                    .Child("0" + changeNo.ToString())
                    .PutAsync(recordWithAction);

        }

        /// <summary>
        /// Reads one change by number using the same path scheme as AddCamRecordChange.
        /// </summary>
        public async Task<CamRecord> GetCamRecordChange(int no)
        {
            string sL1 = "0" + (no / 100).ToString();
            string sL2 = "0" + (no % 100 / 10).ToString();
            return await firebaseClient
                    .Child("SpeedCam/CamRecordChanges/Data")
                    .Child(sL1)
                    .Child(sL2)
                    .Child("0" + no.ToString())
                    .OnceSingleAsync<CamRecord>();

        }

        /// <summary>
        /// Reads the whole tens node that holds no. For no = 237 it returns whichever of changes
        /// 230 to 239 exist, not only those from 237 on. It gives null when the node is missing.
        /// </summary>
        public async Task<List<CamRecord>> GetCamRecordChange10 (int no)
        {
            string sL1 = "0" + (no / 100).ToString();
            string sL2 = "0" + (no % 100 / 10).ToString();
            var dic = await firebaseClient
                    .Child("SpeedCam/CamRecordChanges/Data")
                    .Child(sL1)
                    .Child(sL2)
                    .OnceSingleAsync<Dictionary<string, CamRecord>>();

            if (dic == null)
            {
                return null;
            }

            return dic.Select(d => d.Value).ToList();

        }

        /// <summary>
        /// Reads the hundreds node holding no, which is a map of tens nodes, and flattens both
        /// levels into one list. For no = 237 that is every stored change from 200 to 299. It gives
        /// null when the node is missing.
        /// </summary>
        public async Task<List<CamRecord>> GetCamRecordChange100(int no)
        {
            string sL1 = "0" + (no / 100).ToString();
            var dic1 = await firebaseClient
                    .Child("SpeedCam/CamRecordChanges/Data")
                    .Child(sL1)
                    .OnceSingleAsync<Dictionary<string, Dictionary<string, CamRecord>>>();

            if (dic1 == null)
            {
                return null;
            }

            var dic2 = dic1.Select(d => d.Value.Select(v => v.Value).ToList()).ToList();

            var cams = new List<CamRecord>();

            dic2.ForEach(p => cams.AddRange(p));

            return cams;


        }

        /// <summary>
        /// Same read as GetCamRecordChange10, but it keeps the leaf keys such as "0237" so callers
        /// can filter by change number.
        /// </summary>
        public async Task<Dictionary<string, CamRecord>> GetCamRecordChange10Dic(int no)
        {
            string sL1 = "0" + (no / 100).ToString();
            string sL2 = "0" + (no % 100 / 10).ToString();
            return await firebaseClient
                    .Child("SpeedCam/CamRecordChanges/Data")
                    .Child(sL1)
                    .Child(sL2)
                    .OnceSingleAsync<Dictionary<string, CamRecord>>();

        }

        /// <summary>
        /// Hundreds-node read that keeps both the tens keys and the leaf keys.
        /// </summary>
        public async Task<Dictionary<string, Dictionary<string, CamRecord>>> GetCamRecordChange100Dic(int no)
        {
            string sL1 = "0" + (no / 100).ToString();
            return await firebaseClient
                    .Child("SpeedCam/CamRecordChanges/Data")
                    .Child(sL1)
                    .OnceSingleAsync<Dictionary<string, Dictionary<string, CamRecord>>>();

        }

        public async Task<List<CamRecord>> GetCamRecordChangesFrom(int no)
        {
            // changeNo is the next free change number, so the pending changes run from no through
            // changeNo - 1, and count is how many there are. A failed counter read yields 0 here.
            var changeNo = await GetCamRecordChangeNo();

            var count = changeNo - no;

            // A negative count, as when no is ahead of the counter, gives null, which
            // GetCamRecordsFromChanges treats as a reason to reload all records. A zero count
            // means there is nothing new.
            if (count < 0)  return null;
            if (count == 0) return new List<CamRecord>();

            var records = new List<CamRecord>();
                        
            if (count > 0 && count <= 50)
            {
                // Number of tens nodes spanned from no's node to the counter's node. For no = 237
                // and changeNo = 260 this is 26 - 23 + 1 = 4, so nodes 02/03, 02/04, 02/05 and
                // 02/06 are read. Adding i * 10 to no steps exactly one node each time.
                var c1 = changeNo / 10 - no / 10 + 1;

                for (int i = 0; i < c1; i++)
                {

                    var dic = await GetCamRecordChange10Dic(no + i * 10);

                    if (dic != null)
                    {

                        // Convert.ToInt32 parses "0237" as 237, so leaf keys compare as plain
                        // numbers. The filter drops the entries of the first node that lie below
                        // no and anything at or past changeNo.
                        records.AddRange(dic.Where(d => Convert.ToInt32(d.Key) >= no && Convert.ToInt32(d.Key) < changeNo)
                                     .Select(d => d.Value));
                    }
                }
                

                return records;
            }           
            else if (count > 50 && count <= 500)
            {

                // Same walk over hundreds nodes, for gaps of 51 to 500 changes. For no = 120 and
                // changeNo = 480 it reads 4 - 1 + 1 = 4 nodes, 01 to 04, and keeps changes 120
                // through 479.
                var c1 = changeNo / 100 - no / 100 + 1;

                for (int i = 0; i < c1; i++)
                {

                    var dic = await GetCamRecordChange100Dic(no + i * 100);
                    
                    if (dic != null)
                    {

                        var acs = dic.Select(d => d.Value.Where(v => Convert.ToInt32(v.Key) >= no && Convert.ToInt32(v.Key) < changeNo)
                                                         ?.Select(s => s.Value)
                                                         ?.ToList())
                                                         .ToList();
                        
                        acs.ForEach(v =>
                        {
                            records.AddRange(v);
                        });                        
                    }
                }
                
                return records;
            }

            // Gaps over 500 give null, so the caller falls back to a full reload.
            return null;

        }
                        
        /// <summary>
        /// records is changed in place and returned. no is the change number the list was last
        /// brought up to.
        /// </summary>
        public async Task<List<CamRecord>> GetCamRecordsFromChanges(List<CamRecord> records, int no)
        {            
            
            var changes = await GetCamRecordChangesFrom(no);

            if(changes == null)
            {
                // Null means the gap could not be served from the log, so a fresh list read from
                // Data is returned in place of the passed one.
                return await GetCamRecords();
            }
            
            if(changes.Count == 0)
            {
                return records;
            }

            // Keeps one change per CamKey, because a later entry in changes overwrites an earlier
            // one. If changes lists an add and then a delete for one key, only the delete is
            // applied.
            Dictionary<string, CamRecord> dic = new Dictionary<string, CamRecord>();

            changes.ForEach(rec =>
            {
                dic[rec.CamKey] = rec;
            });

            foreach (var d in dic)
            {
                // Finds the matching local record by key; the result is null when the list does
                // not hold it yet.
                var r = records.Where(c => c.CamKey == d.Key).FirstOrDefault();

                // An add clears CamAction unless CamVerify is Feedback. It then either appends the
                // change or copies it onto the local record through CopyFrom.
                if (d.Value.CamAction == CamAction.Add)
                {                    
                    if (d.Value.CamVerify != CamVerify.Feedback)
                    {
                        d.Value.CamAction = CamAction.Empty;
                    }
                                        

                    if (r == null)
                    {
                        records.Add(d.Value);
                    }
                    else
                    {
                        r.CopyFrom(d.Value);
                    }
                }

                // Deleting a key the list does not hold does nothing. These checks read CamAction
                // after the add branch may have cleared it, so a cleared add matches neither of
                // them.
                if (d.Value.CamAction == CamAction.Delete)
                {
                    if (r != null)
                    {
                        records.Remove(r);
                    }
                }

                // An update is handled like an add, except that CamAction is cleared whatever
                // CamVerify holds.
                if (d.Value.CamAction == CamAction.Update)
                {
                    d.Value.CamAction = CamAction.Empty;

                    if (r == null)
                    {
                        records.Add(d.Value);
                    }
                    else
                    {
                        r.CopyFrom(d.Value);
                    }
                }
            }

            return records;
        }

        #endregion 

        #region CamRecord

        /// <summary>
        /// Data stores records under push keys, and each child's key is copied onto CamKey before
        /// the list is built.
        /// </summary>
        public async Task<List<CamRecord>> GetCamRecords()
        {

            return (await firebaseClient
              .Child("SpeedCam/CamRecords/Data")
              .OnceAsync<CamRecord>())
              .Select(r => { r.Object.CamKey = r.Key; return r.Object; })
              .ToList();

        }

        /// <summary>
        /// The record comes back without its key, so the path key is copied onto it. A key with no
        /// record gives null.
        /// </summary>
        public async Task<CamRecord> GetCamRecord(string key)
        {
            var record = await firebaseClient
              .Child("SpeedCam/CamRecords/Data")
              .Child(key)
              .OnceSingleAsync<CamRecord>();

            if (record != null) record.CamKey = key;

            return record;

        }

        /// <summary>
        /// The counter is bumped first. PostAsync then creates a push key, and a second write puts
        /// the record back under that key with CamKey filled in, so the stored copy carries its own
        /// key. The change log entry is written last and carries that key, which
        /// GetCamRecordsFromChanges uses to match records.
        /// </summary>
        public async Task<CamRecord> AddCamRecord(CamRecord record)
        {
            await AddCamRecordNo(1);

            var camRec = await firebaseClient
              .Child("SpeedCam/CamRecords/Data")
              .PostAsync(record);

            record.CamKey = camRec.Key;

            await firebaseClient
              .Child("SpeedCam/CamRecords/Data")
              .Child(record.CamKey)
              .PutAsync(record);

            await AddCamRecordChange(record, CamAction.Add);
                        
            return record;
        }

        public async Task DeleteCamRecord(CamRecord record)
        {
            // CamRecordNo also goes up on delete and update, so it counts writes to Data rather
            // than how many records exist.
            await AddCamRecordNo(1);

            await firebaseClient
              .Child("SpeedCam/CamRecords/Data")
              .Child(record.CamKey)
              .DeleteAsync();

            await AddCamRecordChange(record, CamAction.Delete);
        }

        public async Task UpdateCamRecord(CamRecord record)
        {
            // PutAsync replaces the whole stored record at CamKey.
            await AddCamRecordNo(1);

            await firebaseClient
              .Child("SpeedCam/CamRecords/Data")
              .Child(record.CamKey)
              .PutAsync(record);

            await AddCamRecordChange(record, CamAction.Update);

        }

        #endregion

        #region CamFeedbacks 

        /// <summary>
        /// Follows the same post-then-put sequence as AddCamRecord, but under CamFeedbacks and
        /// without writing a change log entry.
        /// </summary>
        public async Task<CamRecord> AddCamFeedback(CamRecord feedback)
        {
            await AddCamFeedbackNo(1);

            var camFeed = await firebaseClient
              .Child("SpeedCam/CamFeedbacks/Data")
              .PostAsync(feedback);

            feedback.CamKey = camFeed.Key;

            await firebaseClient
              .Child("SpeedCam/CamFeedbacks/Data")
              .Child(feedback.CamKey)
              .PutAsync(feedback);
                        
            return feedback;
        }

        public async Task DeleteCamFeedback(CamRecord feedback)
        {
            // Only the feedback counter and the feedback data are touched; the change log is not.
            await AddCamFeedbackNo(1);

            await firebaseClient
              .Child("SpeedCam/CamFeedbacks/Data")
              .Child(feedback.CamKey)
              .DeleteAsync();
        }

        public async Task UpdateCamFeedback(CamRecord feedback)
        {
            await AddCamFeedbackNo(1);

            await firebaseClient
              .Child("SpeedCam/CamFeedbacks/Data")
              .Child(feedback.CamKey)
              .PutAsync(feedback);  

        }

        public async Task<List<CamRecord>> GetCamFeedbacks()
        {

            return (await firebaseClient
              .Child("SpeedCam/CamFeedbacks/Data")
              .OnceAsync<CamRecord>())
              .Select(r => { r.Object.CamKey = r.Key; return r.Object; })
              .ToList();

        }

        /// <summary>
        /// Copies record through the CamRecord constructor, links the copy to the original through
        /// CamParentKey and tags it with phoneID. CamKey is cleared, and AddCamFeedback later sets
        /// the real key.
        /// </summary>
        public CamRecord DeriveCamFeedback (CamRecord record, string phoneID)
        {
            return new CamRecord (record) { CamParentKey = record.CamKey, CamKey = "", PhoneID = phoneID };
        }

        #endregion

        /// <summary>
        /// Copies one record per call from the list, by index, into Data, starting at record 0.
        /// CamUpdateNo keeps the index of the next record to copy, where a missing value counts as 0.
        /// Returns without writing once the index reaches the end of the list.
        /// </summary>
        public async Task BackupNextRecord (List<CamRecord> records)
        {
            int recordNo = await firebaseClient.Child("SpeedCam/CamRecords/CamUpdateNo").OnceSingleAsync<int?>() ?? 0;

            if (recordNo >= records.Count) return;

            // The index is stored before the copy is posted, so if the post throws, the next call
            // moves on to the following record.
            await firebaseClient
                  .Child("SpeedCam/CamRecords/CamUpdateNo")                  
                  .PutAsync(recordNo + 1);

           
            
            // The copy has CamVerify and CamAction reset. It goes straight into Data without
            // bumping CamRecordNo or logging a change, so lists kept current through
            // GetCamRecordsFromChanges only see it after a full reload.
            var cam = new CamRecord(records[recordNo]) { CamVerify = CamVerify.Empty, CamAction = CamAction.Empty };

            await firebaseClient
                  .Child("SpeedCam/CamRecords/Data")
                  .PostAsync(cam);
        }
        
        /// <summary>
        /// Any exception from the read gives 0 instead of propagating.
        /// </summary>
        public async Task<int> GetCamRecordNo()
        {
            int no = 0;

            try
            {
                no = await firebaseClient
                      .Child("SpeedCam/CamRecords/CamRecordNo")
                      .OnceSingleAsync<int>();
            }

            catch
            { 
                no = 0;
            }

            return no;
        }
        
        /// <summary>
        /// The read and the write are separate, not one transaction. Increments made at the same
        /// time can be lost. Only a missing counter counts as 0 here: a failed read throws, so the
        /// counter is not written back from 0. The same holds for the other counters below.
        /// </summary>
        public async Task<int> AddCamRecordNo(int n)
        {
            int updateNo = await firebaseClient.Child("SpeedCam/CamRecords/CamRecordNo").OnceSingleAsync<int?>() ?? 0;
            updateNo += n;

            await firebaseClient
                  .Child("SpeedCam/CamRecords/CamRecordNo")
                  .PutAsync(updateNo);

            return updateNo;
        }

        public async Task<int> GetCamFeedbackNo()
        {
            int no = 0;

            try
            {
                no = await firebaseClient
                      .Child("SpeedCam/CamFeedbacks/CamFeedbackNo")
                      .OnceSingleAsync<int>();
            }
            catch { no = 0; }

            return no;
        }
        
        public async Task<int> AddCamFeedbackNo(int n)
        {
            int feedbackNo = await firebaseClient.Child("SpeedCam/CamFeedbacks/CamFeedbackNo").OnceSingleAsync<int?>() ?? 0;
            feedbackNo += n;

            await firebaseClient
                  .Child("SpeedCam/CamFeedbacks/CamFeedbackNo")
                  .PutAsync(feedbackNo);

            return feedbackNo;
        }
        
        /// <summary>
        /// Returns the next free change number, or 0 when the read throws. A 0 makes
        /// GetCamRecordChangesFrom see a negative gap for any no above 0, which leads to a full
        /// reload.
        /// </summary>
        public async Task<int> GetCamRecordChangeNo()
        {
            int no = 0;

            try
            {
                no = await firebaseClient
                       .Child("SpeedCam/CamRecordChanges/CamRecordChangeNo")
                       .OnceSingleAsync<int>();

            }
            catch { no = 0; }

            return no;
        }

        /// <summary>
        /// Returns the counter after adding n; AddCamRecordChange subtracts 1 to get its own
        /// number.
        /// </summary>
        public async Task<int> AddCamRecordChangeNo(int n)
        {
            int changeNo = await firebaseClient.Child("SpeedCam/CamRecordChanges/CamRecordChangeNo").OnceSingleAsync<int?>() ?? 0;
            changeNo += n;

            await firebaseClient
                  .Child("SpeedCam/CamRecordChanges/CamRecordChangeNo")
                  .PutAsync(changeNo);

            return changeNo;
        }

                
        public async Task<bool> CheckAdminPhone()
        {
            return false;            
        }
        
        public async Task<FirebaseObject<string>> AddPhoto (CamRecord record, Stream stream)
        {
            // The file name joins a blank first field, latitude, longitude, altitude and a local
            // timestamp down to ten-thousandths of a second with "-", then adds ".jpg". The file
            // is uploaded under CamPhotos, and a link to its path is added under
            // CamPhotos/<CamKey>. The returned object is that link.
            var fname = String.Format("{0}-{1}-{2}-{3}-{4}", 
                                       "",
                                        record.Latitude, 
                                        record.Longitude, 
                                        record.Altitude, 
                                        DateTime.Now.ToString("yyyyMMddHHmmssffff")) 
                                        + ".jpg";

            var fd = new FileDatabase();

            await fd.AddFile("SpeedCam/CamPhotos/" + fname, stream);

            return await fd.AddFileLink("SpeedCam/CamPhotos/" + record.CamKey, "SpeedCam/CamPhotos/" + fname);

        }

        /// <summary>
        /// f.Object is used as the stored file's path. The file is deleted before its link under
        /// the record's CamKey is removed.
        /// </summary>
        public async Task DeletePhoto(CamRecord record, FirebaseObject<string> f)
        {
            var fd = new FileDatabase();

            await fd.DeleteFile(f.Object);

            await fd.DeleteFileLink("SpeedCam/CamPhotos/" + record.CamKey, f);

        }

        /// <summary>
        /// Returns when FileDatabase gives no list. Otherwise each link and its file are deleted
        /// one at a time.
        /// </summary>
        public async Task DeletePhotos(CamRecord record)
        {
            var fd = new FileDatabase();

            var Ps = await fd.GetFileList("SpeedCam/CamPhotos/" + record.CamKey);

            if (Ps == null) return;

            foreach (var p in Ps)
            {
                await DeletePhoto(record, p);
            }

        }
        public async Task<FirebaseObject<string>> AddPhotoLink(CamRecord record, FirebaseObject<string> f)
        {
            var fd = new FileDatabase();

            return await fd.AddFileLink("SpeedCam/CamPhotos/" + record.CamKey, f.Object);

        }

        public async Task DeletePhotoLink(CamRecord record, FirebaseObject<string> f)
        {
            var fd = new FileDatabase();

            await fd.DeleteFileLink("SpeedCam/CamPhotos/" + record.CamKey, f);
                        
        }

        /// <summary>
        /// Re-creates each link of refFrom under refTo's key, then removes all of refFrom's links.
        /// Only the links move; the files stay at their paths.
        /// </summary>
        public async Task MovePhotoLinks(CamRecord refFrom, CamRecord refTo)
        {
            var fs = await GetPhotoList(refFrom);

            if (fs == null) return;

            var fd = new FileDatabase();

            foreach (var f in fs)
            {
                await fd.AddFileLink("SpeedCam/CamPhotos/" + refTo.CamKey, f.Object);                
            }

            await fd.DeleteFileLinks("SpeedCam/CamPhotos/" + refFrom.CamKey);

        }

        public async Task<string> GetPhotoUrl(CamRecord record, FirebaseObject<string> f)
        {
            var fd = new FileDatabase();

            return await fd.GetFileUrl(f);


        }

        public async Task<List<FirebaseObject<string>>> GetPhotoList(CamRecord record)
        {
            var fd = new FileDatabase();

            return await fd.GetFileList("SpeedCam/CamPhotos/" + record.CamKey);
        }

        /// <summary>
        /// PostAsync adds a new child on each call under the record's key, so positions accumulate
        /// instead of replacing each other.
        /// </summary>
        public async Task AddCamTracked(CamRecord record, Android.Locations.Location position)
        {
            await firebaseClient
                .Child("SpeedCam/CamTracked/Data")
                .Child(record.CamKey)
                .PostAsync(position);
        }

    }
}
