/*
 * An Android activity for reviewing speed-camera records on a map with a linked street view. It
 * shows two lists: the app's own records in AppData.CamRecords, and a dataset loaded from the
 * asset named by fnDataGovTw into CamRecords0. Picking a marker and pressing the verify button
 * runs a dialog chain that adds, edits, deletes, nudges or marks a record. The changes go to
 * AppData.CamDatabase, to local storage and, for dataset records, to an index log kept through
 * FireDatabase. A timer fills CamRecentDist0 in the background, and RefreshMapMark uses it to hide
 * dataset cameras that already lie near an app camera. The map and street view steer each other
 * through the pilot marker mPilot, whose position and rotation give the location and heading of
 * any record that is saved.
 */
using Android.App;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using Newtonsoft.Json;
using SpeedCam.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace SpeedCam.Fragments
{
	[Activity(Label = "@string/app_name", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Locale | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	public class FragmentVerify : AppCompatActivity, IOnMapReadyCallback, IOnStreetViewPanoramaReadyCallback, Android.Gms.Maps.StreetViewPanorama.IOnStreetViewPanoramaChangeListener, Android.Gms.Maps.StreetViewPanorama.IOnStreetViewPanoramaCameraChangeListener, GoogleMap.IOnCameraChangeListener
	{
		View thisView;
		EditText edtQueryLocation;
		Button btnQueryLocation;
		Button btnMarkerVisible;
		Button btnRecordVerify;

		GoogleMap Map;

		/// <summary>
		/// Instance builds its own object on first access, separate from the activity Android
		/// creates; each construction fills CamTypeName.
		/// </summary>
		static readonly Lazy<FragmentVerify> lazy = new Lazy<FragmentVerify> (() => new FragmentVerify ());
		public static FragmentVerify Instance { get { return lazy.Value; } }
		public FragmentVerify ()
		{
			CamTypeName.Add (CamType.Unknow, "未知");
			CamTypeName.Add (CamType.Fixed, "固定測速");
			CamTypeName.Add (CamType.Movable, "移動測速");
			CamTypeName.Add (CamType.Video, "違規攝影");
			CamTypeName.Add (CamType.RedLight, "闖紅燈照相");
			CamTypeName.Add (CamType.Interval, "區間測速");
			CamTypeName.Add (CamType.TechLawEnforce, "科技執法");
		}

		/// <summary>
		/// The numbers passed to DefaultMarker below are hue angles: 0 is red, 30 orange, 60
		/// yellow, 120 green and 270 violet.
		/// </summary>
		BitmapDescriptor bdVerified, bdUnverified, bdTypeFix, bdTypeInterval, bdTypeTechLawEnforce, bdTypeIntervalVerified;
		protected override async void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.FragmentVerify);

			bdVerified = BitmapDescriptorFactory.DefaultMarker (120);
			bdUnverified = BitmapDescriptorFactory.DefaultMarker (270);
			bdTypeFix = BitmapDescriptorFactory.DefaultMarker (120);
			bdTypeInterval = BitmapDescriptorFactory.DefaultMarker (0);
			bdTypeTechLawEnforce = BitmapDescriptorFactory.DefaultMarker (60);
			bdTypeIntervalVerified = BitmapDescriptorFactory.DefaultMarker (30);

			// Both lists must be loaded before the distance count is compared with CamRecords0, so
			// these calls are awaited in order.
			await DownloadCamRecord ();
			await DownloadDataGovTwAsync ();
			// The saved distance list is only used when it is already cached. Otherwise the field
			// stays as built, and a count of zero makes the timer start from the first record.
			if (AppAssets.ContainsKey (fnDataGovTw + "Dist")) {
				CamRecentDist0 = JsonConvert.DeserializeObject<List<double>> (AppAssets.ReadText (fnDataGovTw + "Dist"));
				if (CamRecentDist0 == null)
					CamRecentDist0 = new List<double> ();
			}
			// CamRecentDist0[i] is the distance in meters from dataset record i to the nearest app
			// record, capped at 1000. It is filled only when the saved list does not match the
			// dataset size.
			if (CamRecentDist0.Count != CamRecords0.Count) {
				// Both position lists are taken once, so the timer measures against the app
				// records as they were when the activity opened.
				List<Location> records = AppData.CamRecords.Select (r => r.GetPosition ()).ToList ();
				List<Location> records0 = CamRecords0.Select (r => r.GetPosition ()).ToList ();
				Timer timer = new Timer (1000);
				timer.Elapsed += (s, e) => { lock (CamRecentDist0) {
					// System.Timers.Timer raises Elapsed on a thread-pool thread, so ticks that
					// overlap, and RefreshMapMark on the UI thread, take the list's lock. Each tick
					// extends CamRecentDist0 by up to 50 entries and saves the list, so an
					// interrupted run resumes from the saved count. For example, 3000 dataset
					// records take about 60 ticks, roughly one minute. The stop check runs before
					// the batch, so the tick that finds the list complete does no work and only
					// rewrites the saved file.
					if (CamRecentDist0.Count == CamRecords0.Count)
						timer.Stop ();
					int beg = CamRecentDist0.Count;
					int last = System.Math.Min (CamRecords0.Count, beg + 50);
					for (int i = beg; i < last; i++) {
						Location l = records0[i];
						// Location.DistanceTo returns meters. If the nearest app camera is 340 m
						// away, 340 is stored; if none is within 1000 m, 1000 is stored.
						var coll = records.Where (r => r.DistanceTo (l) < 1000);
						if (coll != null && coll.Count () > 0) {
							CamRecentDist0.Add (coll.Min (r => r.DistanceTo (l)));
						} else {
							CamRecentDist0.Add (1000);
						}
					}
					AppAssets.WriteText (fnDataGovTw + "Dist", JsonConvert.SerializeObject (CamRecentDist0));
				} };
				timer.Start ();
			}
			
			SupportMapFragment mapFragment = (SupportMapFragment)SupportFragmentManager.FindFragmentById (Resource.Id.SupportMapFragment);
			// OnMapReady and OnStreetViewPanoramaReady are called back later, so Map and
			// StreetView are unset until then.
			mapFragment.GetMapAsync (this);

			Android.Gms.Maps.SupportStreetViewPanoramaFragment streetViewFragment = (Android.Gms.Maps.SupportStreetViewPanoramaFragment)SupportFragmentManager.FindFragmentById (Resource.Id.SupportStreetViewPanoramaFragment);
			streetViewFragment.GetStreetViewPanoramaAsync (this);

			edtQueryLocation = FindViewById<EditText> (Resource.Id.edtQueryLocation);
			btnQueryLocation = FindViewById<Button> (Resource.Id.btnQueryLocation);
			// Geocodes the typed text to its first match, then recenters the map at its current
			// zoom and moves the street view there.
			btnQueryLocation.Click += (s, e) => {
				var geocoder = new Geocoder (this);
				var addresses = geocoder.GetFromLocationName (edtQueryLocation.Text, 1);
				if (addresses == null || addresses.Count == 0) {
					Toast.MakeText (this, "問不到", ToastLength.Long).Show ();
					return;
				}
				LatLng track = new LatLng (addresses [0].Latitude, addresses [0].Longitude);
				var builder = CameraPosition.InvokeBuilder ();
				builder.Target (track);
				builder.Zoom (Map.CameraPosition.Zoom);
				CameraUpdate cu = CameraUpdateFactory.NewCameraPosition (builder.Build ());
				Map.MoveCamera (cu);
				StreetView.SetPosition (track);
			};
			btnMarkerVisible = FindViewById<Button> (Resource.Id.btnMarkerVisible);
			btnMarkerVisible.Click += async (s, e) => {
				string selected = await UIDisplay.DisplayActionSheet (this, "測速照相 - 顯示", null, null, new string[] { "1: 舊 + 新", "2: 舊 + 新 > 1000 M", "3: 新 > 1000 M", "4: 舊 + 新 > 100 M", "5: 新 > 100 M", "6: 舊 + 新 區間" });
				// Each option starts with its mode number before the colon. For example, "3: …"
				// sets MarkVisibleIndex to 3, whose meaning is applied in RefreshMapMark.
				MarkVisibleIndex = Convert.ToInt32 (selected.Split (':') [0]);
				// Redraws around the pilot's current position, and only once at least one distance
				// has been computed.
				if (CamRecentDist0.Count > 0)
					RefreshMapMark (mPilot.Position);
			};
			btnRecordVerify = FindViewById<Button> (Resource.Id.btnRecordVerify);
			btnRecordVerify.Click += async (s, e) => {
				// A tag below RecordOffset0 is an index into AppData.CamRecords; a higher tag,
				// minus the offset, is an index into CamRecords0.
				int idx = -1;
				if (mPicked != null)
					idx = (int)mPicked.Tag;
				CamRecord rPicked = (idx < 0 ? null : (idx < RecordOffset0 ? AppData.CamRecords[idx] : CamRecords0[idx - RecordOffset0]));
				// Candidates from both lists within 10000 of the pilot by CamRecord.Distance are
				// merged and sorted nearest first, so cam is the closest one.
				List<CamRecord> records1 = AppData.CamRecords.Where (r => CamRecord.Distance (r.GetPoint (), mPilot.Position) < 10000.0).ToList ();
				var records2 = CamRecords0.Where (r => CamRecord.Distance (r.GetPoint (), mPilot.Position) < 10000.0).ToList ();
				records1.AddRange (records2);
				records1 = records1.OrderBy (r => CamRecord.Distance (r.GetPoint (), mPilot.Position)).ToList ();
				var cam = records1.FirstOrDefault ();
				// With no marker picked and no camera within 10000 there is no record to start from.
				if (cam == null && rPicked == null)
					return;
				// All edits work on a clone, so the stored lists change only at the save steps
				// below.
				CamRecord record = (rPicked == null ? cam.Clone () : rPicked.Clone ());
				string selected = "";

				string type = "";
				string addr = "";
				string dir = "";
				string speed = "";
				string heading = "";
				// Prefills the confirmation summary from the picked record; the add and edit path
				// overwrites these values.
				if (rPicked != null) {
					type = CamTypeName [rPicked.CamType];
					addr = rPicked.Address;
					dir = rPicked.direct;
					speed = rPicked.limit;
					heading = rPicked.CamHeading;
				}
				// The options depend on the pick: with nothing picked only "add" is offered, app
				// records also get fine-tune and move-to-reviewed, and dataset records get add,
				// edit and delete.
				if (mPicked == null)
					selected = await UIDisplay.DisplayActionSheet (this, "測速照相 - 審查選項", "取消", "新增", new string [] { "新增" });
				else
				if (idx < RecordOffset0)
					selected = await UIDisplay.DisplayActionSheet (this, "測速照相 - 審查選項", "取消", "新增", new string [] { "新增", "修改", "刪除", "位置微調", "移至已讀" });
				else
					selected = await UIDisplay.DisplayActionSheet (this, "測速照相 - 審查選項", "取消", "新增", new string [] { "新增", "修改", "刪除" });
				if (selected == "取消")
					return;
				if (selected == "位置微調") {
					// PositionFineTune has already written the new coordinates into
					// AppData.CamRecords[idx], so the fresh clone carries them into the update and
					// save.
					if (await PositionFineTune ()) {
						record = AppData.CamRecords [idx].Clone ();
						record.CamAction = CamAction.Update;
						await AppData.CamDatabase.UpdateCamRecord (record);
						AppData.CamRecords[idx] = record;
						await CamRecord.Save (AppData.CamRecords);
						AppData.AppCamTracker.CamRecords = AppData.CamRecords;
					}
				}
				// Every prompt in this chain returns without saving when it is cancelled. The
				// record's fields are assigned only after the speed limit is chosen.
				if (selected == "新增" || selected == "修改") {
					type = await UIDisplay.DisplayActionSheet (this, "測速照相 - 相機類型", "取消", "固定測速", new string [] { "固定測速", "區間測速", "科技執法" });
					if (type == "固定測速")
						record.CamType = CamType.Fixed;
					else
					if (type == "區間測速")
						record.CamType = CamType.Interval;
					else if (type == "科技執法")
						record.CamType = CamType.TechLawEnforce;
					else
						return;
					if(type == "區間測速") {
						// The interval has to parse as a number; if it does not, the handler
						// returns and nothing is changed.
						string interval = await UIDisplay.InputBox (this, "測速照相 - 區間距離 (公尺)", "取消", "確定", record.CamAlarmInterval, InputTypes.ClassNumber);
						interval = interval.Trim ();
						if (interval == "取消")
							return;
						try {
							Convert.ToDouble (interval);
						} catch {
							return;
						}
						record.CamAlarmInterval = interval;
					}
					// Offers the record's own address first, then up to 50 addresses of the nearby
					// candidates, in distance order.
					var addrs = records1.Select (r => r.Address).Take (50).ToList ();
					if (record != null)
						addrs.Insert (0, record.Address);
					addr = await UIDisplay.DisplayActionSheet (this, "測速照相 - 相機地點", "Google 地址", "自行輸入", addrs.ToArray ());
					if (addr == "Google 地址") {
						var geocoder = new Geocoder (this);
						// Reverse-geocodes the pilot position for up to 20 addresses. Choosing
						// manual entry then starts from the first of them.
						var addresses = geocoder.GetFromLocation (mPilot.Position.Latitude, mPilot.Position.Longitude, 20);
						addrs = addresses.Select (a => a.GetAddressLine (0)).ToList ();
						addr = await UIDisplay.DisplayActionSheet (this, "測速照相 - 相機地點 - Google 地址", "取消", "自行輸入", addrs.ToArray ());
						if (addr == "取消")
							return;
					}
					if (addr == "自行輸入") {
						addr = await UIDisplay.InputBox (this, "測速照相 - 相機地點", "取消", "確定", addrs [0].ToString (), InputTypes.ClassText | InputTypes.TextFlagNoSuggestions);
						if (addr == "取消")
							return;
					}
					dir = await UIDisplay.DisplayActionSheet (this, "測速照相 - 拍攝方向", "自行輸入", record.direct, new string [] { "東向西", "西向東", "南向北", "北向南", "東西雙向", "南北雙向" });
					if (dir == "自行輸入") {
						dir = await UIDisplay.InputBox (this, "測速照相 - 拍攝方向", "取消", "確定", record.direct, InputTypes.ClassText | InputTypes.TextFlagNoSuggestions);
						if (dir == "取消")
							return;
					}
					speed = await UIDisplay.DisplayActionSheet (this, "測速照相 - 限速", "取消", record.limit.ToString (), new string [] { "20", "30", "40", "50", "60", "70", "80", "90", "100", "110" });
					if (speed == "取消")
						return;
					record.Address = addr;
					record.direct = dir;
					record.limit = speed;
					// Position and heading come from the pilot marker, which follows map taps and
					// the street-view bearing, and not from the record being edited.
					record.Latitude = mPilot.Position.Latitude.ToString ();
					record.Longitude = mPilot.Position.Longitude.ToString ();
					record.CamHeading = mPilot.Rotation.ToString ();
					record.CamAction = CamAction.Empty;
					record.CamVerify = CamVerify.Verified;
					record.FeedbackNo = 0;
					heading = record.CamHeading;
				}
				// Each action that changes stored data first shows a summary and asks for
				// confirmation.
				if (selected == "新增" || selected == "修改" || selected == "刪除" || selected == "移至已讀") {
					string m = await UIDisplay.ConfirmMessage (this, $"測速照相 - {selected}", "取消", "確定", $"是否確定 [{selected}] 測速照相資料？\n相機類型：{type}\n相機地點：{addr}\n拍攝方向：{dir}\n限速：{speed}\n方位：{heading}");
					if (m == "取消")
						return;
				}
				if (selected == "新增") {
					record.CamAction = CamAction.Add;
					// The database's returned record replaces the clone. Appending it makes its
					// tag the last index, which matches how RefreshMapMark tags app markers.
					record = await AppData.CamDatabase.AddCamRecord (record);
					AppData.CamRecords.Add (record);
					await CamRecord.Save (AppData.CamRecords);
					AppData.AppCamTracker.CamRecords = AppData.CamRecords;
					string interval = "";
					if (record.CamType == CamType.Interval)
						interval = "，區間 " + record.CamAlarmInterval + " M";
					Android.Gms.Maps.Model.BitmapDescriptor bdX = (record.CamType == CamType.Interval ? bdTypeIntervalVerified : bdVerified);
					var markerX = Map.AddMarker (new Android.Gms.Maps.Model.MarkerOptions ()
						.SetIcon (bdX)
						.SetPosition (record.GetPoint ())
						.Anchor (0.5f, 1.0f)
						.SetTitle (record.Address)
						.SetSnippet (type + ", " + record.direct + ", 限速 " + record.limit + interval));
					markerX.Tag = AppData.CamRecords.Count - 1;
					mCamRecords.Add (markerX);
				}
				if (selected == "修改" || selected == "移至已讀") {
					if (selected == "移至已讀") {
						// Reviewed records are not Verified, so RefreshMapMark keeps their markers
						// hidden.
						record.CamVerify = CamVerify.Reviewed;
						mPicked.Visible = false;
					}
					// An app record is updated in place at the same index, and its marker is
					// refreshed without redrawing the map.
					if (idx < RecordOffset0) {
						record.CamAction = CamAction.Update;
						await AppData.CamDatabase.UpdateCamRecord (record);
						AppData.CamRecords[idx] = record;
						await CamRecord.Save (AppData.CamRecords);
						AppData.AppCamTracker.CamRecords = AppData.CamRecords;
						mPicked.Position = record.GetPoint ();
						mPicked.SetIcon (bdVerified);
						mPicked.Title = record.Address;
						mPicked.Snippet = type + ", " + record.direct + ", 限速 " + record.limit;
					} else {
						// A dataset record is copied into the app list as a new record. Its
						// dataset index is then logged so that DownloadDataGovTwAsync marks it
						// Verified.
						int r = idx - RecordOffset0;
						record.CamAction = CamAction.Add;
						record = await AppData.CamDatabase.AddCamRecord (record);
						AppData.CamRecords.Add (record);
						await CamRecord.Save (AppData.CamRecords);
						AppData.AppCamTracker.CamRecords = AppData.CamRecords;
						string interval = "";
						if (record.CamType == CamType.Interval)
							interval = "，區間 " + record.CamAlarmInterval + " M";
						Android.Gms.Maps.Model.BitmapDescriptor bdX = (record.CamType == CamType.Interval ? bdTypeIntervalVerified : bdVerified);
						var markerX = Map.AddMarker (new Android.Gms.Maps.Model.MarkerOptions ()
							.SetIcon (bdX)
							.SetPosition (record.GetPoint ())
							.Anchor (0.5f, 1.0f)
							.SetTitle (record.Address)
							.SetSnippet (type + ", " + record.direct + ", 限速 " + record.limit + interval));
						markerX.Tag = AppData.CamRecords.Count - 1;
						mCamRecords.Add (markerX);
						FireDatabase fd = new FireDatabase (null);
						int no = 0;
						string path = $"DataGovTw/{ fnDataGovTw.Split ('.')[0] }";
						try {
							no = await fd.Get<int?> (path + "/ChangeNo") ?? 0;
						} catch {
							return;
						}
						// Log the dataset index first, then bump ChangeNo, matching the order
						// DownloadDataGovTwAsync reads them in. A missing ChangeNo counts as 0; if
						// the read fails, nothing is logged.
						await fd.Put<int> (path + "/Index/" + no.ToString (), r);
						await fd.Put<int> (path + "/ChangeNo", ++no);
						// Flags the local copy right away and saves it, so the record stays marked
						// even before the next download.
						CamRecords0[r].CamVerify = CamVerify.Verified;
						CamRecords0[r].CamAction = CamAction.Delete;
						AppAssets.WriteText (fnDataGovTw, JsonConvert.SerializeObject (CamRecords0));
						mPicked.Visible = false;
					}
				}
				if (selected == "刪除") {
					// Deleting an app record removes it from the list. A dataset record is never
					// removed; only its index is logged, as in the edit path.
					if (idx < RecordOffset0) {
						rPicked.CamVerify = CamVerify.Verified;
						rPicked.CamAction = CamAction.Delete;
						await AppData.CamDatabase.DeleteCamRecord (rPicked);
						AppData.CamRecords.Remove (rPicked);
						// The app markers after it now point one index lower.
						mCamRecords.ForEach (mk => mk.Tag = ((int)mk.Tag > idx ? (int)mk.Tag - 1 : mk.Tag));
						await CamRecord.Save (AppData.CamRecords);
						AppData.AppCamTracker.CamRecords = AppData.CamRecords;
						mPicked.Visible = false;
					} else {
						int i = idx - RecordOffset0;
						FireDatabase fd = new FireDatabase (null);
						int no = 0;
						string path = $"DataGovTw/{ fnDataGovTw.Split ('.') [0] }";
						try {
							no = await fd.Get<int?> (path + "/ChangeNo") ?? 0;
						} catch {
							return;
						}
						await fd.Put<int> (path + "/Index/" + no.ToString (), i);
						await fd.Put<int> (path + "/ChangeNo", ++no);
						CamRecords0[i].CamVerify = CamVerify.Verified;
						CamRecords0[i].CamAction = CamAction.Delete;
						AppAssets.WriteText (fnDataGovTw, JsonConvert.SerializeObject (CamRecords0));
						mPicked.Visible = false;
					}
				}
				// Clears the pick and reloads both lists; markers already on the map are left as
				// they are.
				mPicked = null;
				mStar.Visible = false;
				await DownloadCamRecord ();
				await DownloadDataGovTwAsync ();
			};
		}

		/// <summary>
		/// Shows the shift panel and waits until Finish or Cancel completes the task. Each arrow
		/// press moves the picked marker by 0.000005 degrees, about 0.56 m north–south (0.000005 ×
		/// 111 km). Finish writes the coordinates into the app record; Cancel puts the marker back
		/// at the stored position. Only valid for app records, since the tag is used directly as an
		/// index.
		/// </summary>
		async Task<bool> PositionFineTune ()
		{
			TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool> ();
			GridLayout glMap = FindViewById <GridLayout> (Resource.Id.glMap);
			Button btnShiftE = FindViewById <Button> (Resource.Id.btnShiftE);
			Button btnShiftW = FindViewById<Button> (Resource.Id.btnShiftW);
			Button btnShiftS = FindViewById<Button> (Resource.Id.btnShiftS);
			Button btnShiftN = FindViewById<Button> (Resource.Id.btnShiftN);
			Button btnShiftFinish = FindViewById<Button> (Resource.Id.btnShiftFinish);
			Button btnShiftCancel = FindViewById<Button> (Resource.Id.btnShiftCancel);
			glMap.Visibility = ViewStates.Visible;
			int idx = (int)mPicked.Tag;
			CamRecord wrkR = AppData.CamRecords [idx].Clone ();
			double lat = wrkR.GetPoint ().Latitude, lng = wrkR.GetPoint ().Longitude;
			double dShift = 0.000005;
			// These handlers are attached each time the panel opens and capture this call's lat,
			// lng and task.
			btnShiftE.Click += (s, e) => {
				lng = lng + dShift;
				mPicked.Position = new LatLng (lat, lng);
			};
			btnShiftW.Click += (s, e) => {
				lng = lng - dShift;
				mPicked.Position = new LatLng (lat, lng);
			};
			btnShiftS.Click += (s, e) => {
				lat = lat - dShift;
				mPicked.Position = new LatLng (lat, lng);
			};
			btnShiftN.Click += (s, e) => {
				lat = lat + dShift;
				mPicked.Position = new LatLng (lat, lng);
			};
			btnShiftFinish.Click += (s, e) => {
				glMap.Visibility = ViewStates.Gone;
				AppData.CamRecords [idx].Latitude = lat.ToString ();
				AppData.CamRecords [idx].Longitude = lng.ToString ();
				taskCompletionSource.SetResult (true);
				btnShiftE.Dispose ();
				btnShiftW.Dispose ();
				btnShiftS.Dispose ();
				btnShiftN.Dispose ();
				btnShiftFinish.Dispose ();
				btnShiftCancel.Dispose ();
				glMap.Dispose ();
			};
			btnShiftCancel.Click += (s, e) => {
				glMap.Visibility = ViewStates.Gone;
				mPicked.Position = AppData.CamRecords [idx].GetPoint ();
				taskCompletionSource.SetResult (false);
				btnShiftE.Dispose ();
				btnShiftW.Dispose ();
				btnShiftS.Dispose ();
				btnShiftN.Dispose ();
				btnShiftFinish.Dispose ();
				btnShiftCancel.Dispose ();
				glMap.Dispose ();
			};
			return await taskCompletionSource.Task;
		}
		/// <summary>
		/// Applies the database changes made since the stored change number, gives untyped records
		/// the Fixed type, and saves. The new record count and change number are then stored, so
		/// the next call starts from there. Finally the list is handed to the tracker.
		/// </summary>
		async Task DownloadCamRecord ()
		{
			AppData.CamRecords = await AppData.CamDatabase.GetCamRecordsFromChanges (AppData.CamRecords, AppData.Settings.RecordChangeNo);
			for (int i = 0; i < AppData.CamRecords.Count; i++) {
				AppData.CamRecords[i].CamType = (AppData.CamRecords [i].CamType == null ? CamType.Fixed : AppData.CamRecords [i].CamType);
			}
			await CamRecord.Save (AppData.CamRecords);
			AppData.Settings.RecordNo = await AppData.CamDatabase.GetCamRecordNo ();
			AppData.Settings.RecordChangeNo = await AppData.CamDatabase.GetCamRecordChangeNo ();
			AppData.Settings.Save ();
			AppData.AppCamTracker.CamRecords = AppData.CamRecords;
		}

		/// <summary>
		/// Names both the bundled CSV asset and the cache key under which the parsed list is stored
		/// as JSON. Its part before the first dot names the remote log path.
		/// </summary>
		string fnDataGovTw = "NPA_TD1_20230220.csv";
		List<CamRecord> CamRecords0 = new List<CamRecord> ();
		/// <summary>
		/// Kept parallel to CamRecords0 by index and filled by the timer in OnCreate; it is locked
		/// while being read or extended.
		/// </summary>
		List<double> CamRecentDist0 = new List<double> ();
		/// <summary>
		/// Loads the dataset from the cache or from the CSV, then applies the remote index log of
		/// dataset records that were handled. It saves the result and the change number it reached.
		/// </summary>
		async Task DownloadDataGovTwAsync ()
		{
			if (AppAssets.ContainsKey (fnDataGovTw)) {
				CamRecords0 = JsonConvert.DeserializeObject<List<CamRecord>> (AppAssets.ReadText (fnDataGovTw));
				for (int i = 0; i < CamRecords0.Count; i++) {
					if (CamRecords0 [i].CamType == null) {
						CamRecords0 [i].CamType = CamType.Fixed;
						// Uses the same keyword rules as the CSV parser, applied only to records
						// whose type is missing.
						if (CamRecords0 [i].Address.Contains ("區間") || CamRecords0 [i].Address.Contains ("至"))
							CamRecords0 [i].CamType = CamType.Interval;
						if (CamRecords0 [i].Address.Contains ("科技執法") || CamRecords0 [i].direct.Contains ("科技執法") || CamRecords0 [i].direct.Contains ("多向"))
							CamRecords0 [i].CamType = CamType.TechLawEnforce;
					}
				}
			}
			else {
				using (StreamReader sr = new StreamReader (Assets.Open (fnDataGovTw))) {
					// The first two lines of the CSV are skipped. The columns used are 2 address,
					// 5 longitude, 6 latitude, 7 direction and 8 limit.
					sr.ReadLine ();
					sr.ReadLine ();
					while (!sr.EndOfStream) {
						string[] str = sr.ReadLine ().Split (',');
						CamRecord r = new CamRecord {
							Address = str [2],
							limit = str [8],
							direct = str [7],
							Latitude = str [6],
							Longitude = str [5],
							CamAction = CamAction.None,
							CamVerify = CamVerify.Unverified,
							CamType = CamType.Fixed
						};
						if(r.Address.Contains("區間") || r.Address.Contains("至"))
							r.CamType = CamType.Interval;
						// Checked after the interval rule, so a record matching both ends up as
						// TechLawEnforce.
						if (r.Address.Contains ("科技執法") || r.direct.Contains ("科技執法") || r.direct.Contains ("多向"))
							r.CamType = CamType.TechLawEnforce;
						CamRecords0.Add (r);
					}
				}
				// Saves the current distance list, which is empty on a first load, so distances
				// for the newly parsed records are computed from the start.
				AppAssets.WriteText (fnDataGovTw + "Dist", JsonConvert.SerializeObject (CamRecentDist0));
			}
			FireDatabase fd = new FireDatabase (null);
			int no = 0;
			string path = $"DataGovTw/{ fnDataGovTw.Split ('.') [0] }";
			try {
				// If the read fails, no stays 0.
				no = await fd.Get<int> (path + "/ChangeNo");
			} catch {
			}
			try {
				// Replays the log from the stored number, or from 0 if the remote counter is lower
				// than the stored one. Example: stored 40 and remote 55 gives 15 reads, of entries
				// 40 to 54. Stored 0 and remote 120 reads the whole Index list in one call.
				int begNo = (AppData.Settings.DataGovTwChangeNo <= no ? AppData.Settings.DataGovTwChangeNo : 0);
				if (no - begNo < 50) {
					for (int i = begNo; i < no; i++) {
						int cri = await fd.Get<int>(path + "/Index/" + i.ToString ());
						CamRecords0 [cri].CamVerify = CamVerify.Verified;
					}
				} else {
					var els = await fd.Get<List<int>>(path + "/Index");
					foreach (int el in els)
						CamRecords0 [el].CamVerify = CamVerify.Verified;
				}
			} catch {
				// The stored number stays, so the markings are read again next time.
				no = AppData.Settings.DataGovTwChangeNo;
			}
			AppAssets.WriteText (fnDataGovTw, JsonConvert.SerializeObject (CamRecords0));
			// If the ChangeNo read failed, no is 0 here. For example, stored 30 becomes 0, and the
			// next successful run replays the whole log.
			AppData.Settings.DataGovTwChangeNo = no;
			AppData.Settings.Save ();
		}

		/// <summary>
		/// Tag offset that separates dataset markers from app markers; the split holds while the
		/// app list has fewer than 10000 entries.
		/// </summary>
		int RecordOffset0 = 10000;
		List<Marker> mCamRecords0 = new List<Marker> ();
		List<Marker> mCamRecords = new List<Marker> ();
		/// <summary>
		/// mPilot marks the viewed position and heading, mStar highlights the picked marker, and
		/// mPicked is the marker the verify button acts on.
		/// </summary>
		Marker mPilot, mStar, mPicked;

		Dictionary<string, string> CamTypeName = new Dictionary<string, string> ();
		/// <summary>
		/// Display mode from the visibility menu, 1 to 6, starting at 1.
		/// </summary>
		int MarkVisibleIndex = 1;
		/// <summary>
		/// Clears the map and redraws everything. Marker tags are indexes into the current lists,
		/// so any code that changes list order or length must keep the tags in line.
		/// </summary>
		private void RefreshMapMark (LatLng location)
		{
			// alpha / 250 gives 1, so markers are fully opaque.
			float alpha = 250;
			float rotation = 0;
			Map.Clear ();
			mPilot = Map.AddMarker (new MarkerOptions ()
				.SetIcon (BitmapFromVector (this.ApplicationContext, Resource.Drawable.ic_navigation_black_24dp, -0.25f))
				.SetPosition (location)
				.SetAlpha (alpha / 250)
				.Anchor (0.5f, 0.5f)
				.SetRotation (rotation));
			mStar = Map.AddMarker (new MarkerOptions ()
				.SetIcon (BitmapFromVector (this.ApplicationContext, Resource.Drawable.ic_star_big_on_black_24dp, -0.25f))
				.SetPosition (location)
				.SetAlpha (alpha / 250)
				.Anchor (0.5f, 0.5f)
				.SetRotation (rotation));
			mStar.Visible = false;
			mCamRecords.Clear ();
			// App markers are drawn only in modes 1, 2, 4 and 6; mode 6 only interval cameras.
			// Only Verified ones are visible.
			if (MarkVisibleIndex == 1 || MarkVisibleIndex == 2 || MarkVisibleIndex == 4 || MarkVisibleIndex == 6) {
				for (int i = 0; i < AppData.CamRecords.Count; i++) {
					CamRecord r = AppData.CamRecords [i];
					if (MarkVisibleIndex == 6 && r.CamType != CamType.Interval)
						continue;
					string sn = CamTypeName [r.CamType];
					string si = "";
					if (r.CamType == CamType.Interval)
						si = "，區間 " + r.CamAlarmInterval + " M";
					Android.Gms.Maps.Model.BitmapDescriptor bd = (r.CamType == CamType.Interval ? bdTypeIntervalVerified : bdVerified);
					var marker = Map.AddMarker (new MarkerOptions ()
						.SetIcon (bd)
						.SetPosition (r.GetPoint ())
						.SetAlpha (alpha / 250)
						.Anchor (0.5f, 1.0f)
						.SetRotation (rotation)
						.SetTitle (r.Address)
						.SetSnippet (sn + ", " + r.direct + ", 限速 " + r.limit + si));
					marker.Tag = i;
					if (r.CamVerify != CamVerify.Verified)
						marker.Visible = false;
					mCamRecords.Add (marker);
				}
			}
			mCamRecords0.Clear ();
			// Holds the same lock as the timer, so the distance list does not grow during the
			// loop.
			lock (CamRecentDist0)
			for (int i = 0; i < CamRecords0.Count; i++) {
				CamRecord r = CamRecords0 [i];
				string sn = CamTypeName [r.CamType];
				string si = "";
				if (r.CamType == CamType.Interval)
					si = "，區間 " + r.CamAlarmInterval + " M";
				var marker = Map.AddMarker (new MarkerOptions ()
						.SetIcon (bdUnverified)
						.SetPosition (r.GetPoint ())
						.SetAlpha (alpha / 250)
						.Anchor (0.5f, 1.0f)
						.SetRotation (rotation)
						.SetTitle (r.Address)
						.SetSnippet (sn + ", " + r.direct + ", 限速 " + r.limit + si));
				marker.Tag = i + RecordOffset0;
				if (r.CamType == CamType.Interval)
					marker.SetIcon (bdTypeInterval);
				if (r.CamType == CamType.TechLawEnforce)
					marker.SetIcon (bdTypeTechLawEnforce);
				// Dataset markers start visible only while Unverified. Modes 2 and 3 hide those
				// with an app camera within 1000 m, modes 4 and 5 within 100 m, and mode 6 hides
				// non-interval cameras. A distance of 340 hides the marker in mode 2 but not in
				// mode 4. Records whose distance is not yet computed stay visible.
				marker.Visible = (r.CamVerify == CamVerify.Unverified);
				if (MarkVisibleIndex == 2 || MarkVisibleIndex == 3)
					if (i < CamRecentDist0.Count && CamRecentDist0 [i] < 1000)
						marker.Visible = false;
				if (MarkVisibleIndex == 4 || MarkVisibleIndex == 5)
					if (i < CamRecentDist0.Count && CamRecentDist0 [i] < 100)
						marker.Visible = false;
				if (MarkVisibleIndex == 6)
					if (i < CamRecentDist0.Count && r.CamType != CamType.Interval)
						marker.Visible = false;
				mCamRecords0.Add (marker);
			}
		}

		public void OnMapReady (GoogleMap googleMap)
		{
			Map = googleMap;
			Map.MyLocationEnabled = true;
			Map.UiSettings.ZoomControlsEnabled = true;

			// Opens at the last verified position at zoom 16, then draws the markers there.
			LatLng location = new LatLng (AppData.Settings.GPSLatitudeLastVerify, AppData.Settings.GPSLongitudeLastVerify);
			var builder = CameraPosition.InvokeBuilder ();
			builder.Target (location);
			builder.Zoom (16);
			CameraUpdate cu = CameraUpdateFactory.NewCameraPosition (builder.Build ());
			Map.MoveCamera (cu);

			RefreshMapMark (location);

			Map.SetOnCameraChangeListener (this);
			Map.MapClick += (s, e) => {
				if (StreetView == null)
					return;
				// The pilot position set here is what the verify dialog saves as the record's
				// location.
				mPilot.Position = e.Point;
				StreetView.SetPosition (e.Point);
			};
			Map.MarkerClick += (s, e) => {
				if (StreetView == null)
					return;
				if (e.Marker == mPilot)
					return;
				if (e.Marker == mStar)
					return;
				// Only markers tagged by RefreshMapMark or the verify handler can be picked.
				if (e.Marker.Tag == null)
					return;
				mPicked = e.Marker;
				mStar.Position = mPicked.Position;
				// The star shows only when the picked marker is visible itself.
				mStar.Visible = mPicked.Visible;
				e.Marker.ShowInfoWindow ();
				StreetView.SetPosition (e.Marker.Position);
				if (e.Marker.Tag == null)
					return;
				int idx = (int)e.Marker.Tag;
				CamRecord wrkR = (idx < RecordOffset0 ? AppData.CamRecords [idx] : CamRecords0 [idx - RecordOffset0]);
				// A stored heading turns the pilot and swings the street view to that bearing over
				// 500 ms.
				if (wrkR.CamHeading != null && !String.IsNullOrEmpty (wrkR.CamHeading.Trim ())) {
					float heading = (float)Convert.ToDouble (wrkR.CamHeading.Trim ());
					mPilot.Rotation = heading;
					int duration = 500;
					var camera = new Android.Gms.Maps.Model.StreetViewPanoramaCamera.Builder ()
					 .Zoom (StreetView.PanoramaCamera.Zoom)
					 .Tilt (StreetView.PanoramaCamera.Tilt)
					 .Bearing (heading)
					 .Build ();
					StreetView.AnimateTo (camera, duration);
				}
				// The picked record's position and heading are saved, so the next opening of the
				// map and street view starts there. An empty heading is stored as 0.
				AppData.Settings.GPSLatitudeLastVerify = wrkR.GetPoint ().Latitude;
				AppData.Settings.GPSLongitudeLastVerify = wrkR.GetPoint ().Longitude;
				AppData.Settings.HeadingLastVerify = (String.IsNullOrEmpty (wrkR.CamHeading) ? 0 : Convert.ToDouble (wrkR.CamHeading));
				AppData.Settings.Save ();
			};
			Map.InfoWindowClick += (s, e) => {
				e.Marker.HideInfoWindow ();
			};
			Map.InfoWindowLongClick += (s, e) => {
				// Long-pressing an info window copies that record's address into the query box.
				int idx = (int)e.Marker.Tag;
				edtQueryLocation.Text = (idx < RecordOffset0 ? AppData.CamRecords [idx].Address : CamRecords0 [idx - RecordOffset0].Address);
			};
		}

		Android.Gms.Maps.StreetViewPanorama StreetView;
		/// <summary>
		/// Opens at the last verified position and bearing. Listeners are registered after that
		/// move so the map can follow later panorama changes.
		/// </summary>
		public void OnStreetViewPanoramaReady (Android.Gms.Maps.StreetViewPanorama panorama)
		{
			StreetView = panorama;
			LatLng location = new LatLng (AppData.Settings.GPSLatitudeLastVerify, AppData.Settings.GPSLongitudeLastVerify);
			StreetView.SetPosition (location);
			int duration = 500;
			var camera = new Android.Gms.Maps.Model.StreetViewPanoramaCamera.Builder ()
			 .Zoom (StreetView.PanoramaCamera.Zoom)
			 .Tilt (StreetView.PanoramaCamera.Tilt)
			 .Bearing ((float)AppData.Settings.HeadingLastVerify)
			 .Build ();
			StreetView.AnimateTo (camera, duration);
			StreetView.SetOnStreetViewPanoramaChangeListener (this);
			StreetView.SetOnStreetViewPanoramaCameraChangeListener (this);
		}
		/// <summary>
		/// Walking in the street view moves the pilot and recenters the map, keeping its zoom and
		/// bearing.
		/// </summary>
		public void OnStreetViewPanoramaChange (Android.Gms.Maps.Model.StreetViewPanoramaLocation location)
		{
			if (Map == null)
				return;
			if (location == null)
				return;
			mPilot.Position = location.Position;
			var builder = CameraPosition.InvokeBuilder ();
			builder.Target (location.Position);
			builder.Zoom (Map.CameraPosition.Zoom);
			builder.Bearing (Map.CameraPosition.Bearing);
			CameraUpdate cu = CameraUpdateFactory.NewCameraPosition (builder.Build ());
			Map.MoveCamera (cu);
		}
		public void OnStreetViewPanoramaCameraChange (Android.Gms.Maps.Model.StreetViewPanoramaCamera camera)
		{
			if (Map == null)
				return;
			// The panorama bearing becomes the pilot rotation, which the verify dialog saves as
			// CamHeading.
			mPilot.Rotation = camera.Bearing;
		}

		/// <summary>
		/// Map camera moves are not acted on; the method only serves the listener set in
		/// OnMapReady.
		/// </summary>
		public void OnCameraChange (CameraPosition position)
		{
			if (StreetView == null)
				return;
		}
		Android.Gms.Maps.Model.BitmapDescriptor BitmapFromVector (Android.Content.Context context, int vectorResId, float zoom = -0.25f)
		{
			// below line is use to generate a drawable.
			Android.Graphics.Drawables.Drawable vectorDrawable = ContextCompat.GetDrawable (context, vectorResId);
			// A negative zoom scales the icon to 96 px wide; for example, a drawable 24 px wide
			// gets zoom 4 and a 96 × 96 bitmap.
			if (zoom < 0)
				zoom = 96f / vectorDrawable.IntrinsicWidth;
			int iw = (int)(zoom * vectorDrawable.IntrinsicWidth);
			int ih = (int)(zoom * vectorDrawable.IntrinsicHeight);
			// below line is use to set bounds to our vector drawable.
			vectorDrawable.SetBounds (0, 0, vectorDrawable.IntrinsicWidth, vectorDrawable.IntrinsicHeight);

			// below line is use to create a bitmap for our 
			// drawable which we have added.
			Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap (iw, ih, Android.Graphics.Bitmap.Config.Argb8888);

			// below line is use to add bitmap in our canvas.
			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas (bitmap);
			// The drawable keeps its intrinsic bounds while the canvas scale enlarges it to fill
			// the bitmap.
			canvas.Scale (zoom, zoom);
			// below line is use to draw our
			// vector drawable in canvas.
			vectorDrawable.Draw (canvas);

			// after generating our bitmap we are returning our bitmap.
			return BitmapDescriptorFactory.FromBitmap (bitmap);
		}
	}
}
