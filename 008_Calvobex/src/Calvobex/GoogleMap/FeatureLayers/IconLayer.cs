/*
 * Holds an icon layer's settings and copies each change onto every icon in IconCollection by
 * index, in the same store-then-loop pattern. Besides visibility, stacking and the click,
 * double-click, inspect and drag flags, it controls whether icon descriptions are shown. It keeps
 * two readonly IconDisplaySettings objects that are updated in place and pushed under the Default
 * and OnMouseOver modes. The internal constructor binds the layer to its bridge, uses the display
 * name as the fixed Id and creates the collection for this layer.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features.Collections;

namespace Calvobex.GoogleMap.FeatureLayers
{
    public sealed class IconLayer : IFeatureLayer
    {
        private bool sShowAsDescription;
        private bool sIconInspectable;
        private bool sIconClickable;
        private bool sIconDoubleClickable;
        private bool sIconDraggable;
        private bool sVisible;
        private int sZIndex;

        /// <summary>
        /// Never replaced after construction; the setter updates it with CopyFrom, so references
        /// taken from the getter stay tied to the layer.
        /// </summary>
        private readonly IconDisplaySettings sIconsDisplaySettings;
        private readonly IconDisplaySettings sIconsHighlightDisplaySettings;
        private BridgeBase sFdSource;
        private EFeatureLayerType sFeatureLayerType;
        private string sId;
        private string sDisplayName;
        private IconCollection sIconCollection;
        private object sTag;

        /// <summary>
        /// The bridge given to the constructor; its setter is private and used only there.
        /// </summary>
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

        public IconDisplaySettings IconDisplaySettings
        {
            get
            {
                return sIconsDisplaySettings;
            }
            set
            {
                // Null is ignored: nothing is copied or pushed to the icons.
                if (value == null)
                {
                    return;
                }
                sIconsDisplaySettings.CopyFrom(value);
                for (int i = 0;  i < IconCollection.Count;  i++)
                {
                    // Every icon gets the same layer-owned instance for the Default mode.
                    IconCollection.SetDisplaySettings(i, DisplayModeOption.Normal, sIconsDisplaySettings);
                }
            }
        }

        public IconDisplaySettings IconHighlightDisplaySettings
        {
            get
            {
                return sIconsHighlightDisplaySettings;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                sIconsHighlightDisplaySettings.CopyFrom(value);
                for (int i = 0; i < IconCollection.Count; i++)
                {
                    // The highlight instance is registered under OnMouseOver for each icon.
                    IconCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, sIconsHighlightDisplaySettings);
                }
            }
        }

        public bool ShowIconDescription
        {
            get
            {
                return sShowAsDescription;
            }
            set
            {
                // An unchanged value returns early, so no icon is touched.
                if (sShowAsDescription == value)
                {
                    return;
                }
                sShowAsDescription = value;
                for (int MarkerIndex = 0; MarkerIndex < IconCollection.Count; MarkerIndex++)
                {
                    // Passes the stored field, which equals value after assignment; with 3 icons
                    // this makes SetShowDescription calls at indices 0, 1 and 2.
                    IconCollection.SetShowDescription(MarkerIndex, sShowAsDescription);
                }
            }
        }

        public bool IconInspectable
        {
            get
            {
                return sIconInspectable;
            }
            set
            {
                if (sIconInspectable == value)
                {
                    return;
                }
                sIconInspectable = value;
                for (int MarkerIndex = 0; MarkerIndex < IconCollection.Count; MarkerIndex++)
                {
                    IconCollection.SetInspectable(MarkerIndex, sIconInspectable);
                }
            }
        }

        public bool IconClickable
        {
            get
            {
                return sIconClickable;
            }
            set
            {
                if (sIconClickable == value)
                {
                    return;
                }
                sIconClickable = value;
                for (int MarkerIndex = 0; MarkerIndex < IconCollection.Count; MarkerIndex++)
                {
                    IconCollection.SetClickable(MarkerIndex, sIconClickable);
                }
            }
        }

        public bool IconDoubleClickable
        {
            get
            {
                return sIconDoubleClickable;
            }
            set
            {
                if (sIconDoubleClickable == value)
                {
                    return;
                }
                sIconDoubleClickable = value;
                for (int MarkerIndex = 0; MarkerIndex < IconCollection.Count; MarkerIndex++)
                {
                    IconCollection.SetDoubleClickable(MarkerIndex, sIconDoubleClickable);
                }
            }
        }

        public bool IconDraggable
        {
            get
            {
                return sIconDraggable;
            }
            set
            {
                if (sIconDraggable == value)
                {
                    return;
                }
                sIconDraggable = value;
                // Only icons already in the collection are changed; the field alone records the
                // flag for an empty layer.
                for (int MarkerIndex = 0; MarkerIndex < IconCollection.Count; MarkerIndex++)
                {
                    IconCollection.SetDraggable(MarkerIndex, sIconDraggable);
                }
            }
        }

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
                sVisible = value;
                for (int MarkerIndex = 0; MarkerIndex < IconCollection.Count; MarkerIndex++)
                {
                    IconCollection.SetVisible(MarkerIndex, sVisible);
                }
            }
        }

        public int ZIndex
        {
            get
            {
                return sZIndex;
            }
            set
            {
                // Setting the same z-index returns before any icon is touched.
                if (sZIndex == value)
                {
                    return;
                }
                if (value < 0)
                {
                    sZIndex = 0;
                }
                else
                {
                    sZIndex = value;
                }
                for (int MarkerIndex = 0; MarkerIndex < IconCollection.Count; MarkerIndex++)
                {
                    IconCollection.SetZIndex(MarkerIndex, sZIndex);
                }
            }
        }

        public IconCollection IconCollection
        {
            get
            {
                return sIconCollection;
            }
            // Only the constructor assigns the collection, so every setter's loop reads a
            // collection created for this layer.
            private set
            {
                sIconCollection = value;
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

        internal IconLayer(BridgeBase map, string displayName, object tag = null)
        {
            Map = map;
            // Id stays the construction-time name even if DisplayName is changed later.
            Id = displayName;
            FeatureLayerType = EFeatureLayerType.Icon;
            // Created before the display settings fields are assigned, so both are still null at
            // this point.
            IconCollection = new IconCollection(this);
            sIconsDisplaySettings = new IconDisplaySettings();
            // Highlighting sets red text on top of whatever IconDisplaySettings' constructor sets.
            sIconsHighlightDisplaySettings = new IconDisplaySettings { TextColor = Color.Red };
            // Defaults go into the fields directly, so no per-icon loop runs: descriptions shown,
            // inspect, click and double-click on, dragging off, visible, z-index 0.
            sShowAsDescription = true;
            sIconInspectable = true;
            sIconClickable = true;
            sIconDoubleClickable = true;
            sIconDraggable = false;
            sVisible = true;
            sZIndex = 0;
            DisplayName = displayName;
            Tag = tag;
        }
    }
}
