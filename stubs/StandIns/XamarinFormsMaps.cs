// Stand-in for Xamarin.Forms.Maps (not served by NuGet here): a map view that holds its pins, map
// elements and visible region and raises MapClicked when the phone's host clicks it. Drawing it is
// the renderer's part, which the host shows as text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public struct Position : IEquatable<Position>
    {
        /// <summary>
        /// Stores the values as given, unlike Xamarin.Forms.Maps, which clamps latitude to -90..90
        /// and wraps longitude into -180..180.
        /// </summary>
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => Latitude.GetHashCode() ^ Longitude.GetHashCode();
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
    }

    public struct Distance
    {
        Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius) { Center = center; Radius = radius; }
        public Position Center { get; }
        public Distance Radius { get; }
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public class Map : View
    {
        MapSpan visibleRegion;
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public event EventHandler<MapClickedEventArgs> MapClicked;

        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set { visibleRegion = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// VisibleRegion changes at once, unlike Xamarin.Forms.Maps, where it changes only after
        /// the renderer has moved the map.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;

        /// <summary>A click on the map at a position; the user has moved the map there too.</summary>
        public void SendMapClicked(Position position)
        {
            // Unlike Xamarin.Forms.Maps, whose SendMapClicked only raises MapClicked, this also
            // centres VisibleRegion on the click, keeping the current radius or 1 km when none is
            // set.
            VisibleRegion = MapSpan.FromCenterAndRadius(position, visibleRegion?.Radius ?? Distance.FromKilometers(1));
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }
    }

    public class Pin : Element
    {
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public PinType Type { get; set; }
        public event EventHandler Clicked;

        public void SendMarkerClick() => Clicked?.Invoke(this, EventArgs.Empty);

        public override bool Equals(object obj) =>
            obj is Pin p && Label == p.Label && Position == p.Position && Type == p.Type && Address == p.Address;

        public override int GetHashCode() => (Label?.GetHashCode() ?? 0) ^ Position.GetHashCode();
    }

    public class MapElement : Element
    {
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
    }

    public class Polygon : MapElement
    {
        public Color FillColor { get; set; }
        public IList<Position> Geopath { get; } = new List<Position>();
    }
}
