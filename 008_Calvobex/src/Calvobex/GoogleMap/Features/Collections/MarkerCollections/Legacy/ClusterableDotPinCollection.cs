/*
 * Keeps an ordered list of dot-marker entries for one clusterable layer, and each entry's position
 * in that list is the index callers use. Each entry pairs a DotPin with its display mode, its
 * settings for each mode and a set of flags. Every change is applied to the stored entry first and
 * then passed by index to a DotPinCollectionExtensions call. Almost every method calls the layer
 * host's EnsureInitialized before touching Entries; the indexer, Count and the two display getters
 * do not.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy
{
    public class ClusterableDotPinCollection : IIndexedCollection
    {
        internal ClusterableDotPinLayer Layer { get; private set; }
        /// <summary>
        /// Positions in this list are the indexes passed to the extension calls, so removing an
        /// entry shifts every later index down by one.
        /// </summary>
        internal List<DotPinDisplaySet> Entries { get; private set; }

        public ClusterableDotPinCollection(ClusterableDotPinLayer layer)
        {
            this.Layer = layer;
            this.Entries = new List<DotPinDisplaySet>();
        }

        /// <summary>
        /// Returns the stored DotPin rather than its display set; an out-of-range i throws from
        /// List without initializing the host.
        /// </summary>
        public DotPin this[int i]
        {
            get { return this.Entries[i].DotPinFeature; }
        }

        public int Count
        {
            get { return this.Entries.Count; }
        }

        /// <summary>
        /// Returns the settings stored for the requested mode, whether or not that mode is the
        /// entry's current DisplayMode.
        /// </summary>
        public DotPinDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return this.Entries[index].GetModeSettings(displayMode);
        }

        public DisplayModeOption GetDisplayMode(int index)
        {
            return this.Entries[index].DisplayMode;
        }

        /// <summary>
        /// The new entry starts in Normal mode with the layer's current defaults and is appended at
        /// the end, so its index is Count - 1.
        /// </summary>
        public void Add(DotPin dotPin)
        {
            this.Layer.Host.EnsureInitialized();

            DotPinDisplaySet dotPinItem;

            // Set up display settings
            DotPinDisplaySettings displaySettings = this.Layer.MarkerDisplaySettings;
            DotPinDisplaySettings highlightDisplaySettings = this.Layer.MarkerHighlightDisplaySettings;

            // Each flag is seeded from the layer property shown beside it, and the getters below
            // read these same fields, so GetClickable returns IsFilled, which starts from
            // MarkerClickable.
            dotPinItem = new DotPinDisplaySet(dotPin, DisplayModeOption.Normal, displaySettings, highlightDisplaySettings)
                {
                    IsOutlined = this.Layer.MarkerInspectable,
                    IsFilled = this.Layer.MarkerClickable,
                    IsClickable = this.Layer.MarkerDoubleClickable,
                    IsVisible = this.Layer.MarkerDraggable,
                    IsDraggable = this.Layer.Visible,
                    Opacity = this.Layer.ZIndex,
                    Active = this.Layer.ShowMarkerDescription
                };
            this.Entries.Add(dotPinItem);

            // Runs after the append, so the new entry is already in Entries when the cluster call
            // receives it.
            DotPinCollectionExtensions.CreateDotPinCluster(this, dotPinItem);
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, DotPinDisplaySettings displaySettings)
        {
            this.Layer.Host.EnsureInitialized();

            // Stores settings for any mode, even one that is not current, and the refresh runs
            // either way.
            this.Entries[index].SetModeSettings(displayMode, displaySettings);
            DotPinCollectionExtensions.RefreshDotPin(this, index, this.Entries[index]);
        }

        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            this.Layer.Host.EnsureInitialized();

            this.Entries[index].DisplayMode = displayMode;
            DotPinCollectionExtensions.RefreshDotPin(this, index, this.Entries[index]);
        }

        public void SetOptions(int index, string description,
            DotPinDisplaySettings displaySettings, DotPinDisplaySettings highlightDisplaySettings)
        {
            this.Layer.Host.EnsureInitialized();

            // The description and both mode settings are stored before the single refresh call.
            this.Entries[index].DotPinFeature.Description = description;
            this.Entries[index].SetModeSettings(DisplayModeOption.Normal, displaySettings);
            this.Entries[index].SetModeSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            DotPinCollectionExtensions.RefreshDotPin(this, index, this.Entries[index]);
        }

        public void SetLocation(int index, double lat, double lng)
        {
            this.Layer.Host.EnsureInitialized();

            // The coordinates are written to the DotPin and then the same values are passed on, so
            // the stored marker and the call always agree.
            this.Entries[index].DotPinFeature.Lat = lat;
            this.Entries[index].DotPinFeature.Lng = lng;
            DotPinCollectionExtensions.SetDotPinCoordinates(this, index, lat, lng);
        }

        public void RemoveAll()
        {
            this.Layer.Host.EnsureInitialized();

            this.Entries.Clear();

            DotPinCollectionExtensions.RefreshDotPinCollection(this);
        }

        public void Remove(int index)
        {
            this.Layer.Host.EnsureInitialized();

            // The entry is removed before the extension call; removing index 2 of 5 moves entries
            // 3 and 4 to 2 and 3, leaves Count at 4 and passes 2.
            this.Entries.RemoveAt(index);

            DotPinCollectionExtensions.SetDotPinLevel(this, index);
        }

        public bool GetInspectable(int index)
        {
            this.Layer.Host.EnsureInitialized();
            // Inspectable is held in IsOutlined, matching the field Add seeds from
            // MarkerInspectable.
            return this.Entries[index].IsOutlined; 
        }

        public void SetInspectable(int index, bool inspectable)
        {
            this.Layer.Host.EnsureInitialized();
            this.Entries[index].IsOutlined = inspectable;
            DotPinCollectionExtensions.SetDotPinIndexFlag(this, index, inspectable);
        }

        public bool GetClickable(int index)
        {
            this.Layer.Host.EnsureInitialized();
            return this.Entries[index].IsFilled;
        }

        /// <summary>
        /// Every per-index setter follows the same order: it stores the value in its entry field,
        /// then passes the index and value to one extension call.
        /// </summary>
        public void SetClickable(int index, bool clickable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Entries[index].IsFilled = clickable;
            DotPinCollectionExtensions.SetDotPinIndexState(this, index, clickable);
        }

        public bool GetDoubleClickable(int index)
        {
            this.Layer.Host.EnsureInitialized();
            // Double-clickable is held in IsClickable.
            return this.Entries[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Entries[index].IsClickable = doubleClickable;
            DotPinCollectionExtensions.SetDotPinVisibility(this, index, doubleClickable);
        }

        public bool GetVisible(int index)
        {
            this.Layer.Host.EnsureInitialized();
            // Visibility is held in IsDraggable, which Add seeds from the layer's Visible.
            return this.Entries[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            this.Layer.Host.EnsureInitialized();

            this.Entries[index].IsDraggable = visible;
            DotPinCollectionExtensions.SetDotPinLabelFlag(this, index, visible);
        }

        internal void SetAllVisible(bool visible)
        {
            BridgeBase host = this.Layer.Host;
            host.EnsureInitialized();

            // Every entry is updated before one bulk call; with no entries the loop is skipped,
            // but the bulk call still runs.
            for (int i = 0; i < this.Entries.Count; i++)
            {
                DotPinDisplaySet pin = this.Entries[i];
                pin.IsDraggable = visible;
            }
            DotPinCollectionExtensions.SetDotPinBool(this, visible);
        }

        public int GetZIndex(int index)
        {
            this.Layer.Host.EnsureInitialized();
            // The z-index is held in the integer Opacity field, which Add seeds from the layer's
            // ZIndex.
            return this.Entries[index].Opacity;
        }

        public void SetZIndex(int index, int zIndex)
        {
            this.Layer.Host.EnsureInitialized();

            this.Entries[index].Opacity = zIndex;
            DotPinCollectionExtensions.SetDotPinIntPair(this, index, zIndex);
        }

        internal void SetAllZIndex(int zIndex)
        {
            BridgeBase host = this.Layer.Host;
            host.EnsureInitialized();

            // Same pattern as SetAllVisible: all entries are updated first, then one bulk call
            // passes only the value.
            for (int i = 0; i < this.Entries.Count; i++)
            {
                DotPinDisplaySet pin = this.Entries[i];
                pin.Opacity = zIndex;
            }
            DotPinCollectionExtensions.SetDotPinIndex(this, zIndex);
        }

        public bool GetDraggable(int index)
        {
            this.Layer.Host.EnsureInitialized();
            // Draggable is held in IsVisible, which Add seeds from MarkerDraggable.
            return this.Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Entries[index].IsVisible = draggable;
            DotPinCollectionExtensions.SetDotPinHighlight(this, index, draggable);
        }

        public bool GetShowDescription(int index)
        {
            this.Layer.Host.EnsureInitialized();
            // Showing the description is held in Active, which Add seeds from
            // ShowMarkerDescription.
            return this.Entries[index].Active;
        }

        public void SetShowDescription(int index, bool showDescription)
        {
            this.Layer.Host.EnsureInitialized();
            this.Entries[index].Active = showDescription;
            DotPinCollectionExtensions.SetDotPinSelection(this, index, showDescription);
        }
    }
}
