using Android.Runtime;

namespace Android.Gms.Ads.Hack
{
    /// <summary>
    /// Binding of the Java AdLoadCallback that the static load calls in Interface.cs take. Java
    /// calls onAdLoaded with the loaded ad.
    /// </summary>
    [Register("com/google/android/gms/ads/AdLoadCallback", DoNotGenerateAcw = true)]
    public abstract class AdLoadCallback : Java.Lang.Object
    {
        [Register("onAdFailedToLoad", "(Lcom/google/android/gms/ads/LoadAdError;)V", "GetOnAdFailedToLoadHandler")]
        public virtual void OnAdFailedToLoad(LoadAdError p0)
        {
        }

        [Register("onAdLoaded", "(Ljava/lang/Object;)V", "GetOnAdLoadedHandler")]
        public virtual void OnAdLoaded(Java.Lang.Object p0)
        {
        }
    }

    /// <summary>
    /// The rewarded-ad callback: the loaded object is handed on as a RewardedAd.
    /// </summary>
    [Register("com/google/android/gms/ads/rewarded/RewardedAdLoadCallback", DoNotGenerateAcw = true)]
    public abstract class RewardedAdLoadCallback : AdLoadCallback
    {
        public override void OnAdLoaded(Java.Lang.Object p0)
        {
            OnRewardedAdLoaded((Android.Gms.Ads.Rewarded.RewardedAd)p0);
        }

        public virtual void OnRewardedAdLoaded(Android.Gms.Ads.Rewarded.RewardedAd rewardedAd)
        {
        }
    }
}
