/*
 * Windows Forms event data for a mouse event on a feature cluster, shaped like the cluster click
 * args but with no button. It holds the layer id, cluster index, member feature indexes, screen
 * point and map location, each stored as the constructor received it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms
{
    public class FeatureClusterMouseEventArgs : EventArgs
    {
        private string _LayerId;
        private int _FeatureClusterIndex;
        /// <summary>
        /// Shares the list passed to the constructor rather than copying it.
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

        /// <summary>
        /// A null featureIndexList is accepted and stored, and FeatureIndexList then returns null.
        /// </summary>
        public FeatureClusterMouseEventArgs(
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
