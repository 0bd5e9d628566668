/*
 * Shows a draggable overlay window with the current speed and, while a camera is tracked, its
 * limit, distance and time. The constructor inflates the layout into _floatingView and sets up
 * overlay window parameters at the position saved in settings. It also attaches a touch handler
 * that drags the window, saves its place on release and, on a short tap, opens MainActivity and
 * hides the overlay. UpdateVisible adds or removes the window and UpdateState fills it; both run
 * on the UI thread and do nothing once DestroyFloatView has cleared the view.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Nio;

namespace SpeedCam.Utility
{
    /// <summary>
    /// 实时界面刷新体
    /// </summary>
    public class SCFloatView : View
    {
        IWindowManager _windowManager;
        WindowManagerLayoutParams _layoutParams;
        public View _floatingView;

        float _touchStartX;
        float _touchStartY;
        float _worldStartX;
        float _worldStartY;
        float _touchCurrentX;
        float _touchCurrentY;

        TextView tvCurrentSpeed,tvAlarmDistance
            ,tvLimitSpeed, tvBackground;
        TextView tvAlarmTime;
        LinearLayout llAlarmDistTime;
        public SCFloatView(Context context) : base(context)
        {
            _windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            _floatingView = LayoutInflater.From(context).Inflate(Resource.Layout.view_float, null, false);
            // The Phone type is replaced just below by the overlay type that suits the running
            // Android version. NotFocusable leaves key input with whatever is underneath.
            _layoutParams = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent,
                    WindowManagerTypes.Phone, WindowManagerFlags.NotFocusable, Format.Translucent)
            {
                Gravity = GravityFlags.Left | GravityFlags.Top
            };
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                _layoutParams.Type = WindowManagerTypes.ApplicationOverlay;//适配Android O
            }
            else
            {
                _layoutParams.Type = WindowManagerTypes.SystemAlert;
            }
            tvCurrentSpeed = _floatingView.FindViewById<TextView>(Resource.Id.tvCurrentSpeed);
            tvAlarmDistance = _floatingView.FindViewById<TextView>(Resource.Id.tvAlarmDistance);
            tvLimitSpeed = _floatingView.FindViewById<TextView>(Resource.Id.tvLimitSpeed);
            tvBackground = _floatingView.FindViewById<TextView>(Resource.Id.tvBackground);
            tvAlarmTime = _floatingView.FindViewById<TextView>(Resource.Id.tvAlarmTime);
            llAlarmDistTime = _floatingView.FindViewById<LinearLayout>(Resource.Id.llAlarmDistTime);
            // Only the speed shows until UpdateState reveals the camera fields.
            tvAlarmDistance.Visibility = ViewStates.Gone;
            tvLimitSpeed.Visibility = ViewStates.Gone;
            tvBackground.Visibility = ViewStates.Gone;
            _layoutParams.X = 0;
            _layoutParams.Y = 0;
            _layoutParams.VerticalMargin = 0f;
            _layoutParams.HorizontalMargin = 0f;
            // The zero defaults are overwritten by the saved position, so the window reopens where
            // it was last dropped.
            _layoutParams.X = AppData.Settings.FloatViewX;
            _layoutParams.Y = AppData.Settings.FloatViewY;
            // Captured by the touch handler, so it persists between events and holds the time of
            // the last Down.
            DateTime dtClick = DateTime.Now;
            _floatingView.Touch += (object s, Android.Views.View.TouchEventArgs e) => {
                // The status bar height, read from the system dimension resource, is subtracted
                // from the raw Y. It stays 0 if the resource is not found.
                int statusBarHeight = 0;
                int resourceId = Android.App.Application.Context.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                if (resourceId > 0)
                {
                    //根据资源ID获取响应的尺寸值
                    statusBarHeight = Android.App.Application.Context.Resources.GetDimensionPixelSize(resourceId);
                }
                _touchCurrentX = e.Event.RawX;
                _touchCurrentY = e.Event.RawY - statusBarHeight;
                switch (e.Event.Action)
                {
                    case MotionEventActions.Down:
                        // GetX and GetY are the finger's offset inside the view, so the window is
                        // placed at the raw point minus that offset and stays under the finger.
                        // Offset (20, 10), raw (300, 424) and a 24 px status bar give position
                        // (280, 390).
                        _touchStartX = e.Event.GetX();
                        _touchStartY = e.Event.GetY();
                        _worldStartX = _touchCurrentX;
                        _worldStartY = _touchCurrentY;
                        dtClick = DateTime.Now;
                        break;
                    case MotionEventActions.Move:
                        UpdateViewPosition();
                        break;
                    case MotionEventActions.Up:
                        UpdateViewPosition();
                        _touchStartX = _touchStartY = 0;
                        if(_floatingView != null)
                        {
                            var lp = _floatingView.LayoutParameters.JavaCast<Android.Views.WindowManagerLayoutParams>();
                            // 存储悬浮窗口位置
                            AppData.Settings.FloatViewX = lp.X;
                            AppData.Settings.FloatViewY = lp.Y;
                            AppData.Settings.Save();
                        }
                        // A release counts as a tap when it comes less than 200 ms after Down and
                        // the finger moved under 10 px on each axis; anything else is only a drag.
                        var dx = Math.Abs(_touchCurrentX - _worldStartX);
                        var dy = Math.Abs(_touchCurrentY - _worldStartY);
                        var dt = DateTime.Now - dtClick;
                        if (dt.TotalMilliseconds < 200 && dx < 10 && dy < 10)
                        {
                            Intent intent = new Intent(Context, typeof(MainActivity));
                            intent.SetFlags(ActivityFlags.SingleTop); // 已在栈顶时复用Activity
                            intent.SetAction("android.intent.action.VIEW"); // 设置Action
                            // Android 12 要求PendingIntent明确指定可变性，否则app将会crash;

                            var flags = Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.S ? Android.App.PendingIntentFlags.Mutable : 0;
                            // The intent is wrapped in a PendingIntent and sent at once. The
                            // overlay is then removed if it is showing, and UpdateVisible can add
                            // it back.
                            Android.App.PendingIntent pendingIntent = Android.App.PendingIntent.GetActivity(Context, 0, intent, flags);
                            pendingIntent.Send();
                            if (_floatingView.IsShown == true)
                            {
                                _windowManager?.RemoveView(_floatingView);
                            }
                        }
                        
                        break;
                }
            };

        }
        /// <summary>
        /// 附加到窗口时，允许主界面在锁屏上显示并解除锁屏
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            if(MainActivity.Current == null)
            {
                return;
            }
            // Lets MainActivity's window show over the lock screen and dismiss it whenever the
            // overlay is attached.
            MainActivity.Current.Window.AddFlags(WindowManagerFlags.DismissKeyguard | WindowManagerFlags.ShowWhenLocked);
        }
        private void UpdateViewPosition()
        {
            // The window position is the raw touch point minus the touch offset inside the view.
            _layoutParams.X = (int)(_touchCurrentX - _touchStartX);
            _layoutParams.Y = (int)(_touchCurrentY - _touchStartY);
            _windowManager.UpdateViewLayout(_floatingView, _layoutParams);
        }

        public void DestroyFloatView()
        {
            if (_floatingView != null && _floatingView.IsShown)
            {
                _windowManager?.RemoveView(_floatingView);
            }
            // With the reference cleared, later UpdateState and UpdateVisible calls return without
            // doing anything.
            _floatingView = null;
        }
        public void UpdateState(SCFloatViewState state)
        {
            MainActivity.Current.RunOnUiThread(() =>
            {
                if (_floatingView == null)
                {
                    return;
                }
                // Three display states. With no camera only the speed shows; a CamTrackedFix
                // camera shows speed, distance and limit. A CamTrackedInt camera alone switches to
                // the yellow background and shows AverageSpeed, distance, limit and time. When
                // both are set the CamTrackedFix layout applies, because the last branch needs it
                // null.
                if (state.CamTrackedFix == null && state.CamTrackedInt == null)
                {
                    tvCurrentSpeed.SetBackgroundResource(Resource.Drawable.shape_round_statebar);
                    tvBackground.Visibility = ViewStates.Gone;
                    tvLimitSpeed.Visibility = ViewStates.Gone;
                    llAlarmDistTime.Visibility = ViewStates.Gone;

                    tvCurrentSpeed.Text = state.CurrentSpeed;
                }
                if (state.CamTrackedFix != null)
                {
                    tvCurrentSpeed.SetBackgroundResource(Resource.Drawable.shape_round_statebar);
                    tvBackground.Visibility = ViewStates.Visible;
                    tvLimitSpeed.Visibility = ViewStates.Visible;
                    llAlarmDistTime.Visibility = ViewStates.Visible;
                    tvAlarmDistance.Visibility = ViewStates.Visible;
                    tvAlarmTime.Visibility = ViewStates.Gone;

                    tvCurrentSpeed.Text = state.CurrentSpeed;

                    tvAlarmDistance.Text = state.AlarmDistance;
                    tvLimitSpeed.Text = state.CamTrackedFix?.limit;
                }
                if (state.CamTrackedFix == null && state.CamTrackedInt != null)
                {
                    tvCurrentSpeed.SetBackgroundResource(Resource.Drawable.shape_round_statebar_yellow);
                    tvBackground.Visibility = ViewStates.Visible;
                    tvLimitSpeed.Visibility = ViewStates.Visible;
                    llAlarmDistTime.Visibility = ViewStates.Visible;
                    tvAlarmDistance.Visibility = ViewStates.Visible;
                    tvAlarmTime.Visibility = ViewStates.Visible;

                    tvCurrentSpeed.Text = state.AverageSpeed;

                    tvAlarmDistance.Text = state.AlarmDistanceInt;
                    tvLimitSpeed.Text = state.CamTrackedInt?.limit;
                    tvAlarmTime.Text = state.AlarmTimeInt;
                }
            });
        }
        public void UpdateVisible(SCFloatViewState state)
        {
            MainActivity.Current.RunOnUiThread(() =>
            {
                if (_floatingView == null)
                {
                    return;
                }
                // IsShown serves as the attached test, so repeated calls neither add the view
                // twice nor remove it when it is absent.
                if (state.IsFloat == true && _floatingView.IsShown == false)
                {
                    _windowManager?.AddView(_floatingView, _layoutParams);
                    // The window holds the inflated view, not this one, so this view's attach
                    // hook is run here.
                    OnAttachedToWindow();
                }
                if (state.IsFloat == false && _floatingView.IsShown == true)
                {
                    _windowManager?.RemoveView(_floatingView);
                }
            });
        }
    }

}
