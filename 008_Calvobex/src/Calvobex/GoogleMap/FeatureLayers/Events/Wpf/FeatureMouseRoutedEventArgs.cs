/*
 * WPF routed event data for a mouse event on a feature, carrying the layer id, feature index,
 * screen point and map location. The constructor passes the routed event to the base class before
 * filling the settable properties, which later handlers may overwrite.
 */
using System.Windows;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.Wpf
{
    public class FeatureMouseRoutedEventArgs : RoutedEventArgs
    {
        private string _LayerId;
        private int _FeatureIndex;
        /// <summary>
        /// This is a System.Windows.Point, so its coordinates are doubles, unlike the integer
        /// System.Drawing.Point used by the Windows Forms args.
        /// </summary>
        private Point _Position;
        private LatLng _Location;

        public string LayerId 
        {
            get => _LayerId;
            set => _LayerId = value;
        }
        public int FeatureIndex 
        {
            get => _FeatureIndex;
            set => _FeatureIndex = value;
        }
        public Point Position 
        {
            get => _Position;
            set => _Position = value;
        }
        public LatLng Location 
        {
            get => _Location;
            set => _Location = value;
        }

        #region constructors
        public FeatureMouseRoutedEventArgs(
            string layerId,
            int featureIndex,
            Point position,
            LatLng location,
            RoutedEvent rEvt) : base(rEvt) {
            LayerId = layerId;
            FeatureIndex = featureIndex;
            Position = position;
            Location = location;
        }
        #endregion
    }
}
