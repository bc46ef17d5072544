// Stand-in for the Xamarin.Forms Android platform services (Forms.Init): Device.PlatformServices,
// Device.Info, the system resources, the animation ticker, and the platform's push-token service (IFire).
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using WellaTor;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StubDevice
{
    sealed class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        readonly Action<string> log;

        public PlatformServices(UiThread ui, Action<string> log) { this.ui = ui; this.log = log; }

        public bool IsInvokeRequired => !ui.IsCurrent;
        /// <summary>
        /// The theme is always Light here, whereas on Android the requested theme follows the
        /// system's dark-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Enqueue(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => ui.StartTimer(interval, callback);
        public Ticker CreateTicker() => new UiTicker(ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Hex(SHA1.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        // Android's named font sizes (sp).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 14, NamedSize.Title => 24,
            NamedSize.Subtitle => 16, _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => await new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
        /// <summary>
        /// The URI is only logged; on Android the app would hand it to the system to open in
        /// another app such as the browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => log($"OPEN {uri}");
        public void QuitApplication() => log("QUIT requested by the app");

        // Nothing is drawn: every native view measures the same.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Min(100, widthConstraint), Math.Min(20, heightConstraint)));
    }

    /// <summary>The app's private storage (Xamarin.Forms keeps its image cache there): a folder under the temp folder.</summary>
    sealed class AppStorage : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "wellator-device-storage");

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>Animation frames on the UI thread, about 60 a second.</summary>
    sealed class UiTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public UiTicker(UiThread ui) { this.ui = ui; }

        protected override void EnableTimer() => timer = new Timer(_ => ui.Enqueue(() => SendSignals(-1)), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    /// <summary>A phone screen: 1080x1920 pixels at density 3.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed and never swap on rotation, while Android's device info reports
        /// the current display and changes with orientation.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The platform's system resources: the Device.Styles styles.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            // Each style is an empty Label style with no setters, whereas on Android these styles
            // carry font sizes and colours taken from the theme's text appearances.
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                dictionary[key] = new Style(typeof(Label));
            return dictionary;
        }
    }

    /// <summary>The push-token service: one token per device, kept with the device's preferences.</summary>
    sealed class FireStandIn : IFire
    {
        internal const string TokenKey = "device.pushToken";

        public string GetTokenFromProperties() => Token();
        public Task<string> GetTokenFireBaseToken() => Task.FromResult(Token());

        static string Token()
        {
            string token = Xamarin.Essentials.Preferences.Get(TokenKey, null);
            if (string.IsNullOrEmpty(token))
            {
                token = "push-" + Guid.NewGuid().ToString("N");
                Xamarin.Essentials.Preferences.Set(TokenKey, token);
            }
            return token;
        }
    }
}
