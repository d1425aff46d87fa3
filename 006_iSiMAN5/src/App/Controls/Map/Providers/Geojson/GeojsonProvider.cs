/*
 * Serves a GeoJSON feature collection as map features indexed in an HPRtree. The constructor reads
 * only the first feature to set the attribute columns; the first extent, view or value request
 * then streams every feature, keeps those with non-empty geometry, copies only the known columns
 * and joins their bounds into the layer extent. Coordinates are served as stored, in the CRS
 * set on the provider; the map layer projects them into the map's system.
 */
using iSiMAN5.App.Extensions;
using Mapsui.Geometries;
using Mapsui.Providers;
using NetTopologySuite.Index.HPRtree;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iSiMAN5.App.Controls.Map.Providers.Geojson
{
    internal class GeojsonProvider : IProvider
    {
        private readonly string _path;
        private bool _loaded;
        private HPRtree<IFeature> _features;
        private BoundingBox _extent;

        public GeojsonProvider(string path)
        {
            _path = path;
            // DataColumns must be set before LoadFeatures, which filters properties by it.
            InitDataColumns();
        }

        public string CRS { get; set; }
        public BoundingBox GetExtents()
        {
            if (!_loaded)
            {
                LoadFeatures();
            }

            return _extent;
        }

        public IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution)
        {
            if (!_loaded)
            {
                LoadFeatures();
            }

            return _features.Query(box.ToEnvelope());
        }

        /// <summary>
        /// Lists each distinct value of the field once, in the order the tree returns features, by
        /// querying the whole extent; null values become an empty entry, so A, null, A, B gives A,
        /// empty, B.
        /// </summary>
        public List<string> GetUniqueFieldValues(string field)
        {
            if (!_loaded)
            {
                LoadFeatures();
            }

            var result = new List<string>();
            if (_extent == null)
                return result;
            var features = _features.Query(_extent.ToEnvelope());
            foreach (var feature in features)
            {
                var value = feature[field]?.ToString() ?? "";
                if (!result.Contains(value))
                {
                    result.Add(value);
                }
            }

            return result;
        }

        /// <summary>
        /// Stays null when the file is missing or has no first feature.
        /// </summary>
        public List<string> DataColumns { get; private set; }

        private void InitDataColumns()
        {
            if(File.Exists(_path))
            {
                using (JsonTextReader reader = new JsonTextReader(File.OpenText(_path)))
                {
                    var serializer = new JsonSerializer();
                    while (reader.Read())
                    {
                        // Only the first element of the top-level features array has this path;
                        // after deserializing it the scan stops.
                        if (reader.TokenType == JsonToken.StartObject && reader.Path == "features[0]")
                        {
                            var feature = serializer.Deserialize<GeoJSON.Net.Feature.Feature>(reader);
                            DataColumns = feature.Properties.Keys.ToList();
                            return;
                        }
                    }
                }
            }
        }

        private void LoadFeatures()
        {
            _features = new HPRtree<IFeature>();
            _extent = null;
            if (File.Exists(_path))
            {
                using (JsonTextReader reader = new JsonTextReader(File.OpenText(_path)))
                {
                    var serializer = new JsonSerializer();
                    while (reader.Read())
                    {
                        // Nested objects such as features[0].geometry also start with this prefix,
                        // but deserializing the feature consumes them, so each feature is read
                        // once.
                        if (reader.TokenType == JsonToken.StartObject && reader.Path.StartsWith("features["))
                        {
                            var feature = serializer.Deserialize<GeoJSON.Net.Feature.Feature>(reader);
                            // Source and target are both 3857, so no reprojection is asked for.
                            var geometry = feature.Geometry.ToMapsui(CoordinateSystem.SPHERICAL_MERCATOR, CoordinateSystem.SPHERICAL_MERCATOR);
                            if (geometry != null && !geometry.IsEmpty())
                            {
                                var mapsuiFeature = new Feature { Geometry = geometry };
                                // Keys that the first feature lacked are dropped from later
                                // features.
                                foreach (var item in feature.Properties.Where(x => DataColumns.Contains(x.Key)))
                                {
                                    mapsuiFeature[item.Key] = item.Value;
                                }

                                if (_extent == null)
                                {
                                    _extent = mapsuiFeature.Geometry.BoundingBox;
                                }
                                else
                                {
                                    _extent = _extent.Join(mapsuiFeature.Geometry.BoundingBox);
                                }

                                _features.Insert(mapsuiFeature.Geometry.BoundingBox.ToEnvelope(), mapsuiFeature);
                            }
                        }
                    }
                }
            }


            // Build must run before Query, even if no feature was inserted.
            _features.Build();
            _loaded = true;
        }

    }
}
