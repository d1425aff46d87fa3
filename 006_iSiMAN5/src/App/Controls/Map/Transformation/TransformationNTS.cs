/*
 * Converts Mapsui points, geometries and bounding boxes between coordinate reference systems given
 * either as "EPSG:n" strings or as integer ids. String forms are reduced to ids, the ids are
 * checked against SRIDReader's bundled definitions, and a ProjNet transformation for the ordered
 * pair is built once and cached. Most overloads overwrite the coordinates of the object they
 * receive and return that same object; the generic ones copy first and change only the copy.
 * Transforming to or from id 314682 also loads the embedded BETA2007 grid file.
 */
using iSiMAN5.App.Controls.Map.Transformation.NTv2;
using Mapsui.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;

namespace iSiMAN5.App.Controls.Map.Transformation
{
    internal class TransformationNTS : Mapsui.Projection.ITransformation
    {
        private readonly SRIDReader _sRIDReader;

        private GridFile _bETA2007;

        private readonly Lazy<CoordinateTransformationFactory> _coordinateTransformationFactory = new Lazy<CoordinateTransformationFactory>(() => { return new CoordinateTransformationFactory(); });
        private readonly Dictionary<(int, int), ICoordinateTransformation> _coordinateTransformationCache = new Dictionary<(int, int), ICoordinateTransformation>();

        public TransformationNTS()
        {
            _sRIDReader = new SRIDReader();
        }

        private GridFile BETA2007
        {
            get
            {
                // Opened from the embedded resource on first access and kept afterwards, so the
                // grid file is only read once a 314682 transformation is built.
                if(_bETA2007 is null)
                {
                    _bETA2007 = GridFile.Open(Application.GetResourceStream(new Uri("pack://application:,,,/iSiMAN5;component/Resources/BETA2007.gsb")).Stream, true);
                }
                return _bETA2007;
            }
        }

        public bool? IsProjectionSupported(string fromCRS, string toCRS)
        {
            var fromEpsg = GetSRID(fromCRS);
            var toEpsg = GetSRID(toCRS);
            if (fromEpsg.HasValue && toEpsg.HasValue)
            {
                return IsProjectionSupported(fromEpsg.Value, toEpsg.Value);
            }
            // Returns false, never null, when either string yields no id.
            return false;
        }

        public Mapsui.Geometries.IGeometry Transform(string fromCRS, string toCRS, Mapsui.Geometries.IGeometry geometry)
        {
            if (fromCRS == toCRS)
            {
                return geometry;
            }
            // The vertices are changed in place, so the returned geometry is the same instance as
            // the argument.
            Transform(fromCRS, toCRS, Mapsui.Projection.GeometryIterator.AllVertices(geometry));
            return geometry;
        }

        public Mapsui.Geometries.BoundingBox Transform(string fromCRS, string toCRS, Mapsui.Geometries.BoundingBox boundingBox)
        {
            if (fromCRS == toCRS)
            {
                return boundingBox;
            }
            Transform(fromCRS, toCRS, Mapsui.Projection.BoundingBoxIterator.AllVertices(boundingBox));
            return boundingBox;
        }

        public Mapsui.Geometries.BoundingBox Transform(int fromCRS, int toCRS, Mapsui.Geometries.BoundingBox boundingBox)
        {
            if (fromCRS == toCRS)
            {
                return boundingBox;
            }
            Transform(fromCRS, toCRS, Mapsui.Projection.BoundingBoxIterator.AllVertices(boundingBox));
            return boundingBox;
        }

        public bool IsProjectionSupported(int fromCRS, int toCRS)
        {
            return _sRIDReader.HasCoordinateSystemWKT(fromCRS) && _sRIDReader.HasCoordinateSystemWKT(toCRS);
        }

        public void Transform(string fromCRS, string toCRS, IEnumerable<Mapsui.Geometries.Point> points)
        {
            if (fromCRS == toCRS)
            {
                return;
            }
            // A string without an id throws here; ids without a WKT entry throw from the integer
            // overload.
            var fromCRSEpsg = GetSRID(fromCRS);
            var toCRSEpsg = GetSRID(toCRS);
            if (fromCRSEpsg.HasValue && toCRSEpsg.HasValue)
            {
                Transform(fromCRSEpsg.Value, toCRSEpsg.Value, points);
            }
            else
            {
                throw new InvalidOperationException("CRS was not found.");
            }
        }

        public void Transform(int fromCRS, int toCRS, IEnumerable<Mapsui.Geometries.Point> points)
        {
            if (fromCRS == toCRS)
            {
                return;
            }
            // Each point's X and Y are overwritten with the first two values of its transformed
            // coordinate array, so the caller's points themselves change.
            if (IsProjectionSupported(fromCRS, toCRS))
            {
                var transformation = GetTransformation(fromCRS, toCRS);
                foreach (var point in points)
                {
                    var result = transformation.MathTransform.Transform(point.ToDoubleArray());
                    point.X = result[0];
                    point.Y = result[1];
                }
            }
            else
            {
                throw new InvalidOperationException("CRS was not found.");
            }
        }

        public T Transform<T>(int fromCRS, int toCRS, T geometry) where T : Mapsui.Geometries.IGeometry
        {
            // Works on geometry.Copy(), so the returned result carries the new coordinates. Equal
            // ids still produce a copy, because the early return sits inside the inner Transform.
            T result = (T)geometry.Copy();
            Transform(fromCRS, toCRS, Mapsui.Projection.GeometryIterator.AllVertices(result));
            return result;
        }

        public T SmToWgs<T>(T geometry) where T : Mapsui.Geometries.IGeometry
        {
            T result = (T)geometry.Copy();
            Transform(CoordinateSystem.SPHERICAL_MERCATOR, CoordinateSystem.WGS84, Mapsui.Projection.GeometryIterator.AllVertices(result));
            return result;
        }

        public T WgsToSm<T>(T geometry) where T : Mapsui.Geometries.IGeometry
        {
            T result = (T)geometry.Copy();
            Transform(CoordinateSystem.WGS84, CoordinateSystem.SPHERICAL_MERCATOR, Mapsui.Projection.GeometryIterator.AllVertices(result));
            return result;
        }

        /// <summary>
        /// Longitude goes to X and latitude to Y; for example, (7, 51) is converted from EPSG:4326
        /// to EPSG:3857.
        /// </summary>
        public Mapsui.Geometries.Point WgsToSm(double longitude, double latitude)
        {
            return WgsToSm(new Mapsui.Geometries.Point(longitude, latitude));
        }

        private int? GetSRID(string crs)
        {
            // Strips the "EPSG:" prefix and converts the rest, so "EPSG:25832" gives 25832;
            // callers treat a result without a value as an unknown CRS.
            return crs.Replace("EPSG:", "").Convert<int?>();
        }

        private ICoordinateTransformation GetTransformation(int fromCRS, int toCRS)
        {
            // Cached per ordered pair, so (a, b) and (b, a) are built and stored separately.
            if (!_coordinateTransformationCache.ContainsKey((fromCRS, toCRS)))
            {
                var fromCoordinateSystem = _sRIDReader.GetCoordinateSystem(fromCRS);
                var toCoordinateSystem = _sRIDReader.GetCoordinateSystem(toCRS);

                // When either side is 314682, the factory overload taking the BETA2007 grid is
                // used, and the last argument is true only when 314682 is the target.
                if(fromCRS == CoordinateSystem.GK4BAYERN || toCRS == CoordinateSystem.GK4BAYERN)
                {
                    _coordinateTransformationCache[(fromCRS, toCRS)] = _coordinateTransformationFactory.Value.CreateFromCoordinateSystems(fromCoordinateSystem, toCoordinateSystem, BETA2007, toCRS == CoordinateSystem.GK4BAYERN);
                }
                else
                {
                    _coordinateTransformationCache[(fromCRS, toCRS)] = _coordinateTransformationFactory.Value.CreateFromCoordinateSystems(fromCoordinateSystem, toCoordinateSystem);
                }
            }
            return _coordinateTransformationCache[(fromCRS, toCRS)];
        }
    }
}
