// Stand-in for package GeoJSON.Net (not served here): the RFC 7946 geometry types, serialised as GeoJSON
// through the served Newtonsoft.Json. Positions are written [longitude, latitude(, altitude)].
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJSON.Net.Converters;
using Newtonsoft.Json;

namespace GeoJSON.Net
{
    public enum GeoJSONObjectType
    {
        Point, MultiPoint, LineString, MultiLineString, Polygon, MultiPolygon, GeometryCollection, Feature, FeatureCollection
    }

    /// <summary>
    /// Exposes only Type, while the IGeoJSONObject of GeoJSON.Net also carries BoundingBoxes and
    /// CRS. No type here has those.
    /// </summary>
    public interface IGeoJSONObject
    {
        GeoJSONObjectType Type { get; }
    }
}

namespace GeoJSON.Net.Geometry
{
    public interface IPosition
    {
        double? Altitude { get; }
        double Latitude { get; }
        double Longitude { get; }
    }

    public class Position : IPosition, IEquatable<Position>
    {
        public Position(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double? Altitude { get; }
        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => other != null && other.Latitude == Latitude && other.Longitude == Longitude && other.Altitude == Altitude;
        public override bool Equals(object obj) => Equals(obj as Position);
        public override int GetHashCode() => Latitude.GetHashCode() ^ Longitude.GetHashCode();
    }

    [JsonConverter(typeof(GeometryConverter))]
    public interface IGeometryObject : IGeoJSONObject { }

    public abstract class GeometryBase : IGeometryObject
    {
        public abstract GeoJSONObjectType Type { get; }
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class Point : GeometryBase
    {
        public Point(IPosition coordinates) { Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates)); }
        public IPosition Coordinates { get; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.Point;
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class MultiPoint : GeometryBase
    {
        public MultiPoint(IEnumerable<Point> points) { Coordinates = new ReadOnlyCollection<Point>(points?.ToList() ?? new List<Point>()); }
        public ReadOnlyCollection<Point> Coordinates { get; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.MultiPoint;
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class LineString : GeometryBase
    {
        public LineString(IEnumerable<IPosition> coordinates)
        {
            var list = coordinates?.ToList() ?? throw new ArgumentNullException(nameof(coordinates));
            if (list.Count < 2) throw new ArgumentOutOfRangeException(nameof(coordinates), "A LineString needs two or more positions.");
            Coordinates = new ReadOnlyCollection<IPosition>(list);
        }

        public ReadOnlyCollection<IPosition> Coordinates { get; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.LineString;
        public bool IsClosed() => Coordinates[0].Latitude == Coordinates[Coordinates.Count - 1].Latitude &&
                                  Coordinates[0].Longitude == Coordinates[Coordinates.Count - 1].Longitude;
        public bool IsLinearRing() => Coordinates.Count >= 4 && IsClosed();
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class MultiLineString : GeometryBase
    {
        public MultiLineString(IEnumerable<LineString> coordinates) { Coordinates = new ReadOnlyCollection<LineString>(coordinates?.ToList() ?? new List<LineString>()); }
        public ReadOnlyCollection<LineString> Coordinates { get; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.MultiLineString;
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class Polygon : GeometryBase
    {
        /// <summary>The first ring is the shell, the others holes; every ring must be closed with four or more positions.</summary>
        public Polygon(IEnumerable<LineString> coordinates)
        {
            var rings = coordinates?.ToList() ?? throw new ArgumentNullException(nameof(coordinates));
            if (rings.Any(r => !r.IsLinearRing()))
                throw new ArgumentException("All elements must be closed LineStrings with 4 or more positions (see GeoJSON spec at 'https://tools.ietf.org/html/rfc7946#section-3.1.6').", nameof(coordinates));
            Coordinates = new ReadOnlyCollection<LineString>(rings);
        }

        public ReadOnlyCollection<LineString> Coordinates { get; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.Polygon;
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class MultiPolygon : GeometryBase
    {
        public MultiPolygon(IEnumerable<Polygon> polygons) { Coordinates = new ReadOnlyCollection<Polygon>(polygons?.ToList() ?? new List<Polygon>()); }
        public ReadOnlyCollection<Polygon> Coordinates { get; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.MultiPolygon;
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class GeometryCollection : GeometryBase
    {
        public GeometryCollection() : this(new List<IGeometryObject>()) { }
        public GeometryCollection(IEnumerable<IGeometryObject> geometries) { Geometries = new ReadOnlyCollection<IGeometryObject>(geometries.ToList()); }
        public ReadOnlyCollection<IGeometryObject> Geometries { get; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.GeometryCollection;
    }
}

namespace GeoJSON.Net.Feature
{
    using GeoJSON.Net.Geometry;

    [JsonConverter(typeof(FeatureConverter))]
    public class Feature : IGeoJSONObject
    {
        public Feature(IGeometryObject geometry, IDictionary<string, object> properties = null, string id = null)
        {
            Geometry = geometry;
            Properties = properties ?? new Dictionary<string, object>();
            Id = id;
        }

        /// <summary>The public readable properties of the object become the feature's properties.</summary>
        public Feature(IGeometryObject geometry, object properties, string id = null)
            : this(geometry, properties?.GetType().GetProperties().Where(p => p.CanRead).ToDictionary(p => p.Name, p => p.GetValue(properties)), id)
        {
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.Feature;
        public string Id { get; }
        public IGeometryObject Geometry { get; }
        public IDictionary<string, object> Properties { get; }
    }

    [JsonConverter(typeof(FeatureCollectionConverter))]
    public class FeatureCollection : IGeoJSONObject
    {
        public FeatureCollection() : this(new List<Feature>()) { }
        public FeatureCollection(List<Feature> features) { Features = features ?? throw new ArgumentNullException(nameof(features)); }

        public GeoJSONObjectType Type => GeoJSONObjectType.FeatureCollection;
        public List<Feature> Features { get; }
    }
}
