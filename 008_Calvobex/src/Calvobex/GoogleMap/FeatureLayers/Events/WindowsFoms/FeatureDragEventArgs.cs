/*
 * Windows Forms event data for dragging a feature: layer id, feature index, screen point and map
 * location. All are settable and stored by the constructor without checks.
 */
using System;
using System.Drawing;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms
{
    public class FeatureDragEventArgs : EventArgs
    {
        private string _LayerId;
        private int _FeatureIndex;
        /// <summary>
        /// This is a System.Drawing.Point, so the screen position has integer coordinates, unlike
        /// the double-based point in the WPF drag args.
        /// </summary>
        private Point _Position;
        private LatLng _Location;

        public string LayerId { get => _LayerId; set => _LayerId = value; }
        public int FeatureIndex { get => _FeatureIndex; set => _FeatureIndex = value; }
        public Point Position { get => _Position; set => _Position = value; }
        public LatLng Location { get => _Location; set => _Location = value; }

        #region contructor

        public FeatureDragEventArgs(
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
