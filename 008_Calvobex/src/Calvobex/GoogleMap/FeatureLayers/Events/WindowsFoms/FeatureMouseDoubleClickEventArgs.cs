/*
 * Windows Forms event data for a double-click on a single feature: layer id, feature index,
 * integer screen point and map location, with no mouse button recorded.
 */
using System;
using System.Drawing;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms
{
    public class FeatureMouseDoubleClickEventArgs : EventArgs
    {
        private string _LayerId;
        private int _FeatureIndex;
        private Point _Position;
        private LatLng _Location;

        public string LayerId { get => _LayerId; set => _LayerId = value; }
        public int FeatureIndex { get => _FeatureIndex; set => _FeatureIndex = value; }
        public Point Position { get => _Position; set => _Position = value; }
        public LatLng Location { get => _Location; set => _Location = value; }

        #region constructors

        /// <summary>
        /// Arguments are stored as passed, so an out-of-range featureIndex or a null layerId goes
        /// through unchanged.
        /// </summary>
        public FeatureMouseDoubleClickEventArgs(
            string layerId,
            int featureIndex,
            Point position,
            LatLng location) : base()
        {
            this.LayerId = layerId;
            this.FeatureIndex = featureIndex;
            this.Position = position;
            this.Location = location;
        }

        #endregion
    }
}
