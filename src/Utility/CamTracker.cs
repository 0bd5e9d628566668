/*
 * Tracks the car against a table of speed camera records and raises events when a matching camera
 * comes into range, is being approached, is passed and is left. Each GPS fix assigned to
 * CarPosition drives all of it: the fix is smoothed into an average point and a slower heading
 * point, and then either the tracked camera is checked or SearchCam picks a new one. SearchCam
 * scans the table a slice at a time, keeps nearby records of TrackCamType as candidates, and picks
 * the nearest one inside the alarm distance and direction limits. CamRecords and TrackCamType must
 * both be set before fixes arrive, or no tracking happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Locations;

namespace SpeedCam.Utility
{
    /// <summary>
    ///  C# 测速点跟踪程序
    /// </summary>
    public class CamTracker : IDisposable
    {
 
        /// <summary>
        /// Private copy of the camera table. Every stored index (_TrackingIndex, _SkippedIndex,
        /// SearchIndex, SearchCandidate) points into this list, so each index is valid only for the
        /// list it was computed against.
        /// </summary>
        List<CamRecord> _CamRecords = null; // [{ lat = "31.08015", lon = "121.42572", direct = "(西向東)|(東向西)", limit = "100" }...]
        public List<CamRecord> CamRecords  // 用户定义的测速点集合
        {
            get
            {
                return _CamRecords;
            }
            set
            {
                // Clears the previous internal copy, which is also the list the getter handed out.
                // The same list assigned again is left alone, because clearing it would empty the
                // source before it is copied.
                if(_CamRecords != null && _CamRecords != value)
                {
                    _CamRecords.Clear();
                }
                _CamRecords = null; // 复制测速点表
                // All search state is reset because the old indices mean nothing in the new table.
                // SearchIndex -1 keeps SearchCam idle until the next accepted fix sets it to 0. A
                // search time 100 s in the past makes the first search cover the whole table.
                SearchIndex = -1;   // 测速点旋转搜索索引
                SearchCandidate = new List<int>();  // 候选测速点的索引集，是搜索过程中分批次筛选出来的最接近搜索点的集合
                SearchLastTime = DateTime.Now.AddSeconds(-100); // 上次旋转搜索的开始时间

                // ToList makes a new list holding the same record objects, so later changes to the
                // caller's list do not shift the indices.
                _CamRecords = (from r in value
                               select r).ToList();
                // Tracking is dropped without raising OnCamLeave, even if a camera of the old
                // table was being tracked.
                _bTracking = false;      // 跟踪状态
                _TrackingIndex = -1;    // 当前跟踪的测速点索引
                _SkippedIndex = -1;
            }
        }
        Android.Locations.Location _CarPosition = null; // 实际接到的赛车位置
        Android.Locations.Location _HeadingPosition = null; // 赛车的指向位置，随着_CarPosition平滑移动。
        Android.Locations.Location _AvgPosition = null;     // 赛车的滤波之后的位置
        public bool IsTracking  // 是否正在跟踪
        {
            get
            {
                // True from the fix on which CarPosition picks a camera until that camera leaves
                // the angle window or is skipped by hand.
                return _TrackingIndex >= 0;
            }
        }
        object lockTracking = new object();
        DateTime _dtStartTrack = DateTime.Now;
        bool _bStopCurrentTracking = false;
        /// <summary>
        /// Seconds of travel. SearchCam multiplies it by the current speed and by the camera's
        /// limit to get two distance caps, so 18 s at 20 m/s allows 360 m.
        /// </summary>
        public double AlarmTime = 18f;  // 预警时间，即预计到达测速点的剩余时间，这是动态计算出来的预警距离
        /// <summary>
        /// Largest angle in degrees, 0 to 180, between the car's travel vector and the vector from
        /// the car to the camera. It is used only when picking a camera; a tracked camera is kept
        /// up to 100 degrees.
        /// </summary>
        public double AlarmAngleCarTarget = 18f; // 预警角度：即车辆行驶角度与测速点指向夹角的角度，这个角度越小，说明车辆越是对着测速点驶来的
        /// <summary>
        /// Largest angle between the camera's own facing vector and the car's travel vector. It is
        /// used only when picking a camera; a tracked camera is kept up to 55 degrees.
        /// </summary>
        public double AlarmAngleCarCam = 18f; // 预警角度：即测速点指向与车辆行驶角度夹角的角度。
        public double Milage = 0f;  // 行驶里程
        public DateTime IdleTime = DateTime.Now;  // 静止时间
        /// <summary>
        /// While this is CamType.Unknow, CarPosition stops after recording the raw fix and
        /// SearchCam returns -1. Records of any other type are filtered out of the candidates.
        /// </summary>
        public string TrackCamType = CamType.Unknow; // 跟踪测速照相的类型，照相类型不匹配的要忽略


        int _TrackingIndex = -1;    // 当前跟踪的测速点索引
        int _SkippedIndex = -1;     // 手动跳过的测速点索引，离开候选点集之前不再选择
        int SearchIndex = -1;   // 测速点旋转搜索索引
        List<int> SearchCandidate = new List<int>(); // 候选测速点的索引集，是搜索过程中分批次筛选出来的最接近搜索点的集合
        DateTime SearchLastTime = DateTime.Now.AddSeconds(-100); // 上次旋转搜索的开始时间
        public CamRecord CamTracked = null; // 正在跟踪的测速点，为null表示还没有跟踪测速照相机
        /// <summary>
        /// The two most recent raw fixes, including ones CarPosition then rejects; ExtraPosition
        /// extrapolates from them.
        /// </summary>
        Android.Locations.Location posCurrent, posLast; // 上一次搜索点与当前搜索点
        Android.Locations.Location posExtra; // 额外预测点，如果posCurrent点没更新，则通过posLast+posCurrent计算posExtra
        DateTime dtCurrent, dtLast; // 上一次搜索点与当前搜索点时间
        public Action<CamRecord, Android.Locations.Location> OnCamComeIn;   // 测速点预警到来事件
        public Action<CamRecord, Android.Locations.Location> OnCamLeave;    // 测速点预警远离事件
        public Action<CamRecord, Android.Locations.Location> OnCamTracking; // 测速点正在跟踪更新事件，更新跟踪剩余距离
        public Action<CamRecord, Android.Locations.Location> OnCamGoal; // 车辆已经经过测速点
        /// <summary>
        /// CheckCamInAngle writes both angles on every check of the tracked camera, and SearchCam
        /// writes them for its best match. AngleCarTarget also scales every projected distance by
        /// its cosine.
        /// </summary>
        public double AngleCarTarget = 0;    // 实际角度1
        public double AngleCarCam = 0;   // 实际角度2
        /// <summary>
        /// Projected distance: the straight-line distance times cos(AngleCarTarget), minus half a
        /// second of travel. It turns negative when the camera falls behind the car's direction,
        /// and OnCamGoal is detected by that sign change.
        /// </summary>
        public double TrackedCamDistance = 0;    // 实时计算跟踪测速照相剩余距离
        /// <summary>
        /// Set for the whole tracking and search step. An event handler that assigns CarPosition
        /// again gets only the smoothing and then returns before the tracking step.
        /// </summary>
        bool _bTracking = false;    //LocationChanged回调函数内部重入检测

        /// <summary>
        /// 刷新汽车经纬度坐标,当前坐标，当前行车位置全部在这里刷新
        /// </summary>
        public Android.Locations.Location CarPosition
        {
            get
            {
                return _CarPosition;
            }
            set
            {
                // The raw history shifts on every assignment, before any early return, so
                // ExtraPosition keeps working even when the fix is rejected later. A null value is
                // stored in posCurrent as well.
                posLast = posCurrent;
                dtLast = dtCurrent;
                posCurrent = value;
                dtCurrent = DateTime.Now;
                // On the first fix both history points are the same and dtLast is set 0.1 s
                // earlier, so ExtraPosition sees zero motion over a non-zero interval.
                if (posLast == null)
                {
                    posLast = posCurrent;
                    dtLast = dtCurrent.AddSeconds(-0.1);
                }
                if (_CamRecords == null)
                {
                    return;
                }
                if (value == null)
                {
                    return;
                }
                if(TrackCamType == CamType.Unknow)
                {
                    return;
                }
                // SearchIndex leaves -1 only here, on the first fix that passes the checks above
                // after the table was set.
                if(SearchIndex == -1 && TrackCamType != CamType.Unknow)
                {
                    SearchIndex = 0;
                }
                // The fix is copied. The average and heading points are separate copies too,
                // because SmoothPosition changes its base in place.
                _CarPosition = new Android.Locations.Location(value);   // 真实位置
                // Location.Speed is in metres per second, so 20 m/s gives 72 km/h.
                double speed = _CarPosition.Speed * 3.6;
                if (_AvgPosition == null)
                {
                    _AvgPosition = new Android.Locations.Location(_CarPosition);
                }
                // Exponential smoothing with weight 0.2 on the new fix: a base latitude of 31.0000
                // and a fix of 31.0010 give 31.0002.
                _AvgPosition = SmoothPosition(_CarPosition, _AvgPosition, 0.2f);
                // 平滑滤波车辆角度，主要用于提高速度太慢时的预警灵敏度
                if (_HeadingPosition == null)
                {
                    _HeadingPosition = new Android.Locations.Location(_CarPosition);
                }
                else if (_CarPosition.Accuracy * 5 < Distance(_CarPosition, _HeadingPosition))
                {
                    _HeadingPosition = SmoothPosition(_CarPosition, _HeadingPosition, 0.2f);  // 平滑位置
                }
                else
                {
                    // Reached when the fix lies within five times its reported accuracy of the
                    // heading point, which is 25 m at 5 m accuracy. The update ends here, so
                    // neither the tracking check nor the search runs until the car has moved that
                    // far.
                    return;
                }

                // A re-entrant assignment from an event handler stops here, after the smoothing
                // above has already been applied.
                if (_bTracking == true)
                {
                    return;
                }
                _bTracking = true;
                // 检查有没有车辆经过了测速点,只有_bTracking为false的时候，才检测测速点状态
                if (_TrackingIndex >= 0)
                {
                    // cam is read before _TrackingIndex is cleared, so the leave events can still
                    // report it.
                    CamRecord cam = _CamRecords[_TrackingIndex];
                    var posCam = CamTracked.GetPosition();
                    // Example: 300 m away at AngleCarTarget 60° gives 150 m, and half a second at
                    // 20 m/s (10 m) brings it to 140 m. AngleCarTarget still holds the value from
                    // the previous check at this point.
                    double distanceTrack = CarPosition.DistanceTo(posCam);
                    distanceTrack *= Math.Cos(AngleCarTarget * Math.PI/180f);
                    distanceTrack -= CarPosition.Speed * 0.5f;
                    // The goal fires when the projected distance crosses from non-negative to
                    // non-positive. Later fixes see a negative TrackedCamDistance and do not fire
                    // again, and the inequality rules out two zero readings in a row.
                    bool isCamGoal = distanceTrack <= 0 && TrackedCamDistance>=0 && distanceTrack != TrackedCamDistance;
                    TrackedCamDistance = distanceTrack;
                    if(isCamGoal && OnCamGoal != null)
                    {
                        OnCamGoal(cam, _CarPosition);
                    }

                    // Keeping a camera uses wider limits (100° and 55°) than the default 18° used
                    // to pick it. This call also refreshes AngleCarTarget and AngleCarCam for the
                    // next distance calculation.
                    if (CheckCamInAngle(_HeadingPosition, _AvgPosition, _CarPosition, _CamRecords[_TrackingIndex],100, 55) == false)
                    {
                        // 车辆远离了测速点,停止跟踪测速点
                        _TrackingIndex = -1;
                        
                        // OnCamTracking fires before OnCamLeave, so listeners get a last update
                        // for the camera being dropped.
                        if (OnCamTracking != null)
                        {
                            OnCamTracking(cam, _CarPosition);
                        }
                        if (OnCamLeave != null)
                        {
                            OnCamLeave(cam, _CarPosition);
                        }
                        // After a leave, the search below runs in the same update and can pick the
                        // next camera at once.
                        CamTracked = null;
                    }
                    else
                    {
                        if (OnCamTracking != null)
                        {
                            OnCamTracking(cam, _CarPosition);
                        }
                        // A manual skip from StopCurrentTracking only takes effect on the next
                        // accepted fix while the camera is still in angle. The search then passes
                        // over the skipped camera until it leaves the candidates, 5 km away.
                        if (_bStopCurrentTracking == true)
                        {
                            _dtStartTrack = DateTime.Now;
                            _bStopCurrentTracking = false;
                            _SkippedIndex = _TrackingIndex;
                            _TrackingIndex = -1;
                            
                            if (OnCamLeave != null)
                            {
                                OnCamLeave(cam, _CarPosition);
                            }

                        }
                    }
                }
                

                // 搜索下一个测速点
                if (_TrackingIndex < 0 && speed >= 0.0)
                {
                    // The heading point, not the previous fix, goes in as SearchCam's first
                    // position. The travel direction it tests therefore runs from the heading
                    // point to the current fix.
                    _TrackingIndex = SearchCam(_HeadingPosition, _AvgPosition, _CarPosition, AlarmAngleCarTarget,AlarmAngleCarCam);
                    if (_TrackingIndex >= 0)
                    {
                        _bStopCurrentTracking = false;
                        CamTracked = _CamRecords[_TrackingIndex];
                        var posCam = CamTracked.GetPosition();
                        // Same projection as in the tracking branch, but using the AngleCarTarget
                        // that SearchCam just stored for this camera. It seeds TrackedCamDistance
                        // for goal detection.
                        double distanceTrack = CarPosition.DistanceTo(posCam);
                        distanceTrack *= Math.Cos(AngleCarTarget * Math.PI / 180f);
                        distanceTrack -= CarPosition.Speed * 0.5f;
                        TrackedCamDistance = distanceTrack;
                        this.OnCamComeIn?.Invoke(_CamRecords[_TrackingIndex], _CarPosition); // 进入检测范围
                    }
                }
                

                // Cleared only after every event handler has returned.
                _bTracking = false;
            }
        }
        /// <summary>
        /// 刷新外延坐标额外值坐标
        /// </summary>
        public Android.Locations.Location ExtraPosition
        {
            get
            {
                // Below 5 km/h no extrapolation is done and the last prediction is returned; before
                // the first prediction that is the latest fix.
                if(posCurrent.Speed * 3.6 < 5)
                {
                    posExtra = posExtra ?? new Android.Locations.Location(posCurrent);
                    posExtra.Speed = posCurrent.Speed;
                    return posExtra;
                }
                // Linear extrapolation: the motion between the last two fixes is scaled to the
                // time since the newest fix. Moving 0.0001° of latitude in 1 s, read 0.5 s after
                // the fix, adds 0.00005°.
                var dtDeltaCalc = dtCurrent - dtLast;
                var dtDeltaTarget =  DateTime.Now - dtCurrent;
                double calcSeconds = dtDeltaCalc.TotalSeconds;
                double tarSeconds = dtDeltaTarget.TotalSeconds;
                // The 0.01 s floor stops a zero or negative interval between fixes from dividing
                // by zero or flipping the direction.
                calcSeconds = Math.Max(calcSeconds, 0.01);
                var latDelta = (posCurrent.Latitude - posLast.Latitude)/calcSeconds * tarSeconds;
                var lonDelta = (posCurrent.Longitude - posLast.Longitude) / calcSeconds * tarSeconds;
                var latTarget = latDelta + posCurrent.Latitude;
                var lonTarget = lonDelta + posCurrent.Longitude;
                // Above 5 km/h every call builds a new Location. Below that speed the same object
                // is returned with its Speed overwritten.
                posExtra = new Android.Locations.Location(posCurrent);
                posExtra.Latitude = latTarget;
                posExtra.Longitude = lonTarget;
                return posExtra;
            }
            private set
            {
            
            }
        }
        /// <summary>
        /// 封装动态计算的距离
        /// </summary>
        public double ExtraDistance
        {
            get
            {
                // Returns 0 when nothing is tracked. Otherwise it is the TrackedCamDistance
                // projection measured from the extrapolated position, so it changes between fixes
                // as time passes.
                if(_TrackingIndex < 0)
                {
                    return 0;
                }
                Android.Locations.Location posCam = _CamRecords[_TrackingIndex].GetPosition();
                double curDistanceExtra= ExtraPosition.DistanceTo(posCam); // 预测的距离是比较宽松的
                curDistanceExtra *= Math.Cos(AngleCarTarget * Math.PI / 180f);
                curDistanceExtra -= CarPosition.Speed * 0.5f;
                return curDistanceExtra;
            }

            private set
            {
            }
        }
        public double GetProjectDistance(CamRecord rec, Android.Locations.Location pos)
        {
            // The angle is between the camera's CamHeading vector and the vector from pos to the
            // camera, and half a second at CarPosition's speed (not pos's) is taken off.
            PointD dirCam = Direction(Convert.ToDouble(rec.CamHeading));
            PointD dirCar = Direction(pos, rec.GetPosition());
            double dAngleCar = DirectionAngle(dirCam, dirCar);
            double distance = pos.DistanceTo(rec.GetPosition()) * Math.Cos(dAngleCar * Math.PI / 180f) - CarPosition.Speed * 0.5f;
            return distance;
        }

        /// <summary>
        /// 车辆指向位置
        /// </summary>
        public Android.Locations.Location HeadingPosition
        {
            get
            {
                return _HeadingPosition;
            }
            set
            {
                // Stores a copy, so SmoothPosition's in-place changes never reach the caller's
                // object.
                _HeadingPosition = new Android.Locations.Location(value);
            }
        }
        /// <summary>
        /// 手动跳过当前跟踪的测速点
        /// </summary>
        public void StopCurrentTracking()
        {
            _bStopCurrentTracking = true;
        }

        #region 私有方法
        /// <summary>
        /// 平滑位置
        /// </summary>
        private Android.Locations.Location SmoothPosition(Android.Locations.Location posNew, Android.Locations.Location posBase, float alpha)
        {
            // Blends posNew into posBase in place and returns posBase; alpha is the new fix's
            // weight. Longitude, latitude, accuracy, speed and bearing are all averaged as plain
            // numbers.
            float beta = 1 - alpha;
            posBase.Longitude = posBase.Longitude * beta + posNew.Longitude * alpha;
            posBase.Latitude = posBase.Latitude * beta + posNew.Latitude * alpha;
            posBase.Accuracy = posBase.Accuracy * beta + posNew.Accuracy * alpha;
            posBase.Speed = posBase.Speed * beta + posNew.Speed * alpha;
            posBase.Bearing = posBase.Bearing * beta + posNew.Bearing * alpha;
            // Time is taken from the new fix, not blended.
            posBase.Time = posNew.Time;
            // An altitude of 0 or below in the fix is ignored. A base altitude of exactly 0 takes
            // the first positive value directly instead of ramping up from zero.
            if(posNew.Altitude > 0)
            {
                if(posBase.Altitude == 0)
                {
                    posBase.Altitude = posNew.Altitude;
                }
                else
                {
                    posBase.Altitude = posBase.Altitude * beta + posNew.Altitude * alpha;
                }
            }
            return posBase;
        }
        /// <summary>
        /// 判断车辆距离是否在测速点范围内
        /// </summary>
        private bool CheckCamInRange(Android.Locations.Location posCar, CamRecord cam, double dRange)
        {
            Android.Locations.Location posCam = cam.GetPosition();
            var dDistance = posCar.DistanceTo(posCam);   // 计算赛车与测速点的距离
            return dDistance <= dRange;
        }
        /// <summary>
        /// 判断车辆行驶方向是否在测速点范围内
        /// </summary>
        private bool CheckCamInAngle(Android.Locations.Location posCarBase, Android.Locations.Location posAvg, Android.Locations.Location posCar, CamRecord cam, double dCarTarget, double dCarCam)
        {
            // Two tests, each an angle from 0 to 180 degrees. The car's travel vector (posCarBase
            // to posCar) is compared with the vector from posCar to the camera, and then with the
            // camera's facing vector. Both angles are stored in the public fields before testing,
            // even when the test fails.
            Android.Locations.Location posCam = cam.GetPosition();

            // 实际方向角
            PointD dirCar = Direction(posCar, posCam);
            PointD dirCarBase = Direction(posCarBase, posCar);
            PointD dirCam = Direction(cam);
            // 计算平面角度
            double dAngleCarTarget = DirectionAngle(dirCar, dirCarBase);
            double dAngleCarCam = DirectionAngle(dirCam, dirCarBase);
            this.AngleCarTarget = dAngleCarTarget;
            this.AngleCarCam = dAngleCarCam;
            if (dAngleCarTarget > dCarTarget)
            {
                return false;   // 角度差超出范围，表示行驶方向与测速点方向夹角过大，排除
            }
            if (dAngleCarCam > dCarCam)
            {
                return false;   // 角度差超出范围，表示行驶方向与测速点指向不一致，排除
            }
            return true;
        }
        /// <summary>
        /// Each second since the last search scans one hundredth of the table, so a full pass takes
        /// about 100 s; each call scans at least one record.
        /// </summary>
        const int SearchCamNumberPerRound = 100; // 每秒搜索整表的份数分母,该值设置得越小，搜索得越快，但对系统压力也越大

        /// <summary>
        /// 搜索下一个测速点
        /// 先找到范围内符合要求的点，重新排序，距离优先，即距离小于5km的候选点重新会被选择
        /// posLast上一次计算点，posCurrent当前计算点
        /// SearchIndex为旋转搜索索引，每次按时间间隔搜索一批测速点
        /// </summary>
        /// <param name="posLast"></param>
        /// <param name="posCurrent"></param>
        private int SearchCam(Android.Locations.Location posLast, Android.Locations.Location posAvg, Android.Locations.Location posCurrent, double dCarTarget = 35, double dCarCam = 35)
        {
            if(_CamRecords == null)
            {
                return -1;
            }
            
            if(SearchIndex == -1)
            {
                return -1;
            }
            if (TrackCamType == CamType.Unknow)
            {
                return -1;
            }
            // 先检查候选点集修改后是否还在有效范围内，对于不在范围内的点，要剔除
            for (int i = SearchCandidate.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so RemoveAt does not shift entries it has not visited
                // yet. A candidate leaves when it is over 5 km from the current fix or no longer
                // matches TrackCamType. If it was the skipped camera, the skip is lifted.
                CamRecord r = _CamRecords[SearchCandidate[i]];
                Android.Locations.Location pos = r.GetPosition();
                if(posCurrent.DistanceTo(pos) > 5000 || r.CamType != TrackCamType)
                {
                    if (SearchCandidate[i] == _SkippedIndex)
                    {
                        _SkippedIndex = -1;
                    }
                    SearchCandidate.RemoveAt(i);
                }
            }
            // 再搜索更多测速点到候选点集
            var dt = DateTime.Now - SearchLastTime;
            // The number scanned grows with time since the last search: 2 s with 5000 records
            // gives 2 * 5000 / 100 + 1 = 101. After a table change the last search time is 100 s
            // back, so the count reaches the whole table.
            int nSearchNumber = (int)(dt.TotalSeconds * _CamRecords.Count/ SearchCamNumberPerRound) + 1;
            nSearchNumber = Math.Min(nSearchNumber, _CamRecords.Count); // 最多搜索整表
            SearchLastTime = DateTime.Now;  // 更新搜索时间
            for (int i = 0; i < nSearchNumber; i++)
            {
                // The index advances before it is used, so a search starting at 0 examines index 1
                // first and index 0 last.
                SearchIndex = (SearchIndex + 1) % _CamRecords.Count;    // 旋转测速点索引
                // Records already among the candidates, or of another type, are passed over, and
                // the rest join if they are within 5 km. No direction or alarm test is made at
                // this stage.
                if (SearchCandidate.Contains(SearchIndex) == false)
                {
                    var r = _CamRecords[SearchIndex];
                    if(r.CamType != TrackCamType)
                    {
                        continue;
                    }
                    Android.Locations.Location posCam = r.GetPosition();
                    var dDistanceCar = posCurrent.DistanceTo(posCam);   // 计算赛车与测速点的距离
                    if (dDistanceCar < 5000)
                    {
                        SearchCandidate.Add(SearchIndex);   // 距离车辆小于5km范围内的测速点，均为候选测速点
                    }
                }
            }
            var speed = posCurrent.Speed;   // 提取当前速度，单位：m/s
            // First cap: how far the car travels in AlarmTime at its current speed. At a
            // standstill it is 0, so no camera can be chosen.
            double DISTANCE_MAX = (posCurrent.Speed) * AlarmTime; // 初次筛选，只保留在预警时间行车内的距离
            double RADIUS_MAX = DISTANCE_MAX; // 初次筛选，只保留在预警时间行车内的距离
            int nFindIndex = -1;

            // 在候选点集中遍历，找出距离满足要求的最近的点
            for (int i = 0; i < SearchCandidate.Count; i++)
            {
                var r = _CamRecords[SearchCandidate[i]];
                // A candidate is passed over if it was skipped by hand, is marked CamAction.Add,
                // is not CamVerify.Verified, or is of another type. It stays in the list for later
                // calls.
                if (SearchCandidate[i] == _SkippedIndex)
                {
                    continue;
                }
                if(r.CamAction == CamAction.Add)
                {
                    continue;
                }
                if(r.CamVerify != CamVerify.Verified)
                {
                    continue;
                }
                if (r.CamType != TrackCamType)
                {
                    continue;
                }
                Android.Locations.Location posCam = r.GetPosition();
                // Second cap: the distance covered in AlarmTime at the camera's limit. With limit
                // 100 (27.8 m/s) and 18 s that is 500 m; at 20 m/s the first cap is 360 m, so only
                // cameras within 360 m remain.
                double speedCam = Convert.ToDouble(r.limit) / 3.6;
                double DISTANCE_CAM = speedCam * AlarmTime;   // 候选点在一定比例移动完预警距离内
                var dDistanceCar = posCurrent.DistanceTo(posCam);   // 计算赛车与测速点的距离
                if (dDistanceCar > DISTANCE_MAX)
                {
                    continue; // 距离大于当前车速在预警时间之内的预测距离，丢掉
                }

                // 距离大于限速在预警时间之内的距离，也丢掉
                if (dDistanceCar > DISTANCE_CAM)
                {
                    continue; // 距离大于限速在预警时间之内的预测距离，丢掉
                }

                // dirCar runs from the first argument (the heading point, as CarPosition passes
                // it) to the current fix. All vectors are plain longitude and latitude
                // differences, not metres.
                PointD dirCam = Direction(posCurrent, posCam);
                PointD dirCar = Direction(posLast, posCurrent);
                PointD dirCam2 = Direction(r);

                // 计算平面角度
                double dAngleCarTarget = DirectionAngle(dirCam, dirCar);
                double dAngleCarCam = DirectionAngle(dirCam2, dirCar);
                if (dAngleCarTarget > dCarTarget)
                {
                    continue;   // 角度差超出范围，表示行驶方向与测速点方向夹角过大，排除
                }
                if (dAngleCarCam > dCarCam)
                {
                    continue;   // 角度差超出范围，表示行驶方向与测速点指向不一致，排除
                }

                // 已经找到了历史最短距离，选择之
                if (dDistanceCar < RADIUS_MAX)
                {
                    // RADIUS_MAX starts at the speed cap and shrinks to each accepted distance, so
                    // the nearest passing candidate wins. On a tie the earlier one in the list
                    // stays, and the stored angles are the winner's.
                    RADIUS_MAX = dDistanceCar; // 本次最近距离
                    nFindIndex = SearchCandidate[i];    // 测速点最近索引
                    this.AngleCarTarget = dAngleCarTarget;
                    this.AngleCarCam = dAngleCarCam;
                }
            }
            // -1 when no candidate passes every test.
            return nFindIndex;
        }

        /// <summary>
        /// 测速点记录转换为位置
        /// </summary>
        /// <param name="rec"></param>
        /// <returns></returns>
        Android.Locations.Location RecordToPosition(CamRecord rec)
        {
            Android.Locations.Location posCam = new Android.Locations.Location("A");
            posCam.Longitude = Convert.ToDouble(rec.Longitude);     // 测速点的经度
            posCam.Latitude = Convert.ToDouble(rec.Latitude);      // 测速点的纬度
            return posCam;
        }
        /// <summary>
        /// 计算两点之间的距离
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="pos2"></param>
        double Distance(Android.Locations.Location pos, Android.Locations.Location pos2)
        {
            return pos.DistanceTo(pos2);
        }

        /// <summary>
        /// 计算位置与测速点之间的距离
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rec"></param>
        double Distance(Android.Locations.Location pos, CamRecord rec)
        {
            // pos is copied so the camera point keeps pos's other fields; only the coordinates are
            // overwritten.
            Android.Locations.Location posCam = new Android.Locations.Location(pos);
            posCam.Longitude = Convert.ToDouble(rec.Longitude);     // 测速点的经度
            posCam.Latitude = Convert.ToDouble(rec.Latitude);      // 测速点的纬度
            return pos.DistanceTo(posCam);
        }
        /// <summary>
        /// 计算方向角度
        /// </summary>
        /// <param name="posFrom"></param>
        /// <param name="posTo"></param>
        /// <returns></returns>
        PointD Direction(Android.Locations.Location posFrom, Android.Locations.Location posTo)
        {
            // X is the longitude difference and Y the latitude difference, in degrees. Every angle
            // in this class is measured in this plane.
            var dirX = posTo.Longitude - posFrom.Longitude;
            var dirY = posTo.Latitude - posFrom.Latitude;
            return new PointD(dirX, dirY);
        }
        PointD Direction(Android.Locations.Location posFrom, CamRecord rec)
        {
            Android.Locations.Location posCam = RecordToPosition(rec);
            return Direction(posFrom, posCam);
        }
        PointD Direction(CamRecord rec)
        {
            // A non-empty CamHeading takes priority over the direct text.
            if (rec.CamHeading != null && rec.CamHeading != string.Empty && rec.CamHeading != "")
            {
                return Direction(Convert.ToDouble(rec.CamHeading));
            }
            // The branches are tried in order and the first match wins. Because && binds tighter
            // than ||, each condition reads as A || (B && !C) || D. A two-way or unmatched text
            // gives the zero vector, which DirectionAngle treats as 0 degrees, so the
            // camera-facing test always passes for it.
            string direct = rec.direct.Trim();
            if(direct.Contains("雙向"))
            {
                return new PointD(0, 0);
            }
            if (direct.Contains("西向東") || direct.Contains("東向") && !direct.Contains("向西")|| direct.Contains("往東"))
            {
                return new PointD(0.001, 0);
            }
            else if (direct.Contains("東向西") || direct.Contains("西向") && !direct.Contains("向東")|| direct.Contains("往西"))
            {
                return new PointD(-0.001, 0);
            }
            else if (direct.Contains("北向南") || direct.Contains("南向") && !direct.Contains("向北") || direct.Contains("往南") || direct.Contains("南下"))
            {
                return new PointD(0, -0.001);
            }
            else if (direct.Contains("南向北") || direct.Contains("北向") && !direct.Contains("向南") || direct.Contains("往北") || direct.Contains("北上"))
            {
                return new PointD(0, 0.001);
            }
            return new PointD(0, 0);
        }

        PointD Direction(double heading)
        {
            // Rotates a north-pointing step (0, 0.0001) clockwise by the compass heading. Heading
            // 0 gives (0, 0.0001), and heading 90 gives (0.0001, 0), toward increasing longitude.
            double dr = -heading * Math.PI / 180f;
            double cosv = Math.Cos(dr);
            double sinv = Math.Sin(dr);
            double x, y;
            x = 0;
            y = 0.0001;
            PointD pos = new PointD();
            pos.X = (cosv * x - sinv * y);
            pos.Y = (sinv * x + cosv * y);
            return pos;
        }
        /// <summary>
        /// 计算点积
        /// </summary>
        /// <param name="dir1"></param>
        /// <param name="dir2"></param>
        /// <returns></returns>
        double DirectionDot(PointD dir1, PointD dir2)
        {
            return dir1.X * dir2.X + dir1.Y * dir2.Y;
        }

        /// <summary>
        /// 计算方向夹角，即车辆行驶方向与测速点的角度
        /// 如果角度小于一定范围，那么就是车辆对着测速点行驶，认为可能会经过测速点
        /// </summary>
        /// <param name="dir1"></param>
        /// <param name="dir2"></param>
        /// <returns></returns>
        double DirectionAngle(PointD dir1, PointD dir2)
        {
            // Gives the unsigned angle in degrees, 0 to 180, from the normalised dot product, so
            // (1, 0) and (0, 1) give 90. A zero-length input returns 0, so a missing direction
            // counts as a perfect match.
            double length1, length2;
            length1 = Math.Sqrt(DirectionDot(dir1, dir1));
            length2 = Math.Sqrt(DirectionDot(dir2, dir2));
            double ddot = DirectionDot(dir1, dir2);

            double dmul = length1 * length2;
            if (dmul == 0)
            {
                return 0;
            }

            double dcos = ddot / dmul;
            // Clamping keeps rounding from pushing the cosine outside [-1, 1], where Math.Acos
            // returns NaN.
            dcos = Math.Max(-1f, dcos);
            dcos = Math.Min(1f, dcos);
            double dangle = Math.Acos(dcos);
            dangle *= 360f / (Math.PI * 2);
            return dangle;
        }
        #endregion //  常用工具函数
  #region IDisposable Support
        void IDisposable.Dispose()
        {
        }
        #endregion
    }
}
