/*
 * Holds a collection of pin markers and pushes layer-wide settings down to each of them. Each
 * setter stores the new layer value and then walks the collection by index, calling the matching
 * per-marker setter, so a change reaches only the markers present at that moment. Boolean and
 * z-index setters return early when the value is unchanged, so re-assigning costs nothing. The two
 * style properties copy into fixed instances created in the constructor rather than replacing
 * them. The collection is built first in the constructor because every setter depends on it.
 */
using System;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers
{
    public sealed class Pin1Layer : IFeatureLayer
    {
        #region Constructors

        /// <summary>
        /// Creates the marker collection with this layer as its parent before any settings exist,
        /// since every property setter loops over it. Id doubles as the initial DisplayName, which
        /// may later be renamed while Id stays fixed.
        /// </summary>
        internal Pin1Layer(BridgeBase owner, String id, Object tag = null)
        {
            Owner = owner;

            MarkerCollection = new Pin1Collection(this);

            _markerDisplaySettings = new Pin1DisplaySettings();

            // Highlight style starts from the same defaults as the normal style except for a light
            // blue fill, so highlighted pins differ visibly without further setup.
            _markerHighlightDisplaySettings = new Pin1DisplaySettings
            {
                FillColor = Color.LightBlue
            };

            FeatureLayerType = EFeatureLayerType.Pin1;

            Id = id;
            DisplayName = id;
            Tag = tag;

            // Defaults are written straight to the backing fields, bypassing the setters, so no
            // per-marker calls run during construction.
            _showMarkerDescription = true;
            _markerInspectable = true;
            _markerClickable = true;
            _markerDoubleClickable = true;
            _markerDraggable = false;
            _visible = true;
            _zIndex = 0;
        }

        #endregion

        #region Inspect

        private bool _markerInspectable;

        public Boolean MarkerInspectable
        {
            get
            {
                return _markerInspectable;
            }
            set
            {
                // Unchanged values skip the loop; for example, setting true while already true
                // makes no SetInspectable calls.
                if (_markerInspectable == value)
                {
                    return;
                }

                _markerInspectable = value;

                // With three markers this calls SetInspectable for indexes 0, 1 and 2, all with
                // the new value.
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetInspectable(i, _markerInspectable);
                }
            }
        }

        #endregion

        #region Show description

        private bool _showMarkerDescription;

        public Boolean ShowMarkerDescription
        {
            get
            {
                return _showMarkerDescription;
            }
            set
            {
                if (_showMarkerDescription == value)
                {
                    return;
                }

                _showMarkerDescription = value;

                // Same pattern as MarkerInspectable: store the value first, then apply it to every
                // marker by index.
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetShowDescription(i, _showMarkerDescription);
                }
            }
        }

        #endregion

        #region Marker Clickable

        private bool _markerClickable;

        public Boolean MarkerClickable
        {
            get
            {
                return _markerClickable;
            }
            set
            {
                if (_markerClickable == value)
                {
                    return;
                }

                _markerClickable = value;

                // Each marker in the collection receives the layer's clickable flag in index
                // order.
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetClickable(i, _markerClickable);
                }
            }
        }

        #endregion

        #region Marker Double Clickable

        private bool _markerDoubleClickable;

        public Boolean MarkerDoubleClickable
        {
            get
            {
                return _markerDoubleClickable;
            }
            set
            {
                if (_markerDoubleClickable == value)
                {
                    return;
                }

                _markerDoubleClickable = value;

                // Each marker in the collection receives the layer's double-click flag in index
                // order.
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDoubleClickable(i, _markerDoubleClickable);
                }
            }
        }

        #endregion

        #region Marker Draggable

        private bool _markerDraggable;

        public Boolean MarkerDraggable
        {
            get
            {
                return _markerDraggable;
            }
            set
            {
                if (_markerDraggable == value)
                {
                    return;
                }

                // Draggable starts false in the constructor, so the first effective set is to
                // true.
                _markerDraggable = value;

                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDraggable(i, _markerDraggable);
                }
            }
        }

        #endregion

        #region Display settings (Normal)
        /// <summary>
        /// The getter returns the layer's own instance, which never changes for the layer's
        /// lifetime.
        /// </summary>
        public Pin1DisplaySettings MarkerDisplaySettings
        {
            get
            {
                return _markerDisplaySettings;
            }
            set
            {
                // A null assignment is ignored and leaves the current style and all markers
                // untouched.
                if (value == null)
                {
                    return;
                }

                // Copying into the readonly field keeps the same object behind the getter; the
                // caller's object is only read from.
                _markerDisplaySettings.CopyFrom(value);

                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    // Only the Normal display mode of each marker is updated; highlight styles are
                    // left as they were.
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _markerDisplaySettings);
                }
            }
        }

        #endregion

        #region Display settings (Highlight)

        public Pin1DisplaySettings MarkerHighlightDisplaySettings
        {
            get
            {
                return _markerHighlightDisplaySettings;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                // Same copy-then-apply scheme as the normal style, but targeting the Highlight
                // display mode of each marker.
                _markerHighlightDisplaySettings.CopyFrom(value);

                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, _markerHighlightDisplaySettings);
                }
            }
        }

        #endregion

        #region Visible

        private bool _visible;

        public Boolean Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible == value)
                {
                    return;
                }

                // For example, setting false with two markers calls SetVisible(0, false) and
                // SetVisible(1, false); setting false again does nothing.
                _visible = value;

                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetVisible(i, _visible);
                }
            }
        }

        #endregion

        #region ZIndex

        private int _zIndex;

        public Int32 ZIndex
        {
            get
            {
                return _zIndex;
            }
            set
            {
                if (_zIndex == value)
                {
                    return;
                }

                // Any Int32 is accepted and passed to every marker unchanged; the layer itself
                // does not sort or limit it.
                _zIndex = value;

                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetZIndex(i, _zIndex);
                }
            }
        }

        #endregion

        #region Owner
        /// <summary>
        /// Set once in the constructor and only visible inside the assembly.
        /// </summary>
        internal BridgeBase Owner { get; private set; }
        #endregion

        #region FeatureLayerType

        /// <summary>
        /// Always PinLayer1 for this class, fixed at construction.
        /// </summary>
        public EFeatureLayerType FeatureLayerType { get; private set; }
        #endregion

        #region Id
        public String Id { get; private set; }
        #endregion

        #region DisplayName
        public String DisplayName { get; set; }
        #endregion

        #region MarkerDisplaySettings

        private readonly Pin1DisplaySettings _markerDisplaySettings;
        #endregion

        #region MarkerHighlightDisplaySettings
        private readonly Pin1DisplaySettings _markerHighlightDisplaySettings;
        #endregion

        #region MarkerCollection
        /// <summary>
        /// Created in the constructor and never replaced from outside, so the setters' loops always
        /// run against this one collection.
        /// </summary>
        public Pin1Collection MarkerCollection { get; private set; }
        #endregion

        #region Tag
        /// <summary>
        /// Free slot for caller data, settable at construction or later; the layer itself never
        /// reads it.
        /// </summary>
        public Object Tag { get; set; }
        #endregion
    }
}
