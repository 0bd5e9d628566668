// Stand-in for Xamarin.Essentials (NuGet serves only its reference build, which throws off
// Android): preferences kept in the device's data folder, speech and share printed, MainThread
// on the stand-in device's UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Newtonsoft.Json;
using StandIn;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static Dictionary<string, string> values;
        static readonly object gate = new object();
        static string FilePath => Path.Combine(Device.DataDir, "preferences.json");

        static Dictionary<string, string> Values =>
            values ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static bool ContainsKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static string Get(string key, string defaultValue) { lock (gate) return Values.TryGetValue(key, out var v) ? v : defaultValue; }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                Values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }
    }

    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text)
        {
            Device.Print("speak: " + text);
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Device.Ui.IsCurrent;
        public static void BeginInvokeOnMainThread(Action action) => Device.Ui.RunOrPost(action);
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        /// <summary>Opens the system share sheet: a page over the app until `return`.</summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            Activities.OpenPage($"share: {request.Title} {request.Text} {request.Uri}".Replace("  ", " "), null, -1, null);
            return Task.CompletedTask;
        }
    }

    public static class Permissions { }

    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
        double Volume { get; set; }
        bool IsPlaying { get; }
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new StandInPlayer();
    }

    /// <summary>
    /// Stand-in for Plugin.SimpleAudioPlayer: prints "sound: TITLE" (the ID3 title of the loaded
    /// file) when it plays, and counts as playing for one second.
    /// </summary>
    class StandInPlayer : ISimpleAudioPlayer
    {
        string title;
        DateTime until;

        public double Volume { get; set; }
        public bool IsPlaying => DateTime.Now < until;

        public bool Load(Stream audioStream)
        {
            var data = new MemoryStream();
            audioStream.CopyTo(data);
            var b = data.ToArray();
            title = "(" + b.Length + " bytes)";
            // ID3v2.3: a 10-byte header, then frames of a 4-letter id, a 4-byte size and 2 flag bytes.
            for (int i = 10; b.Length > 10 && b[0] == 'I' && i + 10 < b.Length && b[i] != 0;)
            {
                int size = (b[i + 4] << 24) | (b[i + 5] << 16) | (b[i + 6] << 8) | b[i + 7];
                if (System.Text.Encoding.ASCII.GetString(b, i, 4) == "TIT2")
                    title = System.Text.Encoding.Latin1.GetString(b, i + 11, size - 1).TrimEnd('\0');
                i += 10 + size;
            }
            return true;
        }

        public void Play()
        {
            until = DateTime.Now.AddSeconds(1);
            Device.Print("sound: " + title);
        }
    }
}
