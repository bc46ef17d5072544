// Stand-in for the phone's launcher: starts the app on the stand-in device and reads the user's
// commands from standard input, one a line, printing the screen after each.
//
//   dotnet run --project stubs/Device -- [--Key value ...]
//
// Settings (also as environment variables DEVICE_<KEY>, e.g. DEVICE_PROXYPORT=8888; arguments win):
//   --PreferencesPath FILE   preferences JSON (default ~/.wellator-device/preferences.json)
//   --ProxyHost HOST --ProxyPort PORT   the stub server's proxy (default 127.0.0.1 8888)
//   --CertificatePath FILE   the stub server's certificate (default: stubs/Server/server.crt found upwards)
//   --Locale NAME            culture (default en-US)
//   --TimeZone ID            IANA time zone, e.g. Etc/GMT-3 (default: the machine's)
//   --Latitude X --Longitude Y   where the phone is
//   --Manufacturer NAME --Model NAME   the phone's names (default Stub / Phone)
//   --IdleTimeoutSeconds N   how long to wait for the app to become idle after a command (default 30)
//
// Commands: show | type NAME TEXT | tap NAME|TEXT (NAME#ROW inside list row ROW) | select NAME INDEX|TEXT
//   | date NAME yyyy-MM-dd | check NAME on|off | swipe NAME INDEX | refresh NAME | back | go ROUTE
//   | flyout TITLE | answer BUTTON | quit
using System.Globalization;
using System.Reflection;

namespace StubDevice
{
    static class Program
    {
        static int Main(string[] args)
        {
            var settings = new DeviceSettings
            {
                PreferencesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".wellator-device", "preferences.json"),
            };
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var field in typeof(DeviceSettings).GetFields())
            {
                string env = Environment.GetEnvironmentVariable("DEVICE_" + field.Name.ToUpperInvariant());
                if (env != null) values[field.Name] = env;
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--") || i + 1 >= args.Length) { Console.Error.WriteLine($"bad argument {args[i]}: use --Key value"); return 2; }
                values[args[i].Substring(2)] = args[++i];
            }
            foreach (var (key, value) in values)
            {
                var field = typeof(DeviceSettings).GetField(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null) { Console.Error.WriteLine($"unknown setting {key}"); return 2; }
                field.SetValue(settings, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            }

            using var phone = new Phone(settings);
            Console.Write(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                Console.WriteLine("> " + line);
                Console.Write(phone.Run(line));
            }
            return 0;
        }
    }
}
