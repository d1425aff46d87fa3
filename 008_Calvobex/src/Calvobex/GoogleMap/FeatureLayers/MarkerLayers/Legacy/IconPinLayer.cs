/*
 * Keeps one layer's icon-pin markers in step with layer-wide display and behaviour values. The
 * layer holds an IconPinCollection built with a reference to itself and two long-lived settings
 * objects, one applied under the Default display mode and one under Selected. Every setter records
 * the value in a private field and then loops over marker indexes 0 to Count-1, calling the
 * matching per-marker setter on the collection. The flag and ZIndex setters skip all work when the
 * value is unchanged, while the settings setters always reapply.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy
{
    /// <summary>
    /// Geo-positioned image marker feature layer.
    /// </summary>
    public sealed class IconPinLayer : IFeatureLayer
    {
        // ----------------------------------------------------------------------------------------------------------

        #region Private Members

        private bool _showMarkerDescription;
        /// <summary>
        /// These hold the layer-wide values last pushed to every marker; their setters compare
        /// against them first and return when nothing changes.
        /// </summary>
        private bool _markerInspectable;
        private bool _markerClickable;
        private bool _markerDoubleClickable;
        private bool _markerDraggable;
        private bool _visible;
        private int _zIndex;

        /// <summary>
        /// Both objects are created once in the constructor and never replaced, since the fields
        /// are readonly; incoming settings are passed to CopyFrom on them, so anyone holding the
        /// getter's result keeps the same object.
        /// </summary>
        private readonly IconPinDisplaySettings _markerDisplaySettings;
        private readonly IconPinDisplaySettings _markerHighlightDisplaySettings;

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
        public EFeatureLayerType FeatureLayerType { get; private set; } = EFeatureLayerType.IconPin;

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
        public IconPinDisplaySettings MarkerDisplaySettings
        {
            get => _markerDisplaySettings;
            set
            {
                // A null assignment leaves the current settings and every marker as they are.
                if (value == null)
                    return;

                _markerDisplaySettings.CopyFrom(value);

                // This runs on every assignment, even one equal to the current settings, and gives
                // each marker the layer's own instance under Default mode.
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _markerDisplaySettings);
            }
        }

        /// <summary>
        /// The common highlight display settings assigned to all markers in the collection for the layer.
        /// </summary>
        public IconPinDisplaySettings MarkerHighlightDisplaySettings
        {
            get => _markerHighlightDisplaySettings;
            set
            {
                // Null is ignored here too, so highlight settings cannot be cleared by assigning
                // null.
                if (value == null)
                    return;

                _markerHighlightDisplaySettings.CopyFrom(value);

                // Each marker receives the highlight instance under the Selected mode, leaving its
                // Default-mode settings untouched.
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, _markerHighlightDisplaySettings);
            }
        }

        /// <summary>
        /// A collection of geo-positioned markers in the layer.
        /// </summary>
        public IconPinCollection MarkerCollection { get; }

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
        internal IconPinLayer(BridgeBase googleMapContainer, string id, object tag = null)
        {
            // The owning map is stored first, before the collection is created with a reference to
            // this layer.
            Owner = googleMapContainer;

            // The collection is built before Id, Tag and the settings objects are assigned.
            MarkerCollection = new IconPinCollection(this);

            Id = id;
            DisplayName = id;
            Tag = tag;
            _markerDisplaySettings = new IconPinDisplaySettings();
            // Highlight settings are the type's defaults with FillColor set to LightBlue; the
            // normal settings keep the defaults unchanged.
            _markerHighlightDisplaySettings =  new IconPinDisplaySettings { FillColor = Color.LightBlue };

            // The layer starts with descriptions shown and markers inspectable, clickable,
            // double-clickable and visible, but not draggable, at ZIndex 0; nothing is sent to the
            // collection here.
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
                // An unchanged value returns early, so repeating the current value will not
                // overwrite a marker whose own setting was changed through the collection.
                if (_showMarkerDescription == value)
                    return;

                _showMarkerDescription = value;

                // The field changes before the loop, so it holds the new value while each marker
                // index is updated.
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
                // Inspectable follows the same pattern: store the value once, then apply it marker
                // by marker.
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
                // A repeated value is a no-op, so toggling clickable off and on again is needed to
                // push it to every marker afresh.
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
                // Double-click has its own field and per-marker setter, independent of the
                // single-click flag above.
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
                // Draggable starts false, so assigning false first does nothing and only true
                // reaches the markers.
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
                // Visibility is set on each marker individually; the layer keeps only this field
                // as its own state.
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
                // The comparison uses the stored value, before the branch below can change what is
                // kept.
                if (_zIndex == value)
                    return;

                if (value >= 0)
                    _zIndex = value;
                else
                    _zIndex = 0;

                // Every marker gets _zIndex as left by the branch above rather than the raw value,
                // so the field and the markers agree.
                for (var i = 0; i < MarkerCollection.Count; i++)
                    MarkerCollection.SetZIndex(i, _zIndex);
            }
        }

        #endregion Common Marker Layer API
    }
}
