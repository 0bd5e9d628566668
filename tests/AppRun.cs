using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SpeedCam.Utility;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpeedCam.Tests
{
    /// <summary>
    /// Runs the example (the app on the stand-in device) as a child process, as a person would:
    /// commands in, everything it prints out.
    /// </summary>
    static class AppRun
    {
        public static string NewDataDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "speedcam-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string RunIn(string dataDir, string commands, params string[] deviceSettings)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            psi.ArgumentList.Add(dataDir);
            foreach (var s in deviceSettings) psi.ArgumentList.Add(s);
            psi.Environment.Remove("FIREBASE_DATA_DIR");
            psi.Environment["FIREBASE_LATENCY_MS"] = "20";
            using var p = Process.Start(psi);
            p.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(300_000), "the example did not end");
            Assert.DoesNotContain("crash:", output);
            return output;
        }

        public static string Run(string commands, params string[] deviceSettings) => RunIn(NewDataDir(), commands, deviceSettings);

        /// <summary>The output after the echo of the n-th command that starts with this text.</summary>
        public static string After(string output, string command, int n = 1)
        {
            int i = -1;
            for (int k = 0; k < n; k++) i = output.IndexOf("> " + command, i + 1, StringComparison.Ordinal);
            Assert.True(i >= 0, "no command " + command);
            return output.Substring(i);
        }

        /// <summary>The output of one command: up to the next command's echo.</summary>
        public static string Of(string output, string command, int n = 1)
        {
            var rest = After(output, command, n);
            int j = rest.IndexOf("\n> ", StringComparison.Ordinal);
            return j < 0 ? rest : rest.Substring(0, j);
        }

        /// <summary>Stores the app's camera list and settings in the data folder, as the app saves them.</summary>
        public static void Seed(string dataDir, object cameras, object settings = null)
        {
            var prefs = new System.Collections.Generic.Dictionary<string, string>
            {
                ["CamRecords"] = Newtonsoft.Json.JsonConvert.SerializeObject(cameras),
            };
            if (settings != null) prefs["AppSettings"] = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
            File.WriteAllText(Path.Combine(dataDir, "preferences.json"), Newtonsoft.Json.JsonConvert.SerializeObject(prefs));
        }

        public static JObject Prefs(string dataDir) => JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "preferences.json")));
        public static JObject SavedSettings(string dataDir) => JObject.Parse((string)Prefs(dataDir)["AppSettings"]);
        public static List<CamRecord> AppList(string dataDir) => JsonConvert.DeserializeObject<List<CamRecord>>((string)Prefs(dataDir)["CamRecords"]);

        /// <summary>Writes the camera database (camera-db.example) as the Firebase replacement keeps it.</summary>
        public static void SeedDatabase(string dataDir, object tree)
        {
            Directory.CreateDirectory(Path.Combine(dataDir, "firebase"));
            File.WriteAllText(Path.Combine(dataDir, "firebase", "camera-db.example.json"), Newtonsoft.Json.JsonConvert.SerializeObject(tree));
        }

        /// <summary>Fixes every half second along longitude 121.0, northwards at kmh from lat0.</summary>
        public static string DriveNorth(double lat0, double kmh, int fixes)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < fixes; i++)
                sb.Append(FormattableString.Invariant($"fix {lat0 + i * kmh / 3.6 * 0.5 / 111195.0:0.000000} 121.0 {kmh} 0\nwait 0.5\n"));
            return sb.ToString();
        }

        public static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;
    }
}
