/*
 * Holds a pin map layer's state and fans each change out to every pin marker in its collection.
 * Each appearance, description, interaction, visibility or stacking setter stores the new value on
 * the layer. It then walks the collection by index, from 0 up to Count minus one, calling the
 * matching per-marker setter. The normal and highlight settings objects belong to the layer for
 * its whole lifetime; incoming settings are copied into them rather than replacing them. The
 * constructor sets every default before creating the collection, and the collection gets a
 * reference back to this layer.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers
{
    public sealed class Pin2Layer : IFeatureLayer
    {
        #region Fields

        private bool _showMarkerDescription;
        private bool _markerInspectable;
        private bool _markerClickable;
        private bool _markerDoubleClickable;
        private bool _markerDraggable;
        private bool _visible;
        private int _zIndex;
        /// <summary>
        /// Readonly, so getters always return the same two objects the constructor made; the
        /// setters change their contents through CopyFrom.
        /// </summary>
        private readonly Pin2DisplaySettings _markerDisplaySettings;
        private readonly Pin2DisplaySettings _markerHighlightDisplaySettings;
        /// <summary>
        /// Assigned only in the constructor; the private setter keeps it fixed afterwards.
        /// </summary>
        private BridgeBase _owner;
        private EFeatureLayerType _featureLayerType;
        private string _id;
        private string _displayName;
        /// <summary>
        /// Created once in the constructor and never replaced, so each setter loop below always
        /// runs over this one collection.
        /// </summary>
        private Pin2Collection _markerCollection;
        private object _tag;

        #endregion

        #region Properties

        internal BridgeBase Owner
        {
            get => _owner;
            private set => _owner = value;
        }

        public EFeatureLayerType FeatureLayerType
        {
            get => _featureLayerType;
            private set => _featureLayerType = value;
        }

        public string Id
        {
            get => _id;
            private set => _id = value;
        }

        public string DisplayName
        {
            get => _displayName;

            // Only stored here; unlike the marker-related setters, a new name is not passed to any
            // marker.
            set => _displayName = value;
        }

        public Pin2DisplaySettings MarkerDisplaySettings
        {
            get => _markerDisplaySettings;

            set
            {
                // A null assignment is ignored, so the current normal settings stay in force and
                // no marker is touched.
                if (value == null)
                    return;

                // Values are taken into the layer's own instance, so later changes to the caller's
                // object do not flow through this layer.
                _markerDisplaySettings.CopyFrom(value);

                // Each marker gets the layer's instance for Normal mode; with three markers,
                // indices 0, 1 and 2 are set, and an empty collection makes no calls.
                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetDisplaySettings(index, DisplayModeOption.Normal, _markerDisplaySettings);
            }
        }

        public Pin2DisplaySettings MarkerHighlightDisplaySettings
        {
            get => _markerHighlightDisplaySettings;

            set
            {
                if (value == null)
                    return;

                _markerHighlightDisplaySettings.CopyFrom(value);

                // Same pattern as the normal settings, but markers receive the layer's instance
                // under the Highlight mode.
                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetDisplaySettings(index, DisplayModeOption.Highlight, _markerHighlightDisplaySettings);
            }
        }

        public bool ShowMarkerDescription
        {
            get => _showMarkerDescription;

            set
            {
                // Setting the value it already holds returns early, so repeated assignments cost
                // no per-marker calls.
                if (_showMarkerDescription == value)
                    return;

                _showMarkerDescription = value;

                // Turning this from true to false on a layer with four markers calls
                // SetShowDescription four times with false.
                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetShowDescription(index, _showMarkerDescription);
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

                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetInspectable(index, _markerInspectable);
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

                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetClickable(index, _markerClickable);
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

                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetDoubleClickable(index, _markerDoubleClickable);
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

                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetDraggable(index, _markerDraggable);
            }
        }

        public bool Visible
        {
            get => _visible;

            set
            {
                if (_visible == value)
                    return;

                _visible = value;

                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetVisible(index, _visible);
            }
        }

        public int ZIndex
        {
            get => _zIndex;

            set
            {
                // An unchanged value returns before any marker is updated.
                if (_zIndex == value)
                    return;

                if (value >= 0)
                    _zIndex = value;
                else
                    _zIndex = 0;

                // Markers receive the stored field value, not the raw assigned value.
                for (int index = 0; index < MarkerCollection.Count; index++)
                    MarkerCollection.SetZIndex(index, _zIndex);
            }
        }

        public Pin2Collection MarkerCollection
        {
            get => _markerCollection;
            private set => _markerCollection = value;
        }

        public object Tag
        {
            get => _tag;
            set => _tag = value;
        }

        #endregion

        #region Constructors

        internal Pin2Layer(BridgeBase owner, string id, object tag = null)
        {
            // Backing fields are set directly, because the property setters loop over
            // MarkerCollection, which is still null until the collection is created below.
            Owner                         = owner;
            FeatureLayerType              = EFeatureLayerType.Pin2;
            _visible                      = true;
            _showMarkerDescription        = true;
            _markerInspectable            = true;
            _markerClickable              = true;
            _markerDoubleClickable        = true;
            // Markers start non-draggable, while every other interaction flag starts enabled.
            _markerDraggable              = false;
            _zIndex                       = 0;
            _markerDisplaySettings        = new Pin2DisplaySettings();
            // The highlight settings start from the same defaults as the normal settings except
            // for a light blue fill.
            _markerHighlightDisplaySettings = new Pin2DisplaySettings { FillColor = Color.LightBlue };
            Id                            = id;
            // Until a caller renames the layer, its display name matches its id.
            DisplayName                   = id;
            // Created after all defaults so that the layer is fully set up when the collection
            // receives it.
            MarkerCollection              = new Pin2Collection(this);
            Tag                           = tag;
        }

        #endregion
    }
}
