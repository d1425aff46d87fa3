// Stand-in for package GeoJSON.Net (not served here): the JSON converters that read and write GeoJSON text
// through the served Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net.Converters
{
    public class GeometryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IGeometryObject).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            return Read(JToken.ReadFrom(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => Write(writer, (IGeometryObject)value);

        internal static IGeometryObject Read(JToken token)
        {
            // Only type, coordinates and geometries are read here, so a bbox or crs member in the
            // JSON is dropped, and Write never emits them. GeoJSON.Net keeps these members on the
            // object (BoundingBoxes, CRS) and writes them back out.
            if (token == null || token.Type == JTokenType.Null) return null;
            var obj = (JObject)token;
            var type = (string)obj["type"];
            var c = obj["coordinates"];
            switch (type)
            {
                case "Point": return new Point(Position(c));
                case "MultiPoint": return new MultiPoint(c.Select(p => new Point(Position(p))));
                case "LineString": return Line(c);
                case "MultiLineString": return new MultiLineString(c.Select(Line));
                case "Polygon": return PolygonOf(c);
                case "MultiPolygon": return new MultiPolygon(c.Select(PolygonOf));
                case "GeometryCollection": return new GeometryCollection(obj["geometries"].Select(Read));
                default: throw new JsonSerializationException("Unknown GeoJSON geometry type '" + type + "'");
            }
        }

        private static Position Position(JToken t)
        {
            var values = t.Select(v => (double)v).ToList();
            if (values.Count < 2) throw new JsonSerializationException("A position needs two or more numbers.");
            return new Position(values[1], values[0], values.Count > 2 ? values[2] : (double?)null);
        }

        private static LineString Line(JToken t) => new LineString(t.Select(Position));
        private static Polygon PolygonOf(JToken t) => new Polygon(t.Select(Line));

        internal static void Write(JsonWriter w, IGeometryObject g)
        {
            if (g == null) { w.WriteNull(); return; }
            w.WriteStartObject();
            w.WritePropertyName("type");
            w.WriteValue(g.Type.ToString());
            if (g is GeometryCollection collection)
            {
                w.WritePropertyName("geometries");
                w.WriteStartArray();
                foreach (var part in collection.Geometries) Write(w, part);
                w.WriteEndArray();
            }
            else
            {
                w.WritePropertyName("coordinates");
                switch (g)
                {
                    case Point p: WritePosition(w, p.Coordinates); break;
                    case MultiPoint mp: WriteArray(w, mp.Coordinates, (x, p) => WritePosition(x, p.Coordinates)); break;
                    case LineString l: WriteLine(w, l); break;
                    case MultiLineString ml: WriteArray(w, ml.Coordinates, WriteLine); break;
                    case Polygon poly: WriteArray(w, poly.Coordinates, WriteLine); break;
                    case MultiPolygon mpoly: WriteArray(w, mpoly.Coordinates, (x, p) => WriteArray(x, p.Coordinates, WriteLine)); break;
                }
            }
            w.WriteEndObject();
        }

        private static void WriteLine(JsonWriter w, LineString l) => WriteArray(w, l.Coordinates, WritePosition);

        private static void WriteArray<T>(JsonWriter w, IEnumerable<T> items, Action<JsonWriter, T> write)
        {
            w.WriteStartArray();
            foreach (var item in items) write(w, item);
            w.WriteEndArray();
        }

        private static void WritePosition(JsonWriter w, IPosition p)
        {
            w.WriteStartArray();
            w.WriteValue(p.Longitude);
            w.WriteValue(p.Latitude);
            if (p.Altitude.HasValue) w.WriteValue(p.Altitude.Value);
            w.WriteEndArray();
        }
    }

    public class FeatureConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Feature.Feature);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            return Read((JObject)JToken.ReadFrom(reader));
        }

        internal static Feature.Feature Read(JObject obj)
        {
            var properties = new Dictionary<string, object>();
            if (obj["properties"] is JObject props)
                foreach (var p in props.Properties()) properties[p.Name] = Value(p.Value);
            var id = obj["id"];
            return new Feature.Feature(GeometryConverter.Read(obj["geometry"]), properties, id == null || id.Type == JTokenType.Null ? null : id.ToString());
        }

        /// <summary>Plain values become long/double/bool/string (as Json.NET reads them); nested objects stay JTokens.</summary>
        private static object Value(JToken t) => t is JValue v ? v.Value : t;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => Write(writer, (Feature.Feature)value, serializer);

        internal static void Write(JsonWriter w, Feature.Feature f, JsonSerializer serializer)
        {
            w.WriteStartObject();
            w.WritePropertyName("type");
            w.WriteValue("Feature");
            if (f.Id != null)
            {
                w.WritePropertyName("id");
                w.WriteValue(f.Id);
            }
            w.WritePropertyName("geometry");
            GeometryConverter.Write(w, f.Geometry);
            w.WritePropertyName("properties");
            serializer.Serialize(w, f.Properties);
            w.WriteEndObject();
        }
    }

    public class FeatureCollectionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(FeatureCollection);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var obj = (JObject)JToken.ReadFrom(reader);
            var features = (obj["features"] as JArray)?.Select(f => FeatureConverter.Read((JObject)f)).ToList() ?? new List<Feature.Feature>();
            return new FeatureCollection(features);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("type");
            writer.WriteValue("FeatureCollection");
            writer.WritePropertyName("features");
            writer.WriteStartArray();
            foreach (var f in ((FeatureCollection)value).Features) FeatureConverter.Write(writer, f, serializer);
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
    }
}
