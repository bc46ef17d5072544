// Stand-in for the company's REST backend and the GPS provider's endpoint: one ASP.NET Core app
// serving every path the app's services call, whatever host the URL names. It listens on HTTPS
// with the self-signed test certificate beside this file, and on a proxy port that accepts
// CONNECT and relays the tunnel to its HTTPS port, so the device reaches it under the real names.
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace StubServer;

public sealed class ServerSettings
{
    public string Address { get; set; } = "127.0.0.1";
    public int HttpsPort { get; set; } = 8443;
    public int ProxyPort { get; set; } = 8888;
    public string SeedFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Seed");
    public string CertificatePath { get; set; } = Path.Combine(AppContext.BaseDirectory, "server.crt");
    public string KeyPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "server.key");
}

public sealed class StubServerApp : IAsyncDisposable
{
    readonly WebApplication app;
    readonly TcpListener proxy;
    readonly CancellationTokenSource stop = new();

    public Store Store { get; }

    StubServerApp(WebApplication app, TcpListener proxy, Store store)
    {
        this.app = app;
        this.proxy = proxy;
        Store = store;
    }

    public static async Task<StubServerApp> StartAsync(ServerSettings settings)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var certificate = X509Certificate2.CreateFromPemFile(settings.CertificatePath, settings.KeyPath);
        certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Parse(settings.Address), settings.HttpsPort,
            l => { l.Protocols = HttpProtocols.Http1AndHttp2; l.UseHttps(certificate); }));
        var store = Store.Load(settings.SeedFolder);
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        foreach (var map in typeof(StubServerApp).Assembly.GetTypes()
                     .Where(t => t.Name.EndsWith("Endpoints"))
                     .Select(t => t.GetMethod("Map", BindingFlags.Public | BindingFlags.Static))
                     .Where(m => m != null))
            map.Invoke(null, new object[] { app, store });
        app.MapFallback((HttpContext ctx) => Results.NotFound(new { result = "ERROR", data = "No existe " + ctx.Request.Path }));
        await app.StartAsync();

        var proxy = new TcpListener(IPAddress.Parse(settings.Address), settings.ProxyPort);
        proxy.Start();
        var server = new StubServerApp(app, proxy, store);
        _ = server.AcceptTunnels(settings.Address, settings.HttpsPort);
        return server;
    }

    /// <summary>The proxy port: answers CONNECT and relays the tunnel to the HTTPS port.</summary>
    async Task AcceptTunnels(string address, int httpsPort)
    {
        while (!stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await proxy.AcceptTcpClientAsync(stop.Token); }
            catch (Exception) { return; }
            _ = Task.Run(() => Tunnel(client, address, httpsPort));
        }
    }

    static async Task Tunnel(TcpClient client, string address, int httpsPort)
    {
        using (client)
        {
            var stream = client.GetStream();
            var head = new List<byte>();
            var one = new byte[1];
            while (head.Count < 8192 && !(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n'))
            {
                if (await stream.ReadAsync(one) == 0) return;
                head.Add(one[0]);
            }
            string requestLine = System.Text.Encoding.ASCII.GetString(head.ToArray()).Split("\r\n")[0];
            // Any request other than CONNECT gets 405 and the connection closes, whereas an HTTP
            // forward proxy would also relay plain requests sent with an absolute URL.
            if (!requestLine.StartsWith("CONNECT ", StringComparison.OrdinalIgnoreCase))
            {
                await stream.WriteAsync("HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\n\r\n"u8.ToArray());
                return;
            }
            using var upstream = new TcpClient();
            // The host and port in the CONNECT line are never read, so every tunnel ends at this
            // server's HTTPS port. A proxy following the CONNECT method would connect to the named
            // target instead.
            await upstream.ConnectAsync(IPAddress.Parse(address), httpsPort);
            await stream.WriteAsync("HTTP/1.1 200 Connection Established\r\n\r\n"u8.ToArray());
            var up = upstream.GetStream();
            await Task.WhenAny(stream.CopyToAsync(up), up.CopyToAsync(stream));
        }
    }

    /// <summary>Completes when the host is asked to stop (Ctrl+C, SIGTERM).</summary>
    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        stop.Cancel();
        proxy.Stop();
        await app.StopAsync();
        await app.DisposeAsync();
    }
}

public static class Program
{
    public static async Task Main(string[] args)
    {
        var config = new ConfigurationBuilder().AddEnvironmentVariables("STUBSERVER_").AddCommandLine(args).Build();
        var settings = new ServerSettings();
        config.Bind(settings);
        await using var server = await StubServerApp.StartAsync(settings);
        Console.WriteLine($"Stub server: https://{settings.Address}:{settings.HttpsPort}, proxy {settings.Address}:{settings.ProxyPort}");
        await server.WaitForShutdownAsync();
    }
}
