// Starts the stand-in device with SpeedCam installed and maps typed commands, one a line, to it.
// After each command it prints what changed on the screen; what the app says, plays, toasts and
// opens is printed as it happens. Usage: Example DATA_DIR [gps=off] [overlay=on]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using StandIn;

static class Program
{
    /// <summary>
    /// Returns 2 when no data directory is given, and 0 on quit or at the end of input.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Example DATA_DIR [gps=off] [overlay=on]");
            return 2;
        }
        // Every argument after the data directory is handed to Device.Boot as an option word, such
        // as gps=off.
        Device.Boot(args[0], typeof(SpeedCam.MainActivity).Assembly, args.Skip(1));
        Host.Settle();
        var last = Host.Screen();
        last.ForEach(Device.Print);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped before the echo, so they leave no
            // trace in the output.
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            Device.Print("> " + line.Trim());
            // Parsing with the invariant culture reads "25.03" the same on every locale.
            double D(int i) => double.Parse(w[i], CultureInfo.InvariantCulture);
            // Only "on" and "ok" count as true; any other word is false.
            bool On(int i) => w[i] == "on" || w[i] == "ok";
            switch (w[0])
            {
                case "quit": return 0;
                // Reprints the whole screen and makes it the new baseline, skipping the diff
                // below.
                case "screen": Host.Settle(); (last = Host.Screen()).ForEach(Device.Print); continue;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(D(1))); break;
                case "tap": Host.Tap(w[1]); break;
                case "check": Host.Check(w[1], On(2)); break;
                case "pick": Host.Pick(w[1], int.Parse(w[2])); break;
                case "type": Host.Type(w[1], string.Join(" ", w.Skip(2))); break;
                case "press": Host.Press(string.Join(" ", w.Skip(1))); break;
                case "back": Host.Back(); break;
                case "allow": Host.Answer(true); break;
                case "deny": Host.Answer(false); break;
                // A bare "return" counts as on.
                case "return": Host.Return(w.Length < 2 || On(1)); break;
                case "gps": Host.Gps(On(1)); break;
                case "overlay": Host.Overlay(On(1)); break;
                case "power": Host.Power(On(1)); break;
                // The fifth number is optional and defaults to 5.
                case "fix": Host.Fix(D(1), D(2), D(3), (float)D(4), w.Length > 5 ? (float)D(5) : 5f); break;
                case "light": Host.Light((float)D(1)); break;
                case "notification": Host.Notification(); break;
                case "drag": Host.Drag((int)D(1), (int)D(2)); break;
                case "marker": Host.Marker(w[1]); break;
                case "map": Host.MapTap(D(1), D(2)); break;
                case "info": Host.Info(w[1], w.Length > 2 && w[2] == "long"); break;
                // With two numbers a LatLng is passed with 0; with one number it is passed as the
                // float and the LatLng is null.
                case "street": Host.Street(w.Length > 2 ? 0 : (float)D(1), w.Length > 2 ? new Android.Gms.Maps.Model.LatLng(D(1), D(2)) : null); break;
                // Unknown commands skip settling and the diff.
                default: Device.Print("unknown command " + w[0]); continue;
            }
            Host.Settle();
            var now = Host.Screen();
            // Except is a set difference: a line that only moves, or appears once more, is not
            // reported.
            now.Except(last).ToList().ForEach(l => Device.Print("+ " + l));
            last.Except(now).ToList().ForEach(l => Device.Print("- " + l));
            last = now;
        }
        return 0;
    }
}
