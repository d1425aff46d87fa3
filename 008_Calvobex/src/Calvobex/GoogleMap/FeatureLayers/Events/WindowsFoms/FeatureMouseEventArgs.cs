/*
 * Carries the details of a mouse event on a map feature: the ID of the layer that holds the
 * feature, the feature's index within that layer, the mouse point on screen and the geographic
 * position under it. The constructor fills all four values, and every property stays writable
 * afterwards.
 */
using Calvobex.GoogleMap.GeoData;
using System;
using System.Drawing;

namespace Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms
{
    /// <summary>
    /// Arguments for feature mouse event.
    /// </summary>
    public class FeatureMouseEventArgs : EventArgs
    {
        //===============================================================================================
        // フィールド
        //===============================================================================================
        private string _LayerId;
        /// <summary>
        /// Index of the feature inside the layer named by _LayerId. No range check is made, so any
        /// int, negative values included, is stored as given.
        /// </summary>
        private int _FeatureIndex;
        /// <summary>
        /// Screen position as a System.Drawing.Point, so X and Y are whole pixels. Point is a
        /// struct, so later changes to the caller's Point value do not reach this field.
        /// </summary>
        private Point _Position;
        private LatLng _Location;

        //===============================================================================================
        // プロパティ
        //===============================================================================================
        /// <summary>
        /// Layer id.
        /// </summary>
        public string LayerId
        {
            get { return _LayerId; }
            set { _LayerId = value; }
        }

        /// <summary>
        /// Index of feature.
        /// </summary>
        public int FeatureIndex
        {
            get { return _FeatureIndex; }
            set { _FeatureIndex = value; }
        }

        /// <summary>
        /// The position of mouse on screen.
        /// </summary>
        public Point Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        /// <summary>
        /// The geographic position of mouse.
        /// </summary>
        public LatLng Location
        {
            get { return _Location; }
            set { _Location = value; }
        }

        //===============================================================================================
        // コンストラクタ
        //===============================================================================================
        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureMouseEventArgs"/> class.
        /// </summary>
        /// <param name="layerId">Layer id.</param>
        /// <param name="featureIndex">Index of feature.</param>
        /// <param name="position">The position of mouse on screen.</param>
        /// <param name="location">The geographic position of mouse.</param>
        public FeatureMouseEventArgs(string layerId, int featureIndex, Point position, LatLng location)
        {
            // Values go through the property setters rather than straight to the fields, so they
            // are stored exactly as the setters store them. No argument is validated, so a null
            // layerId is accepted.
            this.LayerId = layerId;
            this.FeatureIndex = featureIndex;
            this.Position = position;
            this.Location = location;
        }
    }
}
