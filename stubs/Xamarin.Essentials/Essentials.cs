// Stand-in for the device side of Xamarin.Essentials 1.8.1: the members the app calls (Preferences,
// Permissions, DeviceInfo, Geolocation), with the package's signatures and enum values. Preferences
// persist in a JSON file; the device stand-in sets the file, the device's names and its location
// through StandIn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>What the device stand-in tells this stand-in (not part of the real package).</summary>
    public static class StandIn
    {
        /// <summary>The JSON file holding the preferences; null keeps them in memory only.</summary>
        public static string PreferencesPath;
        public static string Manufacturer = "Stub";
        public static string Model = "Phone";
        public static double Latitude, Longitude;

        /// <summary>Forgets the loaded preferences, so the next access reads PreferencesPath again.</summary>
        public static void Reset() => Preferences.Unload();
    }

    public static class Preferences
    {
        static readonly object Gate = new object();
        static Dictionary<string, string> values;

        public static bool ContainsKey(string key)
        {
            lock (Gate) return Load().ContainsKey(key);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (Gate) return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (Gate)
            {
                // As on the phone, setting null removes the key.
                if (value == null) Load().Remove(key); else Load()[key] = value;
                Save();
            }
        }

        public static void Remove(string key)
        {
            lock (Gate) { Load().Remove(key); Save(); }
        }

        public static void Clear()
        {
            lock (Gate) { Load().Clear(); Save(); }
        }

        internal static void Unload()
        {
            lock (Gate) values = null;
        }

        static Dictionary<string, string> Load()
        {
            if (values == null)
            {
                string path = StandIn.PreferencesPath;
                values = path != null && File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
            return values;
        }

        static void Save()
        {
            string path = StandIn.PreferencesPath;
            if (path == null) return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }

    public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

    public static class Permissions
    {
        // The stand-in phone has granted every permission.
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
            public abstract void EnsureDeclared();
            public abstract bool ShouldShowRationale();
        }

        public class BasePlatformPermission : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
            public override void EnsureDeclared() { }
            /// <summary>
            /// Always false here. On Android the package can return true after the user has denied
            /// the permission, so rationale branches never run.
            /// </summary>
            public override bool ShouldShowRationale() => false;
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
        public FeatureNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string devicePlatform;

        DevicePlatform(string devicePlatform) { this.devicePlatform = devicePlatform; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

        public bool Equals(DevicePlatform other) => string.Equals(devicePlatform, other.devicePlatform);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => devicePlatform?.GetHashCode() ?? 0;
        public override string ToString() => devicePlatform ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => StandIn.Manufacturer;
        public static string Model => StandIn.Model;
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest() { Timeout = TimeSpan.Zero; DesiredAccuracy = GeolocationAccuracy.Default; }
        public GeolocationRequest(GeolocationAccuracy accuracy) { Timeout = TimeSpan.Zero; DesiredAccuracy = accuracy; }
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { Timeout = timeout; DesiredAccuracy = accuracy; }

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Timestamp = DateTimeOffset.UtcNow; }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public override string ToString() => $"Latitude: {Latitude}, Longitude: {Longitude}";
    }

    public static class Geolocation
    {
        /// <summary>The phone is where StandIn says it is.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
            => Task.FromResult(new Location(StandIn.Latitude, StandIn.Longitude));
    }
}
