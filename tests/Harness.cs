using System.Net;
using System.Net.Sockets;
using StubDevice;
using StubServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WellaTor.Tests;

/// <summary>
/// Each test gets a fresh stub server (seed data, free ports) and a fresh device with its own
/// preferences file, and drives the app's screens with the device's text commands.
/// </summary>
public abstract class JobTest : IAsyncLifetime
{
    static readonly string Root = FindRoot();
    readonly string folder = Directory.CreateTempSubdirectory("wellator-test").FullName;
    protected StubServerApp Server;
    protected Phone Phone;
    int proxyPort;

    public async Task InitializeAsync()
    {
        proxyPort = FreePort();
        Server = await StubServerApp.StartAsync(new ServerSettings { HttpsPort = FreePort(), ProxyPort = proxyPort });
    }

    public async Task DisposeAsync()
    {
        Phone?.Dispose();
        await Server.DisposeAsync();
        Directory.Delete(folder, true);
    }

    /// <summary>Starts the app; a registered device already holds its "deviceID" preference.</summary>
    protected string Start(string deviceOf = null, string timeZone = null, string locale = "en-US")
    {
        if (deviceOf != null)
            File.WriteAllText(Path.Combine(folder, "preferences.json"), $"{{\"deviceID\":\"Stub-Phone-{deviceOf}\"}}");
        Phone = new Phone(new DeviceSettings
        {
            PreferencesPath = Path.Combine(folder, "preferences.json"),
            ProxyPort = proxyPort,
            CertificatePath = Path.Combine(Root, "stubs", "Server", "server.crt"),
            Manufacturer = "Stub",
            Model = "Phone",
            TimeZone = timeZone,
            Locale = locale,
        });
        return Phone.Start();
    }

    /// <summary>Starts a registered device and logs in: the screen of the Shell menu.</summary>
    protected string Login(string user = "1001", string password = "Secreto123", string timeZone = null, string locale = "en-US")
    {
        Start(user, timeZone, locale);
        Run($"type txtUsuario {user}");
        Run($"type txtPassword {password}");
        return Run("tap btnLogin");
    }

    protected string Run(string command) => Phone.Run(command);

    protected string LastAlert => Phone.Alerts.LastOrDefault() ?? "";

    /// <summary>A time zone in which the clock reads the given hour now.</summary>
    protected static string ZoneAtHour(int hour)
    {
        int offset = hour - DateTime.UtcNow.Hour;
        if (offset > 14) offset -= 24;
        if (offset < -12) offset += 24;
        // Etc/GMT zones carry the inverted sign.
        return offset == 0 ? "Etc/GMT" : $"Etc/GMT{(offset > 0 ? "-" : "+")}{Math.Abs(offset)}";
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "WellaTor.slnx")))
            dir = dir.Parent;
        return dir.FullName;
    }
}
