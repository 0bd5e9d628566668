/*
 * Stores and reads string values by key through Xamarin.Essentials Preferences; ReadText yields an
 * empty string for a missing key, so ContainsKey tells absent apart from empty.
 */
using Android.Runtime;
using Newtonsoft.Json;
using SpeedCam.Utility;
using Xamarin.Essentials;

namespace SpeedCam.Utility
{
    class AppAssets
    {
        public static bool ContainsKey(string key)
        {
            return Preferences.ContainsKey(key);
        }

        public static string ReadText(string key)
        {
            return Preferences.Get(key, "");
        }

        public static void WriteText(string key, string text)
        {
            Preferences.Set(key, text);
        }
    }
}
