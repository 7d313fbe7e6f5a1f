// Stand-in for Xam.Plugin.Geolocator (not served by NuGet here): while it listens, every move of
// the phone (Phone.Move) is reported as a position; "enabled" is the phone's GPS switch.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using StandIns;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        /// <summary>Metres per second.</summary>
        public double Speed { get; set; }
        public double Heading { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs { }
    public class ListenerSettings { }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        bool IsGeolocationAvailable { get; }
        double DesiredAccuracy { get; set; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Geolocator();

        class Geolocator : IGeolocator
        {
            bool listening;

            public Geolocator()
            {
                Phone.Moved += () =>
                {
                    if (listening && Phone.GpsEnabled)
                        PositionChanged?.Invoke(this, new PositionEventArgs(new Position
                        {
                            Latitude = Phone.Latitude.Value, Longitude = Phone.Longitude.Value, Speed = Phone.SpeedKmh / 3.6, Heading = Phone.Heading
                        }));
                };
            }

            public bool IsGeolocationEnabled => Phone.GpsEnabled;
            /// <summary>
            /// Fixed true, whereas the real plugin reports whether the device has a location
            /// provider.
            /// </summary>
            public bool IsGeolocationAvailable => true;
            public double DesiredAccuracy { get; set; }
            public event EventHandler<PositionEventArgs> PositionChanged;

            /// <summary>
            /// minimumTime, minimumDistance, includeHeading and listenerSettings are ignored, so
            /// every Phone.Move raises PositionChanged, unlike the real plugin, which thins updates
            /// by time and distance.
            /// </summary>
            public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
            {
                listening = true;
                return Task.FromResult(true);
            }

            public Task<bool> StopListeningAsync()
            {
                listening = false;
                return Task.FromResult(true);
            }
        }
    }
}
