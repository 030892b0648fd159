// Stand-in for the phone's screen and keys: a console over the device (Microsoft.Phone.Testing.Device) running the app.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using System.Windows;
using Microsoft.Phone.Testing;

namespace Phone
{
    public static class Program
    {
        const string Help = "tap NAME|TEXT, type NAME TEXT, enter NAME, back, pivot N, appbar N|TEXT, menu N|TEXT, answer ok|cancel, "
            + "photo FILE|cancel, pinch NAME RATIO, drag NAME DX DY, doubletap NAME, gps LAT LNG, location on|off, "
            + "deactivate, activate, wait SECONDS, scroll [NAME], show, quit";

        static readonly BlockingCollection<string> input = new BlockingCollection<string>();
        static readonly Device device = new Device();
        static string shown, answer, pending;
        static int launched;

        public static int Main()
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true }.Start();
            device.OnMessageBox = MessageBox;
            Console.WriteLine("commands: " + Help);
            device.Launch(typeof(ZALDATIA.App).Assembly);
            device.Settle();
            Show(false);
            while (!device.IsClosed)
            {
                string line = Next();
                if (line == null || line.Trim() == "quit") break;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                try { Run(line.Trim()); }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
                device.Settle();
                Show(line.Trim() == "show");
            }
            if (device.IsClosed)
                Console.WriteLine(device.Crash == null || device.Crash is ZALDATIA.ExitException ? "(the app closed)" : "(the app crashed: " + device.Crash + ")");
            return 0;
        }

        // the next line a person types; meanwhile the app runs on and its screen is shown as it changes
        static string Next()
        {
            string line = null;
            while (pending == null && !input.TryTake(out line, 50))
            {
                if (input.IsCompleted) return null;
                device.Settle(0.05, 0.5);
                Show(false);
                if (device.IsClosed) return null;
            }
            line = pending ?? line;
            pending = null;
            return line;
        }

        static void Run(string line)
        {
            string[] w = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            string rest = w.Length > 1 ? w[1] : "";
            switch (w[0])
            {
                case "tap": Enabled(device.Tap(rest)); break;
                case "type":
                    string[] t = rest.Split(new[] { ' ' }, 2);
                    device.Type(t[0], t.Length > 1 ? t[1] : "");
                    break;
                case "enter": device.Enter(rest); break;
                case "back": device.Back(); break;
                case "pivot": device.Pivot(int.Parse(rest)); break;
                case "appbar":
                    int i;
                    Enabled(int.TryParse(rest, out i) ? device.AppBar(i) : device.Tap(rest));
                    break;
                case "menu":
                    Enabled(int.TryParse(rest, out i) ? device.Menu(i) : device.Tap(rest));
                    break;
                case "answer": answer = rest; break;
                case "photo": device.Photo(rest == "cancel" ? null : rest); break;
                case "pinch":
                    string[] p = rest.Split(' ');
                    device.Pinch(p[0], double.Parse(p[1], CultureInfo.InvariantCulture));
                    break;
                case "drag":
                    string[] d = rest.Split(' ');
                    device.Drag(d[0], double.Parse(d[1], CultureInfo.InvariantCulture), double.Parse(d[2], CultureInfo.InvariantCulture));
                    break;
                case "doubletap": device.DoubleTap(rest); break;
                case "gps":
                    string[] g = rest.Split(' ');
                    device.Gps(double.Parse(g[0], CultureInfo.InvariantCulture), double.Parse(g[1], CultureInfo.InvariantCulture));
                    break;
                case "location": device.LocationAllowed = rest != "off"; break;
                case "deactivate": device.Deactivate(); break;
                case "activate": device.Activate(); break;
                case "wait": device.Run(double.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "scroll": device.Scroll(rest == "" ? null : rest); break;
                case "show": break;
                default: Console.WriteLine("! commands: " + Help); break;
            }
        }

        static void Enabled(bool enabled)
        {
            if (!enabled) Console.WriteLine("! it is disabled");
        }

        // the screen, when it changed; then the launchers the app opened
        static void Show(bool always)
        {
            string screen = device.Screen();
            if (always || screen != shown) Console.Write(screen);
            shown = screen;
            for (; launched < device.Launched.Count; launched++) Console.WriteLine("[launched: " + device.Launched[launched] + "]");
        }

        // a message box waits for the person's answer: "answer ok|cancel" (an empty line is OK; any other command answers OK and runs next)
        static MessageBoxResult MessageBox(string text, string caption, MessageBoxButton button)
        {
            Show(false);
            Console.WriteLine("[message box] " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + text + (button == MessageBoxButton.OKCancel ? "  (ok/cancel)" : "  (ok)"));
            string line = answer;
            answer = null;
            if (line == null)
            {
                try { line = input.Take(); }
                catch (InvalidOperationException) { line = ""; }
                line = line.Trim();
                if (line.StartsWith("answer"))
                {
                    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                    line = line.Substring(6).Trim();
                }
                else if (line != "") { pending = line; line = ""; }
            }
            bool cancel = button == MessageBoxButton.OKCancel && line == "cancel";
            Console.WriteLine(cancel ? "(cancel)" : "(ok)");
            return cancel ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }
    }
}
