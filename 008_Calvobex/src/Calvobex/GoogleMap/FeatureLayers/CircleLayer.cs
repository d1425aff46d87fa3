/*
 * Keeps a circle layer's settings and copies each change onto every circle in its collection. Each
 * setter stores the new value in a field, then walks indices 0 to Collection.Count - 1 and calls
 * the matching per-feature Set method, so a layer change reaches circles that already exist. The
 * two display settings objects are readonly and never replaced. Their setters update them in place
 * with CopyFrom and push them under the Default or OnMouseOver mode. Construction is internal: it
 * takes a bridge, uses the display name as the fixed Id and creates the collection bound to this
 * layer.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features.Collections;

namespace Calvobex.GoogleMap.FeatureLayers
{
    public sealed class CircleLayer : IFeatureLayer
    {
        private bool sInspectable;
        private bool sClickable;
        private bool sDoubleClickable;
        private bool sVisible;
        private int sZIndex;
        private bool sDraggable;
        private bool sEditable;

        /// <summary>
        /// Readonly, so a caller holding the object returned by DisplaySettings keeps the same
        /// instance the layer later updates through CopyFrom.
        /// </summary>
        private readonly CircleDisplaySettings sDefaultDisplaySettings;
        private readonly CircleDisplaySettings sHighlightDisplaySettings;
        /// <summary>
        /// Backs Map: the bridge passed to the constructor, assigned only there and readable only
        /// inside the library.
        /// </summary>
        private BridgeBase sFdSource;
        private EFeatureLayerType sFeatureLayerType;
        private string sId;
        private string sDisplayName;
        private CircleCollection sCollection;
        private object sTag;

        internal BridgeBase Map
        {
            get
            {
                return sFdSource;
            }
            private set
            {
                sFdSource = value;
            }
        }

        /// <summary>
        ///     Gets the type of the feature layer.
        /// </summary>
        public EFeatureLayerType FeatureLayerType
        {
            get
            {
                return sFeatureLayerType;
            }
            private set
            {
                sFeatureLayerType = value;
            }
        }

        /// <summary>
        ///     Gets the unique ID of the feature layer.
        /// </summary>
        public string Id
        {
            get
            {
                return sId;
            }
            private set
            {
                sId = value;
            }
        }

        /// <summary>
        ///     Gets or sets the display name of the feature layer.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return sDisplayName;
            }
            set
            {
                sDisplayName = value;
            }
        }

        /// <summary>
        ///     Gets or sets whether the features of this layer can be inspected or not.
        /// </summary>
        public bool Inspectable
        {
            get
            {
                return sInspectable;
            }
            set
            {
                // An unchanged value returns before the loop, so reassigning the same flag on a
                // large layer makes no per-feature calls.
                if (sInspectable == value)
                {
                    return;
                }
                sInspectable = value;
                // This loop covers only circles present at the time of the change; an empty
                // collection just records the flag in the field.
                for (int MarkerIndex = 0; MarkerIndex < Collection.Count; MarkerIndex++)
                {
                    Collection.SetInspectable(MarkerIndex, value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets whether the features of this layer can be clicked or not.
        /// </summary>
        public bool Clickable
        {
            get
            {
                return sClickable;
            }
            set
            {
                if (sClickable == value)
                {
                    return;
                }
                sClickable = value;
                // Same store-then-loop pattern: with 4 circles this makes SetClickable calls for
                // indices 0 to 3.
                for (int MarkerIndex = 0; MarkerIndex < Collection.Count; MarkerIndex++)
                {
                    Collection.SetClickable(MarkerIndex, value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets whether the features of this layer can be double clicked or not.
        /// </summary>
        public bool DoubleClickable
        {
            get
            {
                return sDoubleClickable;
            }
            set
            {
                if (sDoubleClickable == value)
                {
                    return;
                }
                sDoubleClickable = value;
                for (int MarkerIndex = 0; MarkerIndex < Collection.Count; MarkerIndex++)
                {
                    Collection.SetDoubleClickable(MarkerIndex, value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets whether the features of this layer are visible or not.
        /// </summary>
        public bool Visible
        {
            get
            {
                return sVisible;
            }
            set
            {
                if (sVisible == value)
                {
                    return;
                }
                // The field is written before the loop, so the getter already reports the new
                // visibility while the circles are being updated.
                sVisible = value;
                for (int MarkerIndex = 0; MarkerIndex < Collection.Count; MarkerIndex++)
                {
                    Collection.SetVisible(MarkerIndex, value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the z-index of the features of this layer.
        /// </summary>
        public int ZIndex
        {
            get
            {
                return sZIndex;
            }
            set
            {
                if (sZIndex == value)
                {
                    return;
                }
                sZIndex = value;
                for (int MarkerIndex = 0; MarkerIndex < Collection.Count; MarkerIndex++)
                {
                    Collection.SetZIndex(MarkerIndex, value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets whether the features of this layer are draggable.
        /// </summary>
        public bool Draggable
        {
            get
            {
                return sDraggable;
            }
            set
            {
                if (sDraggable == value)
                {
                    return;
                }
                sDraggable = value;
                for (int MarkerIndex = 0; MarkerIndex < Collection.Count; MarkerIndex++)
                {
                    Collection.SetDraggable(MarkerIndex, value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets whether the features of this layer are editable.
        /// </summary>
        public bool Editable
        {
            get
            {
                return sEditable;
            }
            set
            {
                if (sEditable == value)
                {
                    return;
                }
                // Editing starts off (see constructor), so setting true here is what turns it on
                // for existing circles.
                sEditable = value;
                for (int MarkerIndex = 0; MarkerIndex < Collection.Count; MarkerIndex++)
                {
                    Collection.SetEditable(MarkerIndex, value);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the default display settings.
        /// </summary>
        public CircleDisplaySettings DisplaySettings
        {
            get
            {
                return sDefaultDisplaySettings;
            }
            set
            {
                // Null is ignored silently, leaving both the stored settings and the circles
                // unchanged.
                if (value == null)
                {
                    return;
                }
                // Copies into the layer-owned instance instead of storing the argument, so the
                // object returned by the getter stays the same.
                sDefaultDisplaySettings.CopyFrom(value);
                for (int i = 0; i < Collection.Count; i++)
                {
                    // Every circle is given the same layer-owned instance for the Default mode.
                    Collection.SetDisplaySettings(i, DisplayModeOption.Normal, sDefaultDisplaySettings);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the display settings for highlighting.
        /// </summary>
        public CircleDisplaySettings HighlightDisplaySettings
        {
            get
            {
                return sHighlightDisplaySettings;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                sHighlightDisplaySettings.CopyFrom(value);
                for (int i = 0; i < Collection.Count; i++)
                {
                    // Highlight settings are registered under OnMouseOver, so this is what the
                    // collection gets for the mouse-over display.
                    Collection.SetDisplaySettings(i, DisplayModeOption.Highlight, sHighlightDisplaySettings);
                }
            }
        }

        /// <summary>
        ///     Gets the features collection.
        /// </summary>
        public CircleCollection Collection
        {
            get
            {
                return sCollection;
            }
            // Assigned only in the constructor, so every setter's loop reads a collection created
            // for this layer.
            private set
            {
                sCollection = value;
            }
        }

        /// <summary>
        ///     Gets or sets an object that contains data about the control.
        /// </summary>
        public object Tag
        {
            get
            {
                return sTag;
            }
            set
            {
                sTag = value;
            }
        }

        internal CircleLayer(BridgeBase map, string displayName, object tag = null)
        {
            Map = map;
            // The Id is the name given at construction; later DisplayName changes don't alter it,
            // so two layers built with the same name share an Id.
            Id = displayName;
            // Always Manual for this class, since the setter is private and called only here.
            FeatureLayerType = EFeatureLayerType.Circle;
            // Created before the display settings fields are assigned, so both are still null at
            // this point.
            Collection = new CircleCollection(this);
            sDefaultDisplaySettings = new CircleDisplaySettings();
            // Highlighting sets a green stroke and light-green fill on top of whatever
            // CircleDisplaySettings' constructor sets.
            sHighlightDisplaySettings = new CircleDisplaySettings { StrokeColor = Color.Green, FillColor = Color.LightGreen };
            // Defaults go into the fields directly, not through the properties, so no per-feature
            // loop runs during construction.
            sVisible = true;
            sInspectable = true;
            sClickable = true;
            sDoubleClickable = true;
            sEditable = false;
            sDraggable = false;
            sZIndex = 0;
            DisplayName = displayName;
            Tag = tag;
        }
    }
}
