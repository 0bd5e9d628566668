using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Maps.Model;
using Android.Locations;
using Newtonsoft.Json;

namespace SpeedCam.Utility
{
    /// <summary>
    /// One camera. Every value is kept as text, as it comes from the database and the open-data
    /// list; CamType, CamAction and CamVerify hold the constants of the classes of those names.
    /// </summary>
    public class CamRecord
    {
        public string Address;
        public string limit;
        public string direct;
        public string Latitude;
        public string Longitude;
        public string Altitude;
        public string CamHeading;
        public string CamAlarmInterval;
        public string CamType;
        public string CamAction;
        public string CamVerify;
        public string CamKey;
        public string CamParentKey;
        public string PhoneID;
        public int FeedbackNo;

        public CamRecord()
        {
        }

        public CamRecord(CamRecord record)
        {
            CopyFrom(record);
        }

        public CamRecord Clone()
        {
            return new CamRecord(this);
        }

        public void CopyFrom(CamRecord r)
        {
            Address = r.Address;
            limit = r.limit;
            direct = r.direct;
            Latitude = r.Latitude;
            Longitude = r.Longitude;
            Altitude = r.Altitude;
            CamHeading = r.CamHeading;
            CamAlarmInterval = r.CamAlarmInterval;
            CamType = r.CamType;
            CamAction = r.CamAction;
            CamVerify = r.CamVerify;
            CamKey = r.CamKey;
            CamParentKey = r.CamParentKey;
            PhoneID = r.PhoneID;
            FeedbackNo = r.FeedbackNo;
        }

        public Location GetPosition()
        {
            Location pos = new Location("CamRecord");
            pos.Latitude = Convert.ToDouble(Latitude);
            pos.Longitude = Convert.ToDouble(Longitude);
            pos.Altitude = string.IsNullOrEmpty(Altitude) ? 0 : Convert.ToDouble(Altitude);
            return pos;
        }

        public LatLng GetPoint()
        {
            return new LatLng(Convert.ToDouble(Latitude), Convert.ToDouble(Longitude));
        }

        /// <summary>
        /// Distance in metres between two map points, as Location measures it.
        /// </summary>
        public static double Distance(LatLng p1, LatLng p2)
        {
            Location l1 = new Location("CamRecord") { Latitude = p1.Latitude, Longitude = p1.Longitude };
            Location l2 = new Location("CamRecord") { Latitude = p2.Latitude, Longitude = p2.Longitude };
            return l1.DistanceTo(l2);
        }

        /// <summary>
        /// The app's camera list, kept as JSON under one preference key; empty before the first
        /// save.
        /// </summary>
        public static List<CamRecord> Load()
        {
            List<CamRecord> records = null;
            if (AppAssets.ContainsKey("CamRecords"))
            {
                records = JsonConvert.DeserializeObject<List<CamRecord>>(AppAssets.ReadText("CamRecords"));
            }
            return records ?? new List<CamRecord>();
        }

        public static Task Save(List<CamRecord> records)
        {
            AppAssets.WriteText("CamRecords", JsonConvert.SerializeObject(records));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies change records in order, matched by CamKey: Add and Update put the camera in
        /// the list (replacing the one with its key) and mark it settled, Delete removes it.
        /// Feedback entries keep their Add action, as in CamDatabase.GetCamRecordsFromChanges.
        /// </summary>
        public static List<CamRecord> UpdateList(List<CamRecord> records, List<CamRecord> changes)
        {
            foreach (var change in changes.Where(c => c != null))
            {
                var r = records.FirstOrDefault(c => c.CamKey == change.CamKey);
                if (change.CamAction == Utility.CamAction.Delete)
                {
                    if (r != null)
                    {
                        records.Remove(r);
                    }
                    continue;
                }
                var rec = change.Clone();
                if (rec.CamAction == Utility.CamAction.Update || rec.CamVerify != Utility.CamVerify.Feedback)
                {
                    rec.CamAction = Utility.CamAction.Empty;
                }
                if (r == null)
                {
                    records.Add(rec);
                }
                else
                {
                    r.CopyFrom(rec);
                }
            }
            return records;
        }
    }
}
