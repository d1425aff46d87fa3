/*
 * Windows Forms event data for a click on a feature cluster. It carries the layer id, the
 * cluster's index, the indexes of the features it holds, the screen point and the map location.
 * The constructor copies each argument into a settable property with no checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms
{
    public class FeatureClusterMouseClickEventArgs : EventArgs
    {
        private string _LayerId;
        private int _FeatureClusterIndex;
        /// <summary>
        /// Holds the caller's list reference, not a copy, so later edits on either side are seen by
        /// both.
        /// </summary>
        private List<int> _FeatureIndexList;
        private Point _Position;
        private LatLng _Location;

        public string LayerId { get => _LayerId; set => _LayerId = value; }
        public int FeatureClusterIndex { get => _FeatureClusterIndex; set => _FeatureClusterIndex = value; }
        public List<int> FeatureIndexList { get => _FeatureIndexList; set => _FeatureIndexList = value; }
        public Point Position { get => _Position; set => _Position = value; }
        public LatLng Location { get => _Location; set => _Location = value; }

        #region contructor

        public FeatureClusterMouseClickEventArgs(
            string layerId,
            int featureClusterIndex,
            List<int> featureIndexList,
            Point position,
            LatLng location) : base()
        {
            this.LayerId = layerId;
            this.FeatureClusterIndex = featureClusterIndex;
            this.FeatureIndexList = featureIndexList;
            this.Position = position;
            this.Location = location;
        }
        #endregion
    }
}
