/*
 * Keeps one CharPinCollection and the layer-wide marker switches, and pushes each change to the
 * markers. A Boolean or ZIndex setter returns early when the value is unchanged. Otherwise it
 * stores the value and walks the collection from index 0 to Count - 1, setting it on each marker.
 * The two style objects are fixed instances that are overwritten in place and then applied to
 * every marker. The constructor does not go through these setters, so nothing is pushed to markers
 * when a layer is built.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy
{
    /// <summary>
    /// Geo-positioned character marker feature layer.
    /// </summary>
    public sealed class CharPinLayer : IFeatureLayer
    {
        private bool _showMarkerDescription = true;
        private bool _markerInspectable = true;
        private bool _markerClickable = true;
        private bool _markerDoubleClickable = true;
        /// <summary>
        /// Left at false, so the layer starts with markers not draggable, while the other marker
        /// switches start true.
        /// </summary>
        private bool _markerDraggable;
        private bool _visible = true;
        private int _zIndex;
        private readonly CharPinDisplaySettings _markerDisplaySettings = new CharPinDisplaySettings();
        /// <summary>
        /// Only the highlight style gets an explicit fill of LightBlue; the normal style keeps
        /// CharPinDisplaySettings' own defaults.
        /// </summary>
        private readonly CharPinDisplaySettings _markerHighlightDisplaySettings = new CharPinDisplaySettings { FillColor = Color.LightBlue };

        internal CharPinLayer(BridgeBase googleMapContainer, string id, object tag = null)
        {
            Owner = googleMapContainer;
            MarkerCollection = new CharPinCollection(this);
            Id = id;
            // DisplayName starts equal to the id but has a public setter, while Id can only be set
            // here.
            DisplayName = id;
            Tag = tag;
        }

        /// <summary>
        /// The map on which the layer belongs.
        /// </summary>
        internal BridgeBase Owner { get; private set; }

        /// <summary>
        /// Its private setter is never called, so the type stays CharPin for the layer's lifetime.
        /// </summary>
        public EFeatureLayerType FeatureLayerType { get; private set; } = EFeatureLayerType.CharPin;

        public string Id { get; private set; }

        public string DisplayName { get; set; }

        public object Tag { get; set; }

        public CharPinCollection MarkerCollection { get; }

        public CharPinDisplaySettings MarkerDisplaySettings
        {
            get => _markerDisplaySettings;
            set
            {
                // A null value is ignored, so the current style and the markers stay as they were.
                if (value == null)
                    return;
                // Values are copied into the readonly instance rather than replacing it, so the
                // getter keeps returning the same object. The loop then hands that same object to
                // every marker as its normal-mode style.
                _markerDisplaySettings.CopyFrom(value);
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _markerDisplaySettings);
            }
        }

        public CharPinDisplaySettings MarkerHighlightDisplaySettings
        {
            get => _markerHighlightDisplaySettings;
            set
            {
                if (value == null)
                    return;
                // Same steps as MarkerDisplaySettings, but the shared highlight instance is
                // applied in highlight mode.
                _markerHighlightDisplaySettings.CopyFrom(value);
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, _markerHighlightDisplaySettings);
            }
        }

        public bool ShowMarkerDescription
        {
            get => _showMarkerDescription;
            set
            {
                if (_showMarkerDescription == value)
                    return;
                _showMarkerDescription = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetShowDescription(i, value);
            }
        }

        public bool MarkerInspectable
        {
            get => _markerInspectable;
            set
            {
                if (_markerInspectable == value)
                    return;
                _markerInspectable = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetInspectable(i, value);
            }
        }

        public bool MarkerClickable
        {
            get => _markerClickable;
            set
            {
                if (_markerClickable == value)
                    return;
                _markerClickable = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetClickable(i, value);
            }
        }

        public bool MarkerDoubleClickable
        {
            get => _markerDoubleClickable;
            set
            {
                if (_markerDoubleClickable == value)
                    return;
                _markerDoubleClickable = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDoubleClickable(i, value);
            }
        }

        public bool MarkerDraggable
        {
            get => _markerDraggable;
            set
            {
                if (_markerDraggable == value)
                    return;
                _markerDraggable = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDraggable(i, value);
            }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value)
                    return;
                // With zero markers the loop does not run, but the stored flag still changes and
                // later reads see it.
                _visible = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetVisible(i, value);
            }
        }

        public int ZIndex
        {
            get => _zIndex;
            set
            {
                if (_zIndex == value)
                    return;
                // The equality check compares the raw value with the stored, clamped one. With 0
                // stored, setting -3 passes the check, stores 0 again and still loops over every
                // marker, while setting 7 stores 7.
                _zIndex = value < 0 ? 0 : value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetZIndex(i, _zIndex);
            }
        }
    }
}
