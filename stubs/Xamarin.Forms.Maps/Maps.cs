// Stand-in for the Xamarin.Forms.Maps package (not served by the registry): the members the app
// calls. A map holds its pins, map elements, type and the region it was moved to; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => $"{Latitude:0.######},{Longitude:0.######}";
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters) { Meters = meters; }

        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public sealed class MapSpan
    {
        const double MetersPerDegree = 111320.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
        public Distance Radius => Distance.FromMeters(LatitudeDegrees / 2 * MetersPerDegree);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2 * radius.Meters / MetersPerDegree;
            double lngDegrees = latDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, latDegrees, lngDegrees);
        }
    }

    public class Pin : Element
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public abstract class MapElement : Element
    {
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
    }

    public class Polyline : MapElement
    {
        public IList<Position> Geopath { get; } = new List<Position>();
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public MapType MapType
        {
            get { return (MapType)GetValue(MapTypeProperty); }
            set { SetValue(MapTypeProperty, value); }
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            // VisibleRegion takes the span at once here. In Xamarin.Forms.Maps the move goes to
            // the platform renderer, which sets VisibleRegion only after the map has moved.
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }
}
