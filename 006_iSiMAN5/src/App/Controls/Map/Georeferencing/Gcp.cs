/*
 * Pairs a point on an image with a map location in WGS coordinates, for use in georeferencing.
 * Each side gets its own feature, created lazily when its location is first read and tagged with
 * GCP_KEY pointing back to this object, so a feature found on a layer leads back to its pair.
 * Changing a location moves the existing feature's geometry instead of creating a new one.
 */
using System.Runtime.CompilerServices;
using iSiMAN5.App.Model.Base;
using Mapsui.Geometries;
using Mapsui.Providers;

namespace iSiMAN5.App.Controls.Map.Georeferencing
{
    internal class Gcp : NotifyPropertyChangedBase
    {
        private int _id;

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged();
            }
        }

        private Point _imageLocation;
        private Point _mapLocation;

        public Point ImageLocation
        {
            get => _imageLocation;
            set
            {
                if (Equals(_imageLocation, value))
                {
                    return;
                }

                _imageLocation = value;
                OnPropertyChanged(nameof(ImageFeature)); OnPropertyChanged(nameof(IsComplete)); OnPropertyChanged();

                // An existing image feature is moved to the new point; when set to null, its
                // geometry becomes null while the getter returns null.
                if (_imageFeature != null)
                {
                    _imageFeature.Geometry = value;
                }
            }
        }

        public Point MapLocation
        {
            get => _mapLocation;
            set
            {
                if (Equals(_mapLocation, value))
                {
                    return;
                }

                _mapLocation = value;
                OnPropertyChanged(nameof(MapFeature)); OnPropertyChanged(nameof(IsComplete)); OnPropertyChanged();

                UpdateMapFeatureGeometry();
            }
        }

        internal const string GCP_KEY = "GCP";

        /// <summary>
        /// Kept after the location is cleared, so the same feature is reused once a location is set
        /// again.
        /// </summary>
        private IFeature _imageFeature;

        public IFeature ImageFeature
        {
            get
            {
                if (ImageLocation != null)
                {
                    if (_imageFeature == null)
                    {
                        _imageFeature = CreateFeature(ImageLocation);
                    }
                    return _imageFeature;
                }
                return null;
            }
        }

        private IFeature _mapFeature;

        public IFeature MapFeature
        {
            get
            {
                if (MapLocation != null)
                {
                    if (_mapFeature == null)
                    {
                        // The stored location is WGS, but the feature's geometry is the point
                        // converted by WgsToSm, which is the coordinate system the map layer draws
                        // in.
                        _mapFeature = CreateFeature(Program.Transformation.WgsToSm<Point>(MapLocation));
                    }
                    return _mapFeature;
                }
                return null;
            }
        }

        public bool IsComplete { get => MapLocation != null && ImageLocation != null; }

        private IFeature CreateFeature(Point point)
        {
            // The GCP_KEY entry points back to this object, letting a feature taken from a layer
            // lead back to its control point.
            return new Feature { Geometry = point, [GCP_KEY] = this };
        }

        /// <summary>
        /// Public so callers can reproject the map feature again; it does nothing until MapFeature
        /// has been read once.
        /// </summary>
        public void UpdateMapFeatureGeometry()
        {
            if (_mapFeature != null)
            {
                _mapFeature.Geometry = _mapLocation != null ? Program.Transformation.WgsToSm<Point>(_mapLocation) : null;
            }
        }
    }
}
