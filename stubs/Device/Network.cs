// Stand-in for the phone's network: every HttpClient of the process goes through the stub server's
// proxy, the stub server's self-signed certificate is trusted, and requests in flight are counted
// (so the device knows when the app is idle).
using System.Diagnostics.Tracing;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace StubDevice
{
    static class Network
    {
        static int inFlight;
        static HttpEvents subscription;

        /// <summary>HTTP requests sent by any HttpClient and not answered yet.</summary>
        public static int InFlight => Volatile.Read(ref inFlight);

        public static event Action Activity;

        public static void Setup(DeviceSettings settings, string certificatePath, Action<string> log)
        {
            HttpClient.DefaultProxy = new WebProxy($"http://{settings.ProxyHost}:{settings.ProxyPort}");
            if (certificatePath == null) log("WARNING no server certificate found to trust (set CertificatePath)");
            else
                try { Trust(certificatePath); }
                catch (Exception e) { log($"WARNING could not trust {certificatePath}: {e.Message}"); }
            subscription ??= new HttpEvents();
        }

        /// <summary>
        /// Adds the certificate to the user's Root store (on Linux, ~/.dotnet/corefx/cryptography/x509stores/root),
        /// which .NET's chain building trusts in process, for this and later runs.
        /// </summary>
        public static void Trust(string path)
        {
            using var certificate = X509CertificateLoader.LoadCertificateFromFile(path);
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                store.Add(certificate);
        }

        /// <summary>
        /// HttpClient's own telemetry: RequestStop comes once the reply body has been read (or the
        /// request failed), so a request counts until the app's await can go on.
        /// </summary>
        sealed class HttpEvents : EventListener
        {
            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart") Interlocked.Increment(ref inFlight);
                else if (e.EventName == "RequestStop") Interlocked.Decrement(ref inFlight);
                else return;
                Activity?.Invoke();
            }
        }
    }
}
