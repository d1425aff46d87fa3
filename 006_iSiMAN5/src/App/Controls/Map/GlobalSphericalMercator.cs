/*
 * Extends BruTile's spherical Mercator tile schema so that tile sizes other than 256 pixels keep
 * the same ground coverage per level, and adds conversions between scale numbers and resolution.
 * When tileSize is not 256, each level's units per pixel is scaled by 256 / tileSize, and the
 * origin and extent are recomputed. The static helpers correct resolution by the cosine of the
 * latitude, read in EPSG:4326 after transforming the given point or the viewport centre.
 */
using System;
using System.Linq;
using BruTile;
using BruTile.Predefined;
using Mapsui;
using Mapsui.Geometries;

namespace iSiMAN5.App.Controls.Map
{
    internal class GlobalSphericalMercator : BruTile.Predefined.GlobalSphericalMercator
    {
        private const int DefaultMinZoomLevel = 0;
        private const int DefaultMaxZoomLevel = 19;
        private const int DefaultTileSize = 256;

        // Using fixed DPI (default) for standard calculation of the tile levels
        private const int DPI = 96;

        private const double ScaleFactor256 = 78271.51696401954;

        public GlobalSphericalMercator(int minZoomLevel = DefaultMinZoomLevel,
            int maxZoomLevel = DefaultMaxZoomLevel, int tileSize = DefaultTileSize) : base(minZoomLevel: minZoomLevel,
            maxZoomLevel: maxZoomLevel)
        {
            // For example, tileSize 512 gives scale 0.5, halving each level's units per pixel so
            // that one 512 tile covers what one 256 tile covered.
            double scale = DefaultTileSize / (double)tileSize;
            if (scale != 1)
            {
                // The values are copied with ToList because entries are replaced while looping.
                foreach (Resolution r in Resolutions.Values.ToList())
                {
                    Resolutions[r.Level] = new Resolution(level: r.Level, unitsPerPixel: r.UnitsPerPixel * scale,
                        tileWidth: tileSize, tileHeight: tileSize);
                }

                double scaleFactor = ScaleFactor256 * scale;
                // scaleFactor * tileSize equals ScaleFactor256 * 256 for any tile size, so the
                // origin stays the same.
                OriginX = -scaleFactor * tileSize;
                OriginY = -scaleFactor * tileSize;
                // An extent already set by the base is kept; only a default one is rebuilt around
                // the origin.
                Extent = Extent == default
                    ? new Extent(minX: OriginX, minY: OriginY, maxX: -OriginX, maxY: -OriginY)
                    : Extent;
                // For the OSM y-axis the origin moves to the positive Y edge.
                if (YAxis == YAxis.OSM)
                {
                    OriginY = -OriginY;
                }
            }
        }

        public static double ScaleToResolution(int scale, Point point = null, string epsg = null, int dpi = DPI)
        {
            // Unless both point and epsg are given, latitude 0 is used, so the cosine is 1.
            var latLong = new Point(x: 0, y: 0);
            if (point != null && epsg != null)
            {
                latLong = (Point)Program.Transformation.Transform(fromCRS: epsg, toCRS: "EPSG:4326",
                    geometry: point);
            }

            // For example, scale 1000 at dpi 96 gives about 0.265; at latitude 60 the cosine of
            // 0.5 doubles that to about 0.529.
            return scale * (0.0254 / dpi) / Math.Cos(d: latLong.Y / 180 * Math.PI);
        }

        public static int ResolutionToScale(Mapsui.Map map, IReadOnlyViewport viewport, int dpi = DPI)
        {
            // Inverse of ScaleToResolution at the viewport centre, rounded to the nearest integer.
            return (int)Math.Round((GetGroundResolution(map: map, viewport: viewport) / (0.0254 / dpi)));
        }

        public static double GetGroundResolution(Mapsui.Map map, IReadOnlyViewport viewport)
        {
            var latLong = (Point)map.Transformation.Transform(fromCRS: map.CRS, toCRS: "EPSG:4326",
                ogcGeometry: ((Point)viewport.Center).Clone());
            return viewport.Resolution * Math.Cos(d: latLong.Y / 180 * Math.PI);
        }
    }
}
