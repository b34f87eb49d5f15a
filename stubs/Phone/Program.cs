// The phone (no vendor counterpart): plays Android's part for the app. It starts the head's
// [Application] and its MainLauncher activity as the launcher does, runs the app's main loop on
// one thread, reads one command a line from standard input and, once the app is idle, prints the
// screen as text (README.md, "The phone").
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Android.Stand;
using Plugin.AppShortcuts;
using Xamarin.Essentials;
using Xamarin.Forms;
using DroidPhone = Android.Stand.Phone;
using Switch = Xamarin.Forms.Switch;

static class Program
{
    static int inflight; // HTTP requests under way (AppWork)
    static int running; // tasks running on the thread pool (AppWork)
    static bool finished;
    static TextWriter screen; // the phone's own output

    static int Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        screen = Console.Out;
        // Events show as they happen; what the app writes to its console goes to Android's log.
        PhoneState.Show = screen.WriteLine;
        Console.SetOut(TextWriter.Synchronized(new LogWriter()));
        // A Brazilian phone.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        // Android keeps the app's files under its data folder; here that folder is under $HOME.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", PhoneState.DataFolder);
        new AppWork(); // EventListeners stay registered while the process runs
        MainLoop.Crash += e => Fatal(e, "main");
        AppDomain.CurrentDomain.UnhandledException += (s, e) => Fatal((Exception)e.ExceptionObject, Thread.CurrentThread.Name ?? "worker");
        DroidPhone.Finished += () => finished = true;
        new Thread(() => MainLoop.Run(CancellationToken.None)) { Name = "main", IsBackground = true }.Start();
        while (MainLoop.Thread == null) Thread.Sleep(1);

        // What the launcher reads from the manifest: the [Application] class and the MainLauncher activity.
        var head = Assembly.Load("DaldeVel.Droid").GetTypes();
        Run(() =>
        {
            DroidPhone.StartApplication(head.First(t => t.IsDefined(typeof(Android.App.ApplicationAttribute))));
            DroidPhone.StartActivity(head.First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true));
        });
        Show(null);
        string line;
        while (!finished && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (Console.IsInputRedirected) screen.WriteLine("> " + line);
            if (line == "quit") break;
            var before = MainLoop.Invoke(() => Screen.Pages().ToList());
            Command(line);
            Show(before);
        }
        screen.Flush();
        // The phone is switched off: the app's services and timers end with it.
        Environment.Exit(0);
        return 0;
    }

    /// <summary>Runs a command; what the user asked wrong is shown, what the app threw crashes it.</summary>
    static void Command(string line)
    {
        int sp = line.IndexOf(' ');
        string cmd = sp < 0 ? line : line[..sp], arg = sp < 0 ? "" : line[(sp + 1)..].Trim();
        try
        {
            switch (cmd)
            {
                case "screen": return;
                case "wait": Thread.Sleep((int)(Num(arg) * 1000)); return;
                case "gps":
                    if (arg == "off" || arg == "on") PhoneState.GpsOn = arg == "on";
                    else
                    {
                        var ll = arg.Split(' ', ',').Where(s => s.Length > 0).ToArray();
                        PhoneState.Position = new Location(Num(ll[0]), Num(ll[1]));
                    }
                    return;
                case "camera":
                    PhoneState.NextPicture = File.Exists(arg) ? Path.GetFullPath(arg) : throw new PhoneError("no such file: " + arg);
                    return;
                case "shortcuts":
                    foreach (var s in CrossAppShortcuts.Current.Shortcuts.ToList())
                        screen.WriteLine($"[shortcut] {s.Label}: {s.Description} ({s.Uri})");
                    return;
            }
        }
        catch (Exception e) when (e is PhoneError || e is FormatException || e is IndexOutOfRangeException)
        {
            screen.WriteLine("?? " + e.Message);
            return;
        }
        Run(() => Act(cmd, arg));
    }

    /// <summary>The commands that touch the app, run on its main thread.</summary>
    static void Act(string cmd, string arg)
    {
        var s = new Screen();
        // An open dialog takes the touches (back cancels it).
        if (Alerts.Open.Count > 0 && !"yes no answer back notifications notification shortcut link".Split(' ').Contains(cmd))
            throw new PhoneError("an alert is open: yes, no, answer TEXT or back");
        switch (cmd)
        {
            case "tap": s.Tap(arg); break;
            case "type":
                {
                    var (f, text) = s.Field<InputView>(arg);
                    Enabled(f);
                    // Typed as a keyboard does, one character at a time (masks format as it goes).
                    f.Text = "";
                    foreach (var c in text)
                        if (f.MaxLength < 0 || (f.Text?.Length ?? 0) < f.MaxLength) f.Text = (f.Text ?? "") + c;
                    break;
                }
            case "enter":
                switch (Enabled(s.Field<InputView>(arg).Item1))
                {
                    case Entry e: e.SendCompleted(); break;
                    case Editor e: e.SendCompleted(); break;
                }
                break;
            case "unfocus":
                {
                    var f = s.Field<InputView>(arg).Item1;
                    f.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    f.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    break;
                }
            case "pick":
                {
                    var (p, item) = s.Field<Picker>(arg, (p, item) => p.Items.Any(i => Has(i, item)));
                    Enabled(p).SelectedIndex = p.Items.IndexOf(p.Items.First(i => Has(i, item)));
                    break;
                }
            case "toggle":
                switch (Enabled(s.Field<View>(arg, (v, rest) => rest == "" && (v is Switch || v is CheckBox)).Item1))
                {
                    case Switch w: w.IsToggled = !w.IsToggled; break;
                    case CheckBox c: c.IsChecked = !c.IsChecked; break;
                }
                break;
            case "check": s.Check(arg); break;
            case "date":
                {
                    int sp = arg.LastIndexOf(' ');
                    var d = DateTime.ParseExact(arg[(sp + 1)..], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    Enabled(s.Field<DatePicker>(sp < 0 ? "" : arg[..sp]).Item1).Date = d;
                    break;
                }
            case "slide": s.Slide(); break;
            case "step": s.Step(arg); break;
            case "marker": s.Marker(arg, false); break;
            case "infowindow": s.Marker(arg, true); break;
            case "menu":
                (Screen.Chain().OfType<FlyoutPage>().FirstOrDefault() ?? throw new PhoneError("no menu on this screen")).IsPresented = true;
                break;
            case "back":
                if (Alerts.Open.Count > 0) Alert().Answer(false);
                else if (Screen.Chain().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented) is FlyoutPage open)
                    open.IsPresented = false;
                else if (!DroidPhone.BackPressed())
                    finished = true;
                break;
            case "yes": Alert().Answer(true); break;
            case "no": Alert().Answer(false); break;
            case "answer":
                {
                    var a = Alert();
                    if (a.Buttons != null) // an action sheet: the button named
                        a.AnswerText(a.Buttons.FirstOrDefault(b => Has(b, arg)) ?? throw new PhoneError("no button " + arg));
                    else if (a.IsPrompt) a.AnswerText(arg);
                    else throw new PhoneError("the alert asks no text: yes or no");
                    break;
                }
            case "notifications":
                foreach (var n in DroidPhone.Notifications)
                    screen.WriteLine($"[notification] {n.Title}: {n.Text}{(n.Ongoing ? " (ongoing)" : "")}"
                        + string.Concat(n.Actions.Select(a => $" ({a.Title})")));
                break;
            case "notification":
                {
                    // An action's button, else the notification itself.
                    var shade = DroidPhone.Notifications;
                    var intent = shade.SelectMany(n => n.Actions).FirstOrDefault(a => Has(a.Title, arg))?.ActionIntent
                        ?? shade.FirstOrDefault(n => Has(n.Title, arg) || Has(n.Text, arg))?.ContentIntent;
                    (intent ?? throw new PhoneError("no notification or action " + arg)).Send();
                    break;
                }
            case "shortcut":
                DroidPhone.OpenLink(new Uri((CrossAppShortcuts.Current.Shortcuts.ToList().FirstOrDefault(c => Has(c.Label, arg))
                    ?? throw new PhoneError("no shortcut " + arg)).Uri));
                break;
            case "link": DroidPhone.OpenLink(new Uri(arg)); break;
            // The push service replaces the app's token (OnTokenRefresh).
            case "token": Plugin.FirebasePushNotification.FirebasePushNotificationManager.Initialize(null, true, false); break;
            default: throw new PhoneError("unknown command: " + cmd);
        }
    }

    static OpenAlert Alert() => Alerts.Open.LastOrDefault() ?? throw new PhoneError("no alert open");

    static T Enabled<T>(T v) where T : VisualElement => v.IsEnabled ? v : throw new PhoneError("disabled");

    public static bool Has(string text, string part) => text != null && text.Contains(part, StringComparison.OrdinalIgnoreCase);

    static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Runs an action on the main loop; what the app's code throws there is a crash.</summary>
    static void Run(Action action)
    {
        Exception crash = null;
        string error = null;
        MainLoop.Invoke(() =>
        {
            try { action(); }
            catch (PhoneError e) { error = e.Message; }
            catch (Exception e) { crash = e is TargetInvocationException t ? t.InnerException : e; }
        });
        if (error != null) screen.WriteLine("?? " + error);
        if (crash != null) Fatal(crash, "main");
    }

    /// <summary>Waits until the app is idle, then prints its screen.</summary>
    static void Show(List<Page> before)
    {
        for (int i = 0; i < 5; i++)
        {
            var clock = Stopwatch.StartNew();
            do Thread.Sleep(20);
            while (!finished && clock.ElapsedMilliseconds < 30000 && !Idle(300)
                && !(Alerts.Open.Count > 0 && MainLoop.IsIdle(100)));
            // Pages the app showed meanwhile are drawn now (queued alerts of theirs open then).
            Run(() =>
            {
                foreach (var p in Screen.Roots()) DroidPhone.EnableTree(p);
                new Screen(); // and their renderers made (the map's)
            });
            if (finished || Idle(0)) break;
        }
        if (finished)
        {
            screen.WriteLine("[phone] the app's activity finished");
            return;
        }
        screen.Write(MainLoop.Invoke(() =>
        {
            // The flyout stays open until a command navigates.
            if (before != null && !before.SequenceEqual(Screen.Pages()))
                foreach (var f in Screen.Chain().OfType<FlyoutPage>()) f.IsPresented = false;
            return new Screen().ToString();
        }));
    }

    static void Fatal(Exception e, string thread)
    {
        lock (typeof(Program))
        {
            string package = File.Exists(PhoneState.ManifestPath) ? (string)XDocument.Load(PhoneState.ManifestPath).Root.Attribute("package") : "";
            screen.WriteLine($"FATAL EXCEPTION: {thread}\nProcess: {package}, PID: {Environment.ProcessId}\n{e}");
            screen.Flush();
            Environment.Exit(1);
        }
    }

    sealed class LogWriter : TextWriter
    {
        readonly System.Text.StringBuilder line = new System.Text.StringBuilder();
        public override System.Text.Encoding Encoding => screen.Encoding;

        public override void Write(char c)
        {
            if (c == '\n')
            {
                screen.WriteLine("[log] " + line);
                line.Clear();
            }
            else if (c != '\r') line.Append(c);
        }
    }

    /// <summary>True when the main loop was quiet for quietMs and the app has nothing under way off it.</summary>
    static bool Idle(long quietMs) =>
        MainLoop.IsIdle(quietMs) && inflight <= 0 && running <= 0 && ThreadPool.PendingWorkItemCount == 0;

    /// <summary>
    /// What the app has under way off the main loop, from the runtime's own events. An HTTP request
    /// counts from the app's call (HttpClient's RequestStart, on the app's thread) until HttpClient
    /// has read the body (RequestStop; the same thread then queues the app's continuation, so the
    /// end is counted on the main loop, which keeps it busy meanwhile). A task counts while it runs
    /// on the thread pool (the local database, the photo resize); queued ones wait in the pool.
    /// </summary>
    sealed class AppWork : EventListener
    {
        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
            // Keywords Tasks (TaskStarted) and TaskStops (TaskCompleted).
            else if (source.Name == "System.Threading.Tasks.TplEventSource") EnableEvents(source, EventLevel.Informational, (EventKeywords)0x42);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            switch (e.EventName)
            {
                case "RequestStart": Interlocked.Increment(ref inflight); break;
                case "RequestStop": MainLoop.Post(() => Interlocked.Decrement(ref inflight)); break;
                case "TaskStarted": Interlocked.Increment(ref running); break;
                case "TaskCompleted": Interlocked.Decrement(ref running); break;
            }
        }
    }
}

/// <summary>A command the screen cannot carry out (nothing matches, disabled, ...).</summary>
class PhoneError(string message) : Exception(message);
