// Stand-in for the device part of Xamarin.Essentials that the app calls (NuGet serves 1.8.1, but its
// netstandard build throws NotImplementedInReferenceAssemblyException for every one of these):
// screen, permissions, compass, location, share, connectivity and platform, answered by the phone.
using System;
using System.Threading;
using System.Threading.Tasks;
using StandIns;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException { }
    public class FeatureNotEnabledException : InvalidOperationException { }
    public class PermissionException : UnauthorizedAccessException { }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }
    public enum SensorSpeed { Default, UI, Game, Fastest }
    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn
        {
            get => Phone.KeepScreenOn;
            set { if (Phone.KeepScreenOn != value) Phone.Report("screen always on: " + value); Phone.KeepScreenOn = value; }
        }
    }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }
        public class Camera : BasePermission { }
        public class Photos : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission =>
            Task.FromResult(Phone.Permissions.TryGetValue(typeof(T).Name, out string answer) ? (PermissionStatus)Enum.Parse(typeof(PermissionStatus), answer) : PermissionStatus.Granted);

        /// <summary>
        /// Gives the stored status without asking the user, so a Denied answer stays Denied, unlike
        /// Essentials, which shows the system request.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission => CheckStatusAsync<T>();
    }

    public struct CompassData
    {
        public CompassData(double heading) { HeadingMagneticNorth = heading; }
        public double HeadingMagneticNorth { get; }
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading) { Reading = reading; }
        public CompassData Reading { get; }
    }

    public static class Compass
    {
        static bool monitoring;
        static Compass() => Phone.Turned += () => { if (monitoring) ReadingChanged?.Invoke(null, new CompassChangedEventArgs(new CompassData(Phone.Heading))); };
        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;
        /// <summary>
        /// sensorSpeed and applyLowPassFilter are ignored, and readings arrive only when Phone.Move
        /// runs, not as the sensor reports.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed, bool applyLowPassFilter = false) => monitoring = true;
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { }
    }

    public static class Geolocation
    {
        /// <summary>The phone's last position; null before the first fix.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (!Phone.GpsEnabled)
                throw new FeatureNotEnabledException();
            // request and cancelToken are ignored: the last position comes back at once, with no
            // fresh fix or timeout, and Altitude stays null.
            return Task.FromResult(Phone.Latitude.HasValue ? new Location { Latitude = Phone.Latitude.Value, Longitude = Phone.Longitude.Value } : null);
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Uri { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Phone.Report("share: " + request.Title + ": " + request.Text + " " + request.Uri);
            return Task.CompletedTask;
        }
    }

    public static class Connectivity
    {
        /// <summary>
        /// Fixed Internet, unlike Essentials, which reports the device's current network access.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed Android, unlike Essentials, which reports the running platform.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
