// Stand-in for the phone itself: sets up the Xamarin.Forms platform on one UI thread, starts the
// app, shows its pages (appearing/disappearing as a renderer would), answers its alerts, and runs
// the text commands a user would perform on the screen.
using System.Globalization;
using System.Reflection;
using System.Text;
using WellaTor;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StubDevice
{
    public sealed class DeviceSettings
    {
        /// <summary>JSON file of the Essentials preferences (and the push token); null keeps them in memory.</summary>
        public string PreferencesPath;
        public string ProxyHost = "127.0.0.1";
        public int ProxyPort = 8888;
        /// <summary>The stub server's certificate to trust; null looks for stubs/Server/server.crt above the current and the program's folder.</summary>
        public string CertificatePath;
        public string Locale = "en-US";
        /// <summary>IANA id such as "Etc/GMT-3" or "America/Tijuana"; null = the machine's.</summary>
        public string TimeZone;
        public double Latitude = 32.5149, Longitude = -117.0382;
        /// <summary>null = "Stub" / "Phone", the names the seeded device ids carry.</summary>
        public string Manufacturer, Model;
        /// <summary>How long a command may keep the app busy before the screen is printed anyway.</summary>
        public double IdleTimeoutSeconds = 30;
    }

    public sealed class Phone : IDisposable
    {
        static Phone active;
        static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(100);

        readonly DeviceSettings settings;
        readonly List<string> alerts = new List<string>();
        readonly List<AlertArguments> waiting = new List<AlertArguments>();
        readonly StringBuilder log = new StringBuilder();
        UiThread ui;
        App app;
        Page shown;
        Task command;
        int waitingCount;
        string oldTimeZone;
        CultureInfo oldCulture, oldUiCulture;

        public Phone(DeviceSettings settings) { this.settings = settings ?? new DeviceSettings(); }

        public IReadOnlyList<string> Alerts { get { lock (log) return alerts.ToList(); } }

        public Page CurrentPage => OnUi(() => shown);

        public T OnUi<T>(Func<T> f) => ui.Invoke(f);

        public string Start()
        {
            if (active != null) throw new InvalidOperationException("Another Phone is running; dispose it first.");
            active = this;
            Environment(settings);
            Xamarin.Essentials.StandIn.PreferencesPath = settings.PreferencesPath;
            Xamarin.Essentials.StandIn.Manufacturer = settings.Manufacturer ?? "Stub";
            Xamarin.Essentials.StandIn.Model = settings.Model ?? "Phone";
            Xamarin.Essentials.StandIn.Latitude = settings.Latitude;
            Xamarin.Essentials.StandIn.Longitude = settings.Longitude;
            Xamarin.Essentials.StandIn.Reset();
            Network.Setup(settings, FindCertificate(), Log);
            Network.Activity += Touch;
            ui = new UiThread(e => Log("ERROR " + Describe(e)), Update);
            ui.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(ui, Log);
                Device.Info = new PhoneInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IFire, FireStandIn>();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
                app = new App();
                Application.Current = app;
                app.SendStart();
                return 0;
            });
            return Finish();
        }

        /// <summary>Runs one text command (see Program) and returns what happened and the screen.</summary>
        public string Run(string line)
        {
            line = line?.Trim() ?? "";
            if (line.Length == 0) return Finish();
            try
            {
                string error = ui.Invoke(() => Commands.Execute(this, line));
                if (error != null) Log("ERROR " + error);
            }
            catch (Exception e)
            {
                Log("ERROR " + Describe(e));
            }
            return Finish();
        }

        internal App App => app;
        internal AlertArguments WaitingAlert => waiting.LastOrDefault();

        internal void Track(Task task) => command = task;

        internal void Answer(AlertArguments alert, bool result)
        {
            waiting.Remove(alert);
            waitingCount = waiting.Count;
            alert.SetResult(result);
        }

        internal void Log(string line)
        {
            lock (log) log.Append(line).Append('\n');
        }

        void Touch() => ui?.Touch();

        static string Describe(Exception e)
        {
            while (e is AggregateException || e is TargetInvocationException) e = e.InnerException ?? e;
            return $"{e.GetType().Name}: {e.Message}";
        }

        /// <summary>
        /// On a device every alert stays open until a button is tapped, so even a one-button
        /// DisplayAlert completes only then. Here such an alert completes at once with false, and
        /// only the log and Alerts keep its text.
        /// </summary>
        void OnAlert(Page sender, AlertArguments args)
        {
            var buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null);
            string line = "ALERT " + (string.IsNullOrEmpty(args.Title) ? "" : args.Title + ": ") + args.Message + " [" + string.Join("|", buttons) + "]";
            line = line.Replace("\r\n", " ").Replace('\n', ' ');
            lock (log) alerts.Add(line);
            Log(line);
            if (args.Accept == null) args.SetResult(false); // one button: closes at once
            else { waiting.Add(args); waitingCount = waiting.Count; } // two buttons: waits for "answer"
        }

        /// <summary>The page on the screen: the top modal page, else the Shell's or NavigationPage's current page.</summary>
        internal Page Current()
        {
            var main = app?.MainPage;
            if (main == null) return null;
            var modal = app.NavigationProxy.ModalStack;
            if (modal.Count == 0 && main is Shell s) modal = s.Navigation.ModalStack;
            return Leaf(modal.Count > 0 ? modal[modal.Count - 1] : main);
        }

        static Page Leaf(Page page)
        {
            switch (page)
            {
                case NavigationPage nav: return nav.CurrentPage == null ? nav : Leaf(nav.CurrentPage);
                case Shell shell:
                    var section = shell.CurrentItem?.CurrentItem;
                    if (section == null) return shell;
                    if (section.Stack.Count > 1) return Leaf(section.Stack[section.Stack.Count - 1]);
                    var content = section.CurrentItem;
                    return content == null ? shell : Leaf(((IShellContentController)content).GetOrCreateContent());
                case FlyoutPage flyout: return Leaf(flyout.Detail);
                case TabbedPage tabs: return tabs.CurrentPage == null ? tabs : Leaf(tabs.CurrentPage);
                default: return page;
            }
        }

        /// <summary>After each piece of UI work: the page that came up appears, the one it covers disappears.</summary>
        void Update()
        {
            for (int i = 0; i < 10; i++)
            {
                var page = Current();
                if (page == shown) return;
                var old = shown;
                shown = page;
                old?.SendDisappearing();
                if (page == null) continue;
                // Only the page and its parents are marked platform-enabled. On a device each view
                // is marked when its renderer is created, so the views inside the page stay
                // unmarked here.
                for (Element e = page; e != null; e = e.Parent)
                    if (e is VisualElement v) v.IsPlatformEnabled = true;
                page.SendAppearing();
            }
        }

        /// <summary>Waits until the app is idle, then returns the log since the last command and the screen.</summary>
        string Finish()
        {
            var deadline = DateTime.UtcNow.AddSeconds(settings.IdleTimeoutSeconds);
            while (!Idle())
            {
                if (DateTime.UtcNow > deadline) { Log($"TIMEOUT the app was still busy after {settings.IdleTimeoutSeconds} s"); break; }
                Thread.Sleep(10);
            }
            if (command != null && command.IsCompleted)
            {
                if (command.IsFaulted) Log("ERROR " + Describe(command.Exception));
                command = null;
            }
            string screen;
            try
            {
                screen = ui.Invoke(() =>
                {
                    Update();
                    string s = Screen.Of(shown, app).ToString();
                    var alert = WaitingAlert;
                    if (alert != null) s += $"WAITING ALERT {alert.Title}: {alert.Message} [{alert.Accept}|{alert.Cancel}] (answer BUTTON)\n".Replace("\r\n", " ");
                    return s;
                });
            }
            catch (Exception e)
            {
                screen = "ERROR drawing the screen: " + Describe(e) + "\n";
            }
            lock (log)
            {
                string result = log + screen;
                log.Clear();
                return result;
            }
        }

        bool Idle()
        {
            bool alert = Volatile.Read(ref waitingCount) > 0;
            return ui.IsQuiet(Settle) && Network.InFlight == 0
                && (alert || (ui.Operations == 0 && (command == null || command.IsCompleted)));
        }

        string FindCertificate()
        {
            if (settings.CertificatePath != null) return settings.CertificatePath;
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, "stubs", "Server", "server.crt");
                    if (File.Exists(path)) return path;
                }
            return null;
        }

        void Environment(DeviceSettings s)
        {
            oldCulture = CultureInfo.DefaultThreadCurrentCulture;
            oldUiCulture = CultureInfo.DefaultThreadCurrentUICulture;
            var culture = CultureInfo.GetCultureInfo(s.Locale ?? "en-US");
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            oldTimeZone = System.Environment.GetEnvironmentVariable("TZ");
            if (s.TimeZone != null) SetTimeZone(s.TimeZone);
        }

        static void SetTimeZone(string id)
        {
            System.Environment.SetEnvironmentVariable("TZ", id);
            // Native code (OpenSSL's certificate time check) reads the C library's environment, not .NET's copy.
            if (id == null) unsetenv("TZ"); else setenv("TZ", id, 1);
            tzset();
            TimeZoneInfo.ClearCachedData();
        }

        [System.Runtime.InteropServices.DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
        [System.Runtime.InteropServices.DllImport("libc")] static extern int unsetenv(string name);
        [System.Runtime.InteropServices.DllImport("libc")] static extern void tzset();

        public void Dispose()
        {
            if (ui == null) return;
            try
            {
                ui.Invoke(() =>
                {
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                    shown?.SendDisappearing();
                    return 0;
                });
            }
            catch (Exception) { }
            Network.Activity -= Touch;
            ui.Dispose();
            ui = null;
            Application.Current = null;
            typeof(Routing).GetMethod("Clear", BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null);
            Xamarin.Essentials.StandIn.PreferencesPath = null;
            Xamarin.Essentials.StandIn.Reset();
            // The app's static state: the signed-in user and the map's refresh flag.
            foreach (var field in typeof(WellaTor.Models.User).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, null);
            App.getVehiclePosition = false;
            CultureInfo.DefaultThreadCurrentCulture = oldCulture;
            CultureInfo.DefaultThreadCurrentUICulture = oldUiCulture;
            if (settings.TimeZone != null) SetTimeZone(oldTimeZone);
            if (active == this) active = null;
        }
    }
}
