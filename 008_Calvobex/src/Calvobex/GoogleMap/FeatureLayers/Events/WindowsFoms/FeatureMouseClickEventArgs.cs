/*
 * Windows Forms event data for a click on a single feature, carrying the layer id, feature index,
 * integer screen point, map location and mouse button. The constructor copies every argument into
 * its property. As with the other args, nothing is validated and handlers may reassign any value.
 */
using System;
using System.Drawing;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Events;

namespace Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms
{
    public class FeatureMouseClickEventArgs : EventArgs
    {
        #region private fields
        private string _LayerId;
        private int _FeatureIndex;
        private Point _Position;
        private LatLng _Location;
        /// <summary>
        /// This is the only field that separates these args from the double-click ones, so handlers
        /// can tell which button was used.
        /// </summary>
        private MouseButtonOption _Button;


        #endregion

        #region Accessors

        public string LayerId { get => _LayerId; set => _LayerId = value; }
        public int FeatureIndex { get => _FeatureIndex; set => _FeatureIndex = value; }
        public Point Position { get => _Position; set => _Position = value; }
        public LatLng Location { get => _Location; set => _Location = value; }
        public MouseButtonOption Button { get => _Button; set => _Button = value; }

        #endregion
        #region constructors
        public FeatureMouseClickEventArgs(
            string layerId,
            int featureIndex,
            Point position,
            LatLng location,
            MouseButtonOption button): base()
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
