/*
 * Packs a double-clicked feature's layer id, feature index, screen point and map location into WPF
 * routed event data. It has the same shape as the drag args but no mouse button. The constructor
 * gives the routed event to the base class, then fills the settable properties.
 */
using System.Windows;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.Wpf
{
    public class FeatureMouseDoubleClickRoutedEventArgs : RoutedEventArgs
    {

        private string _LayerId;
        private int _FeatureIndex;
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

        #region constructor
        /// <summary>
        /// No argument is checked, so a null layerId is stored as null.
        /// </summary>
        public FeatureMouseDoubleClickRoutedEventArgs(
            string layerId,
            int featureIndex,
            Point position,
            LatLng location,
            RoutedEvent rEvt) : base(rEvt) 
        {
            this.LayerId = layerId;
            this.FeatureIndex = featureIndex;
            this.Position = position;
            this.Location = location;
        }
        #endregion
    }
}
