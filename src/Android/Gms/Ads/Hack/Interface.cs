/*
 * Exposes static Load methods that call the Java static load methods of the Google Mobile Ads
 * interstitial and rewarded ad classes directly through JNI. Each Load turns the ad unit string
 * into a JNI local reference and packs the four arguments as raw handles. It then invokes the Java
 * method named by its JNI signature through the class's peer members. Afterwards it frees the
 * string and keeps the managed arguments reachable until the call has returned.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using Java.Lang;
using static Android.Graphics.Paint;
using static Android.Gms.Ads.Rewarded.RewardedAd;
using Object = Java.Lang.Object;

namespace Android.Gms.Ads.Hack
{
    /// <summary>
    /// Abstract with only static members, so it is used as a call target and never instantiated.
    /// </summary>
    public abstract class InterstitialAd : Java.Lang.Object
    {
        public static unsafe void Load(Android.Content.Context context, string adUnit, global::Android.Gms.Ads.AdRequest request, global::Android.Gms.Ads.Hack.AdLoadCallback callback)
        {
            // NewString yields a local reference that has to be released with DeleteLocalRef,
            // which the finally block does even when the Java call throws.
            IntPtr native_adUnit = Android.Runtime.JNIEnv.NewString(adUnit);
            try
            {
                // Four stack slots, one per parameter of the JNI signature and in the same order;
                // a null managed argument is passed as IntPtr.Zero, which Java sees as null.
                Java.Interop.JniArgumentValue* __args = stackalloc Java.Interop.JniArgumentValue[4];
                __args[0] = new Java.Interop.JniArgumentValue((context == null) ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
                __args[1] = new Java.Interop.JniArgumentValue(native_adUnit);
                __args[2] = new Java.Interop.JniArgumentValue((request == null) ? IntPtr.Zero : ((Java.Lang.Object)request).Handle);
                __args[3] = new Java.Interop.JniArgumentValue((callback == null) ? IntPtr.Zero : ((Java.Lang.Object)callback).Handle);
                // The text before the dot is the Java method name and the rest its JNI signature,
                // so the callback handle must refer to a Java InterstitialAdLoadCallback for the
                // call to match.
                _members.StaticMethods.InvokeVoidMethod("load.(Landroid/content/Context;Ljava/lang/String;Lcom/google/android/gms/ads/AdRequest;Lcom/google/android/gms/ads/interstitial/InterstitialAdLoadCallback;)V", __args);
            }
            finally
            {
                Android.Runtime.JNIEnv.DeleteLocalRef(native_adUnit);
                // Only raw handles went into the argument array, so these calls keep the managed
                // peers from being collected before the Java call is done with them.
                GC.KeepAlive((Java.Lang.Object)context);
                GC.KeepAlive((Java.Lang.Object)request);
                GC.KeepAlive((Java.Lang.Object)callback);
            }
        }

        /// <summary>
        /// Binds this type to the Java class
        /// com/google/android/gms/ads/interstitial/InterstitialAd; the static method lookup in Load
        /// goes through it.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers("com/google/android/gms/ads/interstitial/InterstitialAd", typeof(global::Android.Gms.Ads.Hack.InterstitialAd));
    }
    /// <summary>
    /// Same pattern as InterstitialAd, but bound to the Java rewarded ad class and a signature that
    /// takes a RewardedAdLoadCallback.
    /// </summary>
    public abstract class RewardedAd : Java.Lang.Object
    {
        public static unsafe void Load(Android.Content.Context context, string adUnit, global::Android.Gms.Ads.AdRequest request, global::Android.Gms.Ads.Hack.RewardedAdLoadCallback callback)
        {
            IntPtr native_adUnit = Android.Runtime.JNIEnv.NewString(adUnit);
            try
            {
                Java.Interop.JniArgumentValue* __args = stackalloc Java.Interop.JniArgumentValue[4];
                __args[0] = new Java.Interop.JniArgumentValue((context == null) ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
                __args[1] = new Java.Interop.JniArgumentValue(native_adUnit);
                __args[2] = new Java.Interop.JniArgumentValue((request == null) ? IntPtr.Zero : ((Java.Lang.Object)request).Handle);
                __args[3] = new Java.Interop.JniArgumentValue((callback == null) ? IntPtr.Zero : ((Java.Lang.Object)callback).Handle);
                _members.StaticMethods.InvokeVoidMethod("load.(Landroid/content/Context;Ljava/lang/String;Lcom/google/android/gms/ads/AdRequest;Lcom/google/android/gms/ads/rewarded/RewardedAdLoadCallback;)V", __args);
            }
            finally
            {
                Android.Runtime.JNIEnv.DeleteLocalRef(native_adUnit);
                GC.KeepAlive((Java.Lang.Object)context);
                GC.KeepAlive((Java.Lang.Object)request);
                GC.KeepAlive((Java.Lang.Object)callback);
            }
        }

        static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers("com/google/android/gms/ads/rewarded/RewardedAd", typeof(global::Android.Gms.Ads.Hack.RewardedAd));
    }
}
