/*
 * Shows the rewarded ad held in AppData once, when this activity becomes visible and the one-shot
 * reward flag is set, and finishes the activity as soon as it stops. The ad is shown on
 * MainActivity.Current, which is also passed as its listener.
 */
using Android.App;
using Android.Gms.Ads;
using Android.Gms.Ads.AppOpen;
using Android.Gms.Ads.Interstitial;
using Android.Gms.Ads.Rewarded;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using SpeedCam.Utility;
using AndroidX.AppCompat.App;
using Android.Content;

namespace SpeedCam
{
    [Activity(Label = "RewardActivity")]
    public class RewardActivity : AppCompatActivity, IOnUserEarnedRewardListener
    {
        public RewardActivity Instance;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Instance = this;
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (AppData.RewardAd != null)
            {
                if (AppData.IsRewardNeeded)
                {
                    // The flag is cleared before Show, so a later OnStart does not show the same
                    // ad again.
                    AppData.IsRewardNeeded = false;
                    AppData.RewardAd.Show(MainActivity.Current, MainActivity.Current);
                }
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            Finish();
        }

        public void OnUserEarnedReward(IRewardItem p0)
        {
        }
    }
}
