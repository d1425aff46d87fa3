/*
 * Serves georeferenced raster images as map features, loading them lazily on the first extent or
 * view request. For each existing image path it takes the given world file or looks for one beside
 * the image, reads the image size, builds its footprint and reprojects it from the layer's CRS to
 * web mercator. Each footprint becomes a feature in an HPRtree, with a raster style that reopens
 * the image whenever it is drawn, and the layer extent is the union of all footprints. Images that
 * fail to load are logged and skipped.
 */
using iSiMAN5.App.Controls.Map.Styles;
using iSiMAN5.App.Extensions;
using log4net;
using Mapsui.Geometries;
using Mapsui.Providers;
using Mapsui.Styles;
using NetTopologySuite.Index.HPRtree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace iSiMAN5.App.Controls.Map.Providers.Raster
{
    /// <summary>
    /// Subclasses choose which world file extensions are tried and may change how image bytes are
    /// opened for drawing.
    /// </summary>
    internal abstract class WorldFileRasterProvider : IProvider
    {
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly List<string> _paths;
        private readonly int _crs;
        private bool _loaded;
        private bool _loading;
        private HPRtree<IFeature> _features;
        private BoundingBox _extent;
        /// <summary>
        /// When set, this world file is used for every path and no search on disk happens.
        /// </summary>
        private readonly WorldFile _worldFile;

        protected WorldFileRasterProvider(List<string> paths, int crs)
        {
            _paths = paths;
            _crs = crs;
        }

        protected WorldFileRasterProvider(string imagePath, WorldFile worldFile, int crs)
        {
            _paths = new List<string> { imagePath };
            _worldFile = worldFile;
            _crs = crs;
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
            // A call arriving while LoadFeatures runs gets nothing instead of querying a tree that
            // is still being filled.
            if (_loading)
            {
                return new IFeature[0];
            }

            if (!_loaded)
            {
                LoadFeatures();
            }

            // Only footprints whose bounding box meets the view are returned; resolution is not
            // used.
            return _features.Query(box.ToEnvelope());
        }

        protected virtual Stream GetRasterStream(string path)
        {
            return GetFileStream(path);
        }

        private Stream GetFileStream(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        private void LoadFeatures()
        {
            if (_loading)
            {
                return;
            }

            _loading = true;

            _features = new HPRtree<IFeature>();
            // The first image that loads sets the extent; if none loads, the extent stays null.
            _extent = null;
            foreach (var path in _paths)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        WorldFile worldFile = null;
                        if (_worldFile != null)
                        {
                            worldFile = _worldFile;
                        }
                        else
                        {
                            string wfPath = GetWorldFilePath(path);
                            if (wfPath != null)
                            {
                                worldFile = WorldFile.Read(wfPath);
                            }
                        }

                        if (worldFile != null)
                        {
                            using (var fileStream = GetFileStream(path))
                            {
                                // Image data validation is off, so reading the header is enough to
                                // learn width and height.
                                int width, height;
                                using (var image = Image.FromStream(fileStream,false,false))
                                {
                                    width = image.Width;
                                    height = image.Height;
                                }
                                var polygon = worldFile.GetExtent(width, height);
                                var transformed = Program.Transformation.Transform<Polygon>(_crs, CoordinateSystem.SPHERICAL_MERCATOR, polygon);
                                var bbox = transformed.BoundingBox;
                                if (_extent == null)
                                {
                                    _extent = bbox;
                                }
                                else
                                {
                                    _extent = _extent.Join(bbox);
                                }

                                var feature = new Feature { Geometry = transformed };
                                // The factory defers reading: the raster is opened each time the
                                // style asks for it, not during loading.
                                var style = new RasterStyle(() => GetRasterStream(path));
                                feature.Styles.Add(style);
                                _features.Insert(bbox.ToEnvelope(), feature);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Warn(e);
                }
            }

            // The tree must be built before Query, even when no image loaded.
            _features.Build();
            _loaded = true;
            _loading = false;
        }

        protected abstract List<string> WorldFileExtensions { get; }

        /// <summary>
        /// Returns the first existing world file next to the image, in list order: map.png tries
        /// map.pgw, map.wld, then map.pngw; null if none exists.
        /// </summary>
        public string GetWorldFilePath(string imagePath)
        {
            foreach(var worldFileExtension in WorldFileExtensions)
            {
                var wfPath = Path.ChangeExtension(imagePath, worldFileExtension);
                if(System.IO.File.Exists(wfPath))
                {
                    return wfPath;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the path with only the first extension, whether or not it exists; null for an
        /// empty list.
        /// </summary>
        public string GuessWorldFilePath(string imagePath)
        {
            foreach(var worldFileExtension in WorldFileExtensions)
            {
                return Path.ChangeExtension(imagePath, worldFileExtension);
            }

            return null;
        }
    }
}
