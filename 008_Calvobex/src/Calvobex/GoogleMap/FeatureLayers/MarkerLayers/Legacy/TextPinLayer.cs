/*
 * Keeps one layer's text-pin markers in step with a single set of layer-wide values. The layer
 * owns a TextPinCollection built with a reference back to itself, plus two settings objects: one
 * for the normal (Default) look and one for the highlighted (Selected) look. Each setter first
 * stores the new value in a field, then walks every marker index from 0 to Count-1 and pushes that
 * value through the matching per-marker setter on the collection. The fields are the layer's
 * record of what it last sent to all markers.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy
{
    /// <summary>
    /// Text pin marker feature layer.
    /// </summary>
    public sealed class TextPinLayer : IFeatureLayer
    {
        // ----------------------------------------------------------------------------------------------------------

        #region Private Members

        private bool _showMarkerDescription;
        /// <summary>
        /// Each setter compares against these flags and returns early when the value matches, so
        /// they also decide whether a change reaches the markers at all.
        /// </summary>
        private bool _markerInspectable;
        private bool _markerClickable;
        private bool _markerDoubleClickable;
        private bool _markerDraggable;
        private bool _visible;
        private int _zIndex;

        /// <summary>
        /// These are readonly, so the two objects are never replaced; setters pass new settings to
        /// CopyFrom on them, and the getters return the same two instances for the layer's whole
        /// life.
        /// </summary>
        private readonly TextPinDisplaySettings _markerDisplaySettings;
        private readonly TextPinDisplaySettings _markerHighlightDisplaySettings;

        #endregion Private Members

        // ----------------------------------------------------------------------------------------------------------

        #region Public Members

        /// <summary>
        /// The map on which the layer belongs.
        /// </summary>
        internal BridgeBase Owner { get; private set; }

        /// <summary>
        /// The feature layer type.
        /// </summary>
        public EFeatureLayerType FeatureLayerType { get; private set; } = EFeatureLayerType.TextPin;

        /// <summary>
        /// The id, as supplied by the client application, uniquely identifying the layer.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The common display settings assigned to all markers in the collection for the layer.
        /// </summary>
        public TextPinDisplaySettings MarkerDisplaySettings
        {
            get => _markerDisplaySettings;
            set
            {
                // A null assignment is ignored: the stored settings stay as they are and no marker
                // is touched.
                if (value == null)
                    return;

                _markerDisplaySettings.CopyFrom(value);

                // There is no equality check here, unlike the flag setters, so assigning settings
                // reruns this loop every time; each marker is handed the layer's own instance, not
                // the object the caller passed in.
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _markerDisplaySettings);
            }
        }

        /// <summary>
        /// The common highlight display settings assigned to all markers in the collection for the layer.
        /// </summary>
        public TextPinDisplaySettings MarkerHighlightDisplaySettings
        {
            get => _markerHighlightDisplaySettings;
            set
            {
                if (value == null)
                    return;

                _markerHighlightDisplaySettings.CopyFrom(value);

                // This is the same pass as above, but the highlight instance is applied under the
                // Selected mode instead of Default.
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, _markerHighlightDisplaySettings);
            }
        }

        /// <summary>
        /// A collection of geo-positioned markers in the layer.
        /// </summary>
        public TextPinCollection MarkerCollection { get; }

        #region Common to All Features

        /// <summary>
        /// The tag object which can hold user-defined application data of any type and is ignored by the engine.
        /// </summary>
        public object Tag { get; set; }

        #endregion Common to All Features

        // ----------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="googleMapContainer">A reference to the map web object.</param>
        /// <param name="id">The layer id.</param>
        internal TextPinLayer(BridgeBase googleMapContainer, string id, object tag = null)
        {
            // Owner is set before the collection is built, so the layer already carries its map
            // when it is handed to the collection.
            Owner = googleMapContainer;

            // The collection is given this layer before Id, Tag and both settings objects are
            // assigned.
            MarkerCollection = new TextPinCollection(this);

            Id = id;
            DisplayName = id;
            Tag = tag;
            _markerDisplaySettings = new TextPinDisplaySettings();
            // The normal settings use the type's defaults; the highlight settings also start from
            // them but with FillColor set to LightBlue.
            _markerHighlightDisplaySettings = new TextPinDisplaySettings { FillColor = Color.LightBlue };

            // These start values live only in the fields; no per-marker setter is called here, so
            // they reach the markers only through the setters below.
            _showMarkerDescription = true;
            _markerInspectable = true;
            _markerClickable = true;
            _markerDoubleClickable = true;
            _markerDraggable = false;
            _visible = true;
            _zIndex = 0;
        }

        #endregion Public Members

        // ----------------------------------------------------------------------------------------------------------

        #region Common Marker Layer API

        /// <summary>
        /// The show-description flag common to all markers in the collection for the layer.
        /// </summary>
        public bool ShowMarkerDescription
        {
            get => _showMarkerDescription;
            set
            {
                // Assigning the value already held does nothing, so a marker whose own flag was
                // changed through the collection keeps it until the layer value actually flips.
                if (_showMarkerDescription == value)
                    return;

                _showMarkerDescription = value;

                // The field is updated before the loop, so it already holds the new value while
                // each marker is set.
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetShowDescription(i, value);
            }
        }

        /// <summary>
        /// The inspectable flag common to all markers in the collection for the layer.
        /// </summary>
        public bool MarkerInspectable
        {
            get => _markerInspectable;
            set
            {
                // Like the other flags, a repeated value returns before any marker is touched.
                if (_markerInspectable == value)
                    return;

                _markerInspectable = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetInspectable(i, value);
            }
        }

        /// <summary>
        /// The clickable flag common to all markers in the collection for the layer.
        /// </summary>
        public bool MarkerClickable
        {
            get => _markerClickable;
            set
            {
                // The layer has no clickable state of its own beyond this field; turning it off
                // sets every current marker through SetClickable.
                if (_markerClickable == value)
                    return;

                _markerClickable = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetClickable(i, value);
            }
        }

        /// <summary>
        /// The double-clickable flag common to all markers in the collection for the layer.
        /// </summary>
        public bool MarkerDoubleClickable
        {
            get => _markerDoubleClickable;
            set
            {
                // Double-click is kept as its own flag, separate from single click, and is pushed
                // to the markers separately.
                if (_markerDoubleClickable == value)
                    return;

                _markerDoubleClickable = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDoubleClickable(i, value);
            }
        }

        /// <summary>
        /// The draggable flag common to all markers in the collection for the layer.
        /// </summary>
        public bool MarkerDraggable
        {
            get => _markerDraggable;
            set
            {
                // Dragging is the only flag that starts false, so the first assignment of true is
                // the first one that reaches the markers.
                if (_markerDraggable == value)
                    return;

                _markerDraggable = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDraggable(i, value);
            }
        }

        /// <summary>
        /// The visible flag common to all markers in the collection for the layer.
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                // Hiding the layer works by setting every marker's visibility in turn; no other
                // call is made to hide the layer as a whole.
                if (_visible == value)
                    return;

                _visible = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetVisible(i, value);
            }
        }

        /// <summary>
        /// The ZIndex common to all markers in the collection for the layer.
        /// </summary>
        public int ZIndex
        {
            get => _zIndex;
            set
            {
                // Equality is checked against the stored value before the branch below adjusts
                // anything.
                if (_zIndex == value)
                    return;

                if (value >= 0)
                    _zIndex = value;
                else
                    _zIndex = 0;

                // Markers get _zIndex as it stands after the branch above, not the raw assigned
                // value, so what is stored and what the markers receive always match.
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetZIndex(i, _zIndex);
            }
        }

        #endregion
    }
}
