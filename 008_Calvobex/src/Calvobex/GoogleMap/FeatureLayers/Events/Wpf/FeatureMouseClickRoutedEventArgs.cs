/*
 * Packs a clicked feature's layer id, feature index, screen point, map location and mouse button
 * into WPF routed event data. The constructor passes the routed event to the base class, which
 * routing needs, then copies each argument into a settable property. Nothing is validated, so
 * handlers get exactly what the raiser supplied.
 */
using System.Windows;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Events;

namespace Calvobex.GoogleMap.FeatureLayers.Events.Wpf
{
    public class FeatureMouseClickRoutedEventArgs : RoutedEventArgs
    {

        private string _LayerId;
        private int _FeatureIndex;
        private Point _Position;
        private LatLng _Location;
        private MouseButtonOption _Button;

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
        /// <summary>
        /// Unlike the WPF drag and double-click args, this class also records which button was
        /// pressed.
        /// </summary>
        public MouseButtonOption Button
        {
            get => _Button;
            set => _Button = value;
        }

        #region constructor
        public FeatureMouseClickRoutedEventArgs(
            string layerId,
            int featureIndex,
            Point position,
            LatLng location,
            MouseButtonOption button,
            RoutedEvent rEvt)
            : base(rEvt) 
        {
            this.LayerId = layerId;
            this.FeatureIndex = featureIndex;
            this.Position = position;
            this.Location = location;
            this.Button = button;
        }
        #endregion
    }
}
