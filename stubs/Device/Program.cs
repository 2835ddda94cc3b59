// Stand-in of the device: the start — the phone's own part (launcher icon, Home/Back buttons, settings,
// the user's touches), played from commands on standard input. Sets up the device stand-in from the
// environment, launches the app's launcher activity as Android would, and after each command prints
// the screen and what happened.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using StandIn;

namespace Device
{
    /// <summary>The phone: one command in, the screen and the events since the last command out.</summary>
    public sealed class Phone
    {
        /// <summary>Ends each answer, alone on its line.</summary>
        public const string EndOfAnswer = "---";

        public const string Commands =
            "screen | tap ID [N] | hold ID SECONDS | swipe ID left|right [N] [short] | type ID TEXT | pick ID N | slide ID VALUE [VALUE2] | " +
            "menu ID | back | home | open | network on|off | gps on|off | overlay allowed|denied | location LAT LON | allow | deny | wait SECONDS | quit";

        private Phone() { }

        /// <summary>True after the quit command.</summary>
        public bool Quit { get; private set; }

        /// <summary>
        /// Sets up the device from the environment (DEVICE_DATA_DIR, DEVICE_NETWORK on|off,
        /// DEVICE_GPS on|off, DEVICE_LOCATION "lat,lon", DEVICE_PERMISSIONS granted|ask, DEVICE_OVERLAY allowed|denied,
        /// DEVICE_PLAY_SERVICES yes|no, DEVICE_SDK), boots it and launches the app's launcher activity.
        /// </summary>
        public static Phone Start()
        {
            string Setting(string name, string fallback)
            {
                var value = Environment.GetEnvironmentVariable(name);
                return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
            }

            StandIn.Device.App = FindApp();
            StandIn.Device.DataDir = Path.GetFullPath(Setting("DEVICE_DATA_DIR", Path.Combine(Path.GetTempPath(), "pilot-device")));
            StandIn.Device.NetworkOn = OnOff(Setting("DEVICE_NETWORK", "on"), "DEVICE_NETWORK");
            StandIn.Device.GpsOn = OnOff(Setting("DEVICE_GPS", "on"), "DEVICE_GPS");
            var location = Setting("DEVICE_LOCATION", "44.1733,28.6383").Split(',');
            if (location.Length != 2) throw new ArgumentException("DEVICE_LOCATION must be \"lat,lon\"");
            StandIn.Device.SetLocation(Number(location[0]), Number(location[1]));
            var permissions = Setting("DEVICE_PERMISSIONS", "granted");
            // With "granted", the two location permissions hold from the start, as after an
            // install that grants them. On Android from SDK 23, such runtime permissions begin
            // ungranted until the user answers a request. "ask" leaves them ungranted here as
            // well.
            if (permissions == "granted")
            {
                StandIn.Device.GrantedPermissions.Add("android.permission.ACCESS_COARSE_LOCATION");
                StandIn.Device.GrantedPermissions.Add("android.permission.ACCESS_FINE_LOCATION");
            }
            else if (permissions != "ask") throw new ArgumentException("DEVICE_PERMISSIONS must be granted or ask");
            StandIn.Device.OverlayAllowed = Choice(Setting("DEVICE_OVERLAY", "allowed"), "allowed", "denied", "DEVICE_OVERLAY");
            StandIn.Device.PlayServices = Choice(Setting("DEVICE_PLAY_SERVICES", "yes"), "yes", "no", "DEVICE_PLAY_SERVICES");
            StandIn.Device.SdkInt = (int)Number(Setting("DEVICE_SDK", "33"));

            StandIn.Device.Boot();
            StandIn.Device.Launch();
            return new Phone();
        }

        /// <summary>The app (the "APK"): the assembly beside this program that holds an [Activity(MainLauncher = true)] class.</summary>
        private static Assembly FindApp()
        {
            var standIn = typeof(StandIn.Device).Assembly;
            foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(p => p, StringComparer.Ordinal))
            {
                Assembly assembly;
                try { assembly = Assembly.LoadFrom(path); }
                catch (BadImageFormatException) { continue; }
                if (assembly == standIn || !assembly.GetReferencedAssemblies().Any(r => r.Name == standIn.GetName().Name)) continue;
                StandIn.Device.App = assembly;
                try
                {
                    _ = StandIn.Device.LauncherActivity;
                    return assembly;
                }
                catch (InvalidOperationException) { }
                catch (ReflectionTypeLoadException) { }
            }
            throw new InvalidOperationException("no app with an [Activity(MainLauncher = true)] class beside " + AppContext.BaseDirectory);
        }

        /// <summary>The first answer: the screen after the launch.</summary>
        public string Screen()
        {
            StandIn.Device.WaitIdle();
            return Answer();
        }

        /// <summary>Runs one command on the phone and answers with the screen and the events since the last answer (or one error line).</summary>
        public string Run(string command)
        {
            var words = (command ?? string.Empty).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return Answer();
            try
            {
                Execute(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), command.Trim());
            }
            catch (Exception e) when (!StandIn.Device.ThrownByApp(e))
            {
                var message = (e as System.Reflection.TargetInvocationException)?.InnerException?.Message ?? e.Message;
                return "error: " + message + Environment.NewLine + EndOfAnswer + Environment.NewLine;
            }
            catch (Exception e)
            {
                StandIn.Device.ReportCrash(e);
            }
            if (Quit) return EndOfAnswer + Environment.NewLine;
            StandIn.Device.WaitIdle();
            return Answer();
        }

        private void Execute(string verb, string[] args, string line)
        {
            void Args(int min, int max)
            {
                if (args.Length < min || args.Length > max)
                    throw new ArgumentException($"usage: {Usage(verb)}");
            }
            string Rest(int skip) => string.Join(' ', line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(skip + 1));

            switch (verb)
            {
                case "screen":
                    Args(0, 0);
                    break;
                case "tap":
                    Args(1, 2);
                    OnMain(() => StandIn.Screen.Tap(args[0], args.Length > 1 ? Count(args[1]) : null));
                    break;
                case "hold":
                    Args(2, 2);
                    // from this thread: Screen delivers Down, holds, then Up on the main thread
                    StandIn.Screen.Hold(args[0], Number(args[1]));
                    break;
                case "swipe":
                    Args(2, 4);
                    if (args[1] != "left" && args[1] != "right") throw new ArgumentException("usage: " + Usage(verb));
                    var shortSwipe = args[^1] == "short";
                    var row = args.Length > (shortSwipe ? 3 : 2) ? Count(args[2]) : null;
                    OnMain(() => StandIn.Screen.Swipe(args[0], args[1], row, shortSwipe));
                    break;
                case "type":
                    if (args.Length < 1) throw new ArgumentException("usage: " + Usage(verb));
                    var text = Rest(1);
                    OnMain(() => StandIn.Screen.Type(args[0], text));
                    break;
                case "pick":
                    Args(2, 2);
                    OnMain(() => StandIn.Screen.Pick(args[0], Count(args[1]).Value));
                    break;
                case "slide":
                    Args(2, 3);
                    float? second = args.Length > 2 ? (float)Number(args[2]) : null;
                    OnMain(() => StandIn.Screen.Slide(args[0], (float)Number(args[1]), second));
                    break;
                case "menu":
                    Args(1, 1);
                    OnMain(() => StandIn.Screen.Menu(args[0]));
                    break;
                case "back":
                    Args(0, 0);
                    StandIn.Device.Back();
                    break;
                case "home":
                    Args(0, 0);
                    StandIn.Device.Home();
                    break;
                case "open":
                    Args(0, 0);
                    StandIn.Device.Open();
                    break;
                case "network":
                    Args(1, 1);
                    StandIn.Device.NetworkOn = OnOff(args[0], "network");
                    break;
                case "gps":
                    Args(1, 1);
                    StandIn.Device.GpsOn = OnOff(args[0], "gps");
                    break;
                case "overlay":
                    // the draw-over-apps switch the user turns in the phone's settings
                    Args(1, 1);
                    StandIn.Device.OverlayAllowed = Choice(args[0], "allowed", "denied", "overlay");
                    break;
                case "location":
                    Args(2, 2);
                    StandIn.Device.SetLocation(Number(args[0]), Number(args[1]));
                    break;
                case "allow":
                case "deny":
                    Args(0, 0);
                    if (!StandIn.Device.PermissionRequestPending) throw new ArgumentException("no permission request is on screen");
                    OnMain(() => StandIn.Device.AnswerPermissions(verb == "allow"));
                    break;
                case "wait":
                    Args(1, 1);
                    var seconds = Number(args[0]);
                    if (seconds < 0) throw new ArgumentException("usage: " + Usage(verb));
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                case "quit":
                    Args(0, 0);
                    Quit = true;
                    break;
                default:
                    throw new ArgumentException($"unknown command '{verb}' (commands: {Commands})");
            }
        }

        /// <summary>Device input runs on the main thread, as a phone delivers it.</summary>
        private static void OnMain(Action action) => StandIn.Device.RunOnMain(action);

        private static string Usage(string verb) =>
            Commands.Split(" | ").FirstOrDefault(c => c.StartsWith(verb + " ", StringComparison.Ordinal) || c == verb) ?? verb;

        private static string Answer()
        {
            var text = new StringBuilder();
            var screen = StandIn.Device.RunOnMain(() => StandIn.Screen.Describe());
            text.Append(screen);
            if (screen.Length > 0 && !screen.EndsWith('\n')) text.AppendLine();
            foreach (var e in StandIn.Device.TakeEvents()) text.AppendLine(e);
            text.AppendLine(EndOfAnswer);
            return text.ToString();
        }

        private static bool OnOff(string value, string what) => Choice(value, "on", "off", what);

        private static bool Choice(string value, string yes, string no, string what)
        {
            if (string.Equals(value, yes, StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(value, no, StringComparison.OrdinalIgnoreCase)) return false;
            throw new ArgumentException($"{what}: {yes} or {no}, not '{value}'");
        }

        private static double Number(string value) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                ? number
                : throw new ArgumentException($"not a number: '{value}'");

        private static int? Count(string value) =>
            int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var n) && n >= 1
                ? n
                : throw new ArgumentException($"not a row number (1, 2, …): '{value}'");

        /// <summary>Reads commands from standard input until quit or its end; the app's own console output goes to standard error.</summary>
        public static int Main(string[] args)
        {
            var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            Console.SetOut(Console.Error);
            Phone phone;
            try
            {
                phone = Start();
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                Console.Error.WriteLine("device: " + e.Message);
                return 2;
            }
            stdout.Write(phone.Screen());
            stdout.Flush();
            string line;
            while (!phone.Quit && (line = Console.In.ReadLine()) != null)
            {
                stdout.Write(phone.Run(line));
                stdout.Flush();
            }
            return 0;
        }
    }
}
