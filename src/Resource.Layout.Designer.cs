#pragma warning disable 1591

namespace SpeedCam {
    
    
    public partial class Resource {
        
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]
        public partial class Drawable {
            
            // aapt resource value: 0x7f020000
            public const int ic_navigation_black_24dp = 2130837504;
            
            // aapt resource value: 0x7f020001
            public const int ic_star_big_on_black_24dp = 2130837505;
            
            // aapt resource value: 0x7f020002
            public const int shape_round_statebar = 2130837506;
            
            // aapt resource value: 0x7f020003
            public const int shape_round_statebar_yellow = 2130837507;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]
        public partial class Id {
            
            // aapt resource value: 0x7f060027
            public const int SupportMapFragment = 2131099687;
            
            // aapt resource value: 0x7f060028
            public const int SupportStreetViewPanoramaFragment = 2131099688;
            
            // aapt resource value: 0x7f060002
            public const int adView = 2131099650;
            
            // aapt resource value: 0x7f060018
            public const int btnBackgroundService = 2131099672;
            
            // aapt resource value: 0x7f060025
            public const int btnMarkerVisible = 2131099685;
            
            // aapt resource value: 0x7f060024
            public const int btnQueryLocation = 2131099684;
            
            // aapt resource value: 0x7f060026
            public const int btnRecordVerify = 2131099686;
            
            // aapt resource value: 0x7f060017
            public const int btnSetting = 2131099671;
            
            // aapt resource value: 0x7f060019
            public const int btnShare = 2131099673;
            
            // aapt resource value: 0x7f06002f
            public const int btnShiftCancel = 2131099695;
            
            // aapt resource value: 0x7f06002c
            public const int btnShiftE = 2131099692;
            
            // aapt resource value: 0x7f06002e
            public const int btnShiftFinish = 2131099694;
            
            // aapt resource value: 0x7f06002a
            public const int btnShiftN = 2131099690;
            
            // aapt resource value: 0x7f06002d
            public const int btnShiftS = 2131099693;
            
            // aapt resource value: 0x7f06002b
            public const int btnShiftW = 2131099691;
            
            // aapt resource value: 0x7f060012
            public const int btn_record_verify = 2131099666;
            
            // aapt resource value: 0x7f060003
            public const int btn_update_data = 2131099651;
            
            // aapt resource value: 0x7f060001
            public const int container = 2131099649;
            
            // aapt resource value: 0x7f060023
            public const int edtQueryLocation = 2131099683;
            
            // aapt resource value: 0x7f060014
            public const int frgSpeed = 2131099668;
            
            // aapt resource value: 0x7f060029
            public const int glMap = 2131099689;
            
            // aapt resource value: 0x7f060033
            public const int llAlarmDistTime = 2131099699;
            
            // aapt resource value: 0x7f060000
            public const int llAppBackground = 2131099648;
            
            // aapt resource value: 0x7f060016
            public const int llSpeedNavi = 2131099670;
            
            // aapt resource value: 0x7f06000d
            public const int spn_app_timeout = 2131099661;
            
            // aapt resource value: 0x7f06000b
            public const int sw_app_close_auto = 2131099659;
            
            // aapt resource value: 0x7f06000c
            public const int sw_clock = 2131099660;
            
            // aapt resource value: 0x7f060005
            public const int sw_keep_screen_on = 2131099653;
            
            // aapt resource value: 0x7f06000a
            public const int sw_sound_alarm = 2131099658;
            
            // aapt resource value: 0x7f060008
            public const int sw_voice_alarm = 2131099656;
            
            // aapt resource value: 0x7f060007
            public const int sw_voice_open_close = 2131099655;
            
            // aapt resource value: 0x7f060009
            public const int sw_voice_overspeed = 2131099657;
            
            // aapt resource value: 0x7f060006
            public const int sw_wakeup_screen_auto = 2131099654;
            
            // aapt resource value: 0x7f060034
            public const int tvAlarmDistance = 2131099700;
            
            // aapt resource value: 0x7f060035
            public const int tvAlarmTime = 2131099701;
            
            // aapt resource value: 0x7f060030
            public const int tvBackground = 2131099696;
            
            // aapt resource value: 0x7f060013
            public const int tvClock = 2131099667;
            
            // aapt resource value: 0x7f060031
            public const int tvCurrentSpeed = 2131099697;
            
            // aapt resource value: 0x7f060032
            public const int tvLimitSpeed = 2131099698;
            
            // aapt resource value: 0x7f060015
            public const int tvLocationPermission = 2131099669;
            
            // aapt resource value: 0x7f060004
            public const int tvUpdateBadge = 2131099652;
            
            // aapt resource value: 0x7f06001c
            public const int tv_alarm_distance = 2131099676;
            
            // aapt resource value: 0x7f06001a
            public const int tv_fix_speed_current = 2131099674;
            
            // aapt resource value: 0x7f06001b
            public const int tv_fix_speed_limit = 2131099675;
            
            // aapt resource value: 0x7f060020
            public const int tv_int_alarm_distance = 2131099680;
            
            // aapt resource value: 0x7f060021
            public const int tv_int_alarm_time = 2131099681;
            
            // aapt resource value: 0x7f06001f
            public const int tv_int_speed_avg = 2131099679;
            
            // aapt resource value: 0x7f06001d
            public const int tv_int_speed_current = 2131099677;
            
            // aapt resource value: 0x7f06001e
            public const int tv_int_speed_limit = 2131099678;
            
            // aapt resource value: 0x7f060010
            public const int tv_our_app = 2131099664;
            
            // aapt resource value: 0x7f06000f
            public const int tv_rate_app = 2131099663;
            
            // aapt resource value: 0x7f06000e
            public const int tv_share_app = 2131099662;
            
            // aapt resource value: 0x7f060022
            public const int tv_speed_current_normal = 2131099682;
            
            // aapt resource value: 0x7f060011
            public const int tv_uninstall_app = 2131099665;
            
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]
        public partial class Layout {
            
            // aapt resource value: 0x7f030007
            public const int FragmentVerify = 2130903047;
            
            // aapt resource value: 0x7f030000
            public const int activity_main = 2130903040;
            
            // aapt resource value: 0x7f030001
            public const int fragment_empty = 2130903041;
            
            // aapt resource value: 0x7f030002
            public const int fragment_setting = 2130903042;
            
            // aapt resource value: 0x7f030003
            public const int fragment_speed = 2130903043;
            
            // aapt resource value: 0x7f030004
            public const int fragment_speed_fix = 2130903044;
            
            // aapt resource value: 0x7f030005
            public const int fragment_speed_int = 2130903045;
            
            // aapt resource value: 0x7f030006
            public const int fragment_speed_normal = 2130903046;
            
            // aapt resource value: 0x7f030008
            public const int spinner_item = 2130903048;
            
            // aapt resource value: 0x7f030009
            public const int spinner_item_dropdown = 2130903049;
            
            // aapt resource value: 0x7f03000a
            public const int view_float = 2130903050;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]
        public partial class String {
            
            // aapt resource value: 0x7f050000
            public const int app_name = 2131034112;
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
    }
}
#pragma warning restore 1591
