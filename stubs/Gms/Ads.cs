// Stand-in for Google Play services ads: a banner that "loads" a moment after LoadAd and reports
// clicks, and the static Java load() methods that the app's JNI binding (Android.Gms.Ads.Hack)
// calls, answered with a ready ad through the callback's registered onAdLoaded.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context)
        {
            // Loads answered here never fail: each RewardedAd or InterstitialAd load reports a
            // ready ad, and onAdFailedToLoad is never called.
            Java.Interop.JniPeerMembers.Natives["com/google/android/gms/ads/rewarded/RewardedAd.load.(Landroid/content/Context;Ljava/lang/String;Lcom/google/android/gms/ads/AdRequest;Lcom/google/android/gms/ads/rewarded/RewardedAdLoadCallback;)V"] =
                args => Loaded(args[3], new Rewarded.RewardedAd());
            Java.Interop.JniPeerMembers.Natives["com/google/android/gms/ads/interstitial/InterstitialAd.load.(Landroid/content/Context;Ljava/lang/String;Lcom/google/android/gms/ads/AdRequest;Lcom/google/android/gms/ads/interstitial/InterstitialAdLoadCallback;)V"] =
                args => Loaded(args[3], new Interstitial.InterstitialAd());
        }

        /// <summary>Calls the callback's method registered as Java's onAdLoaded, on the UI thread.</summary>
        static void Loaded(object callback, Java.Lang.Object ad)
        {
            var method = callback.GetType().GetMethods().FirstOrDefault(m =>
                m.GetCustomAttributes(typeof(Android.Runtime.RegisterAttribute), true).Cast<Android.Runtime.RegisterAttribute>().Any(r => r.Name == "onAdLoaded"));
            Device.Ui.Post(() => method?.Invoke(callback, new object[] { ad }));
        }
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object { public AdRequest Build() => new AdRequest(); }
    }

    public class LoadAdError : Java.Lang.Object { }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdClicked() { }
    }

    public class AdView : ViewGroup
    {
        bool loaded;
        public AdView(Context context) : base(context) { Click += (s, e) => { if (loaded) AdListener?.OnAdClicked(); }; }
        public AdListener AdListener { get; set; }

        /// <summary>
        /// Always reports loaded after one second, whereas a real banner may report a failure
        /// instead.
        /// </summary>
        public void LoadAd(AdRequest request) =>
            Task.Delay(1000).ContinueWith(t => Device.Ui.Post(() => { loaded = true; AdListener?.OnAdLoaded(); }));

        internal override string Describe() => loaded ? " (ad loaded)" : " (ad loading)";
    }

    public interface IOnUserEarnedRewardListener : Android.Runtime.IJavaObject
    {
        void OnUserEarnedReward(Rewarded.IRewardItem p0);
    }
}

namespace Android.Gms.Ads.Rewarded
{
    public interface IRewardItem : Android.Runtime.IJavaObject { }

    class RewardItem : Java.Lang.Object, IRewardItem { }

    public class RewardedAd : Java.Lang.Object
    {
        public void SetImmersiveMode(bool immersive) { }
        /// <summary>
        /// Nothing is shown: the reward is reported at once, whereas a real ad grants it only after
        /// the user watches it.
        /// </summary>
        public void Show(Activity activity, IOnUserEarnedRewardListener listener) =>
            Device.Ui.Post(() => listener.OnUserEarnedReward(new RewardItem()));
    }
}

namespace Android.Gms.Ads.Interstitial { public class InterstitialAd : Java.Lang.Object { } }

namespace Android.Gms.Ads.AppOpen { public class AppOpenAd : Java.Lang.Object { } }

namespace Android.Runtime
{
    /// <summary>Names the Java method that a managed method stands for.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        /// <summary>
        /// Signature and connector are dropped here, whereas Android's RegisterAttribute keeps them
        /// as properties.
        /// </summary>
        public RegisterAttribute(string name, string signature, string connector) { Name = name; }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }
}
