/*
 * Windows Forms event data that only names the layer being clustered; the layer id is stored as
 * given and handlers can reassign it.
 */
using System;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms
{
    public class FeatureClusteringEventArgs : EventArgs
    {
        private string _LayerId;

        public string LayerId { get => _LayerId; set => _LayerId = value; }

        #region contructor

        public FeatureClusteringEventArgs(string layerId) : base()
        {
            LayerId = layerId;
        }
        #endregion
    }
}
