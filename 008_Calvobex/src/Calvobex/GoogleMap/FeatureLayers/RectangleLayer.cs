/*
 * Keeps the layer-wide settings for a set of rectangles and pushes each change down to every
 * rectangle in its collection. Every property setter first updates a private field and then walks
 * Collection by index from 0 to Count - 1, calling the matching per-item setter. On an empty
 * collection only the stored value changes. The constructor fills the fields directly and creates
 * Collection last, passing the layer itself. The setters must not run before that point, because
 * they read Collection.Count.
 */
namespace Calvobex.GoogleMap.FeatureLayers
{
    using Calvobex.GoogleMap.DisplaySettings;
    using Calvobex.GoogleMap.Features.Collections;

    public sealed class RectangleLayer : IFeatureLayer
    {
        /// <summary>
        /// Cached layer-wide values; the getters return these, not anything read back from the
        /// rectangles.
        /// </summary>
        private bool inspectable;
        private bool clickable;
        private bool doubleClickable;
        private bool visible;
        private int zIndex;
        private bool draggable;
        private bool editable;
        /// <summary>
        /// Owned by the layer for its whole life and readonly. The DisplaySettings setter copies
        /// into this instance rather than replacing it, so the getter always returns the same
        /// object.
        /// </summary>
        private readonly RectangleDisplaySettings displaySettings;
        private readonly RectangleDisplaySettings highlightDisplaySettings;

        internal BridgeBase Host
        {
            get;
            private set;
        }

        public EFeatureLayerType FeatureLayerType
        {
            get;
            private set;
        }

        public string Id
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public bool Inspectable
        {
            get
            {
                return this.inspectable;
            }
            set
            {
                // Skipping an unchanged value avoids re-sending the same flag to every rectangle;
                // the other boolean setters follow the same pattern.
                if (this.inspectable == value)
                {
                    return;
                }
                this.inspectable = value;
                // The loop index is the rectangle's position in Collection, and each call passes
                // the new value for that one rectangle.
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetInspectable(i, value);
                }
            }
        }

        public bool Clickable
        {
            get
            {
                return this.clickable;
            }
            set
            {
                if (this.clickable == value)
                {
                    return;
                }
                this.clickable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetClickable(i, value);
                }
            }
        }

        public bool DoubleClickable
        {
            get
            {
                return this.doubleClickable;
            }
            set
            {
                if (this.doubleClickable == value)
                {
                    return;
                }
                this.doubleClickable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetDoubleClickable(i, value);
                }
            }
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                if (this.visible == value)
                {
                    return;
                }
                this.visible = value;
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetVisible(i, value);
                }
            }
        }

        public int ZIndex
        {
            get
            {
                return this.zIndex;
            }
            set
            {
                // Negative values are dropped without error and the old value stays: setting -3
                // when ZIndex is 2 leaves 2. There is no equality check, so assigning the current
                // value again still re-applies it to every rectangle.
                if (value < 0)
                {
                    return;
                }
                this.zIndex = value;
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetZIndex(i, value);
                }
            }
        }

        public bool Draggable
        {
            get
            {
                return this.draggable;
            }
            set
            {
                if (this.draggable == value)
                {
                    return;
                }
                this.draggable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetDraggable(i, value);
                }
            }
        }

        public bool Editable
        {
            get
            {
                return this.editable;
            }
            set
            {
                if (this.editable == value)
                {
                    return;
                }
                this.editable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetEditable(i, value);
                }
            }
        }

        public RectangleDisplaySettings DisplaySettings
        {
            get
            {
                return this.displaySettings;
            }
            set
            {
                // A null assignment is ignored. Otherwise the fields of value are copied into the
                // layer's own instance, and each rectangle gets that instance for NormalMode.
                if (value == null)
                {
                    return;
                }
                this.displaySettings.CopyFrom(value);
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetDisplaySettings(i, DisplayModeOption.Normal, this.displaySettings);
                }
            }
        }

        public RectangleDisplaySettings HighlightDisplaySettings
        {
            get
            {
                return this.highlightDisplaySettings;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Same copy-in approach as DisplaySettings, but applied to each rectangle's
                // SelectedMode settings.
                this.highlightDisplaySettings.CopyFrom(value);
                for (int i = 0; i < this.Collection.Count; i++)
                {
                    this.Collection.SetDisplaySettings(i, DisplayModeOption.Highlight, this.highlightDisplaySettings);
                }
            }
        }

        public RectangleCollection Collection
        {
            get;
            private set;
        }

        public object Tag
        {
            get;
            set;
        }

        /// <summary>
        /// Fields are set directly instead of through the properties because those setters loop
        /// over Collection, which is still null until the last statement.
        /// </summary>
        internal RectangleLayer(BridgeBase host, string id, object tag = null)
        {
            this.Host = host;
            Tag = tag;
            Id = id;
            FeatureLayerType = EFeatureLayerType.Rectangle;
            // Defaults: inspectable, clickable and double-clickable, visible, not draggable or
            // editable, z-index 0, and DisplayName equal to id.
            this.inspectable = true;
            this.draggable = false;
            this.zIndex = 0;
            this.clickable = true;
            this.doubleClickable = true;
            this.editable = false;
            DisplayName = id;
            this.visible = true;
            this.displaySettings = new RectangleDisplaySettings();
            // Selected rectangles default to a green stroke with a light green fill; normal ones
            // use the RectangleDisplaySettings defaults.
            this.highlightDisplaySettings = new RectangleDisplaySettings
            {
                StrokeColor = Color.Green,
                FillColor = Color.LightGreen
            };
            this.Collection = new RectangleCollection(this);
        }
    }
}
