/*
 * Keeps one set of layer-wide marker settings and pushes each change to every marker in its
 * DotPinCollection by index. Each boolean and z-index setter stores the new value, then walks
 * indices 0 to Count-1 and calls the matching per-marker setter on the collection. Assigning a
 * value equal to the current one returns early, so nothing is sent. The two style properties copy
 * the incoming settings into instances the layer owns for its lifetime, then re-apply them to
 * every marker in normal or highlight mode. The constructor writes the defaults straight into the
 * fields and creates the collection with a back-reference to the layer.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy
{
    public sealed class DotPinLayer : IFeatureLayer
    {
        bool _showMarkerDescription;
        bool _markerInspectable;
        bool _markerClickable;
        bool _markerDoubleClickable;
        bool _markerDraggable;
        bool _visible;
        int _zIndex;
        /// <summary>
        /// Both style objects are created once in the constructor and never replaced. The setters
        /// copy into them, so a reference returned by a getter stays the same object.
        /// </summary>
        readonly DotPinDisplaySettings _markerDisplaySettings;
        readonly DotPinDisplaySettings _markerHighlightDisplaySettings;

        #region Properties

        internal BridgeBase Host { get; private set; }

        public EFeatureLayerType FeatureLayerType { get; private set; }

        public string Id { get; private set; }

        public string DisplayName { get; set; }

        public bool ShowMarkerDescription
        {
            get => _showMarkerDescription;
            set
            {
                // An equal value returns before the loop, so assigning the current value makes no
                // per-marker calls.
                if (_showMarkerDescription == value) return;

                _showMarkerDescription = value;
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetShowDescription(i, value);
            }
        }

        public bool MarkerInspectable
        {
            get => _markerInspectable;
            set
            {
                if (_markerInspectable == value) return;

                _markerInspectable = value;
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetInspectable(i, value);
            }
        }

        public bool MarkerClickable
        {
            get => _markerClickable;
            set
            {
                if (_markerClickable == value) return;

                _markerClickable = value;
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetClickable(i, value);

            }
        }

        public bool MarkerDoubleClickable
        {
            get => _markerDoubleClickable;
            set
            {
                if (_markerDoubleClickable == value) return;

                _markerDoubleClickable = value;
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetDoubleClickable(i, value);
            }
        }

        public bool MarkerDraggable
        {
            get => _markerDraggable;
            set
            {
                if (_markerDraggable == value) return;

                _markerDraggable = value;
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetDraggable(i, value);
            }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;

                _visible = value;
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetVisible(i, value);
            }
        }

        public int ZIndex
        {
            get => _zIndex;
            set
            {
                if (_zIndex == value) return;

                // Negative values are clamped before being pushed: with the layer at 3, setting -2
                // stores 0 and every marker gets 0. The equality check above runs on the raw
                // value, so setting -2 when the layer is already at 0 still runs the loop with 0.
                if (value < 0) _zIndex = 0;
                else _zIndex = value;
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetZIndex(i, _zIndex);
            }
        }

        public DotPinDisplaySettings MarkerDisplaySettings
        {
            get => _markerDisplaySettings;
            set
            {
                // A null assignment is ignored and leaves the current style in place. There is no
                // equality check, so any non-null assignment re-applies the style to every marker.
                if (value == null) return;
                _markerDisplaySettings.CopyFrom(value);
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _markerDisplaySettings);
            }
        }

        public DotPinDisplaySettings MarkerHighlightDisplaySettings
        {
            get => _markerHighlightDisplaySettings;
            set
            {
                if (value == null) return;
                _markerHighlightDisplaySettings.CopyFrom(value);
                for (int i = 0; i < MarkerCollection.Count; i++) MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, _markerHighlightDisplaySettings);
            }
        }

        public DotPinCollection MarkerCollection { get; private set; }

        public object Tag { get; set; }
        #endregion

        internal DotPinLayer(BridgeBase host, string id, object tag = null)
        {
            Host = host;
            {
                FeatureLayerType = EFeatureLayerType.DotPin;
                Id = id;
                // The display name starts out equal to the id and can be changed freely
                // afterwards.
                DisplayName = id;
                _showMarkerDescription = true;
                _markerInspectable = true;
                _markerClickable = true;
                _markerDoubleClickable = true;
                _markerDraggable = false;
                _visible = true;
                _zIndex = 0;

                MarkerCollection = new DotPinCollection(this);

                _markerHighlightDisplaySettings =
                    new DotPinDisplaySettings
                    {
                        FillColor = Color.LightBlue
                    };

                _markerDisplaySettings = new DotPinDisplaySettings();

                if (tag != null) Tag = tag;
            }
        }
    }
}
