/*
 * Packs a dragged feature's layer id, feature index, screen point and map location into WPF routed
 * event data. The constructor hands the routed event to the base class and then fills the four
 * settable properties, so every handler along the route reads one shared instance and can change
 * it.
 */
using System.Windows;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.Wpf
{
    public class FeatureDragRoutedEventArgs : RoutedEventArgs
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
            get => this._Location;
            set => this._Location = value;
        }

        #region constructor
        /// <summary>
        /// Values are stored as given, so a null layerId or a negative featureIndex is not
        /// rejected.
        /// </summary>
        public FeatureDragRoutedEventArgs(
            string layerId,
            int featureIndex,
            Point position,
            LatLng location,
            RoutedEvent rEvt)
            : base(rEvt)
        {
            this.LayerId = layerId;
            this.FeatureIndex = featureIndex;
            this.Position = position;
            this.Location = location;
        }
        #endregion
    }
}
