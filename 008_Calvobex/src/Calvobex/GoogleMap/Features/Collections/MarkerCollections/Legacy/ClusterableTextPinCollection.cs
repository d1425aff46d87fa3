/*
 * Keeps an ordered list of TextPinDisplaySet entries for one ClusterableTextPinLayer and passes
 * each change to the map through ClusterTextPinExtensions. Public members address pins by list
 * position, so an entry's index in Entries is the identity that the map calls also receive. Each
 * mutator first calls the layer host's EnsureInitialized, then changes the local entry and then
 * forwards the change. Add and the removals are the exception: they forward before changing the
 * list. Per-pin flags are stored under entry property names that differ from the accessor names,
 * for example visibility in IsDraggable and z-index in Opacity.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;

#pragma warning disable 1591
#pragma warning disable 618

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy
{
    /// <summary>
    /// Indexes must stay between 0 and Count - 1; List throws ArgumentOutOfRangeException
    /// otherwise.
    /// </summary>
    public class ClusterableTextPinCollection : IIndexedCollection
    {
        internal ClusterableTextPinCollection(ClusterableTextPinLayer pinLayer)
        {
            ClusterLayer = pinLayer;
            Entries = new List<TextPinDisplaySet>();
        }

        internal ClusterableTextPinLayer ClusterLayer { get; private set; }

        internal List<TextPinDisplaySet> Entries { get; private set; }

        /// <summary>
        /// Unlike the mutators and flag getters, this indexer, Count and the two display getters
        /// below do not call EnsureInitialized.
        /// </summary>
        public TextPin this[int i] => this.Entries[i].TextPinFeature;

        public int Count => this.Entries.Count;

        public TextPinDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return this.Entries[index].GetModeSettings(displayMode);
        }

        public DisplayModeOption GetDisplayMode(int index)
        {
            return this.Entries[index].DisplayMode;
        }

        /// <summary>
        /// Takes both style sets and the start values of every per-pin flag from the layer's
        /// current marker defaults, and starts in Normal mode.
        /// </summary>
        public void Add(TextPin pin)
        {
            this.ClusterLayer.Host.EnsureInitialized();

            TextPinDisplaySettings displaySettings = this.ClusterLayer.MarkerDisplaySettings;
            TextPinDisplaySettings highlightDisplaySettings = this.ClusterLayer.MarkerHighlightDisplaySettings;

            // The layer defaults map as follows: MarkerInspectable to IsOutlined, MarkerClickable
            // to IsFilled, MarkerDoubleClickable to IsClickable, MarkerDraggable to IsVisible,
            // Visible to IsDraggable, ZIndex to Opacity and ShowMarkerDescription to Active.
            TextPinDisplaySet p = new TextPinDisplaySet(pin, DisplayModeOption.Normal, displaySettings, highlightDisplaySettings)
            {
                IsOutlined = this.ClusterLayer.MarkerInspectable,
                IsFilled = this.ClusterLayer.MarkerClickable,
                IsClickable = this.ClusterLayer.MarkerDoubleClickable,
                IsVisible = this.ClusterLayer.MarkerDraggable,
                IsDraggable = this.ClusterLayer.Visible,
                Opacity = this.ClusterLayer.ZIndex,
                Active = this.ClusterLayer.ShowMarkerDescription
            };

            // This is called before the entry joins the list, so Count still equals the index the
            // new pin will get. For example, with two pins present the new one becomes index 2.
            ClusterTextPinExtensions.SendTextPinClusterUpdate(this, p);
            this.Entries.Add(p);
        }

        /// <summary>
        /// The caller supplies the mode and both style sets, but the flags are still seeded from
        /// the layer defaults as in the other overload.
        /// </summary>
        public void Add(TextPin pin, DisplayModeOption displayMode, TextPinDisplaySettings displaySettings,
            TextPinDisplaySettings highlightDisplaySettings)
        {
            this.ClusterLayer.Host.EnsureInitialized();

            TextPinDisplaySet p = new TextPinDisplaySet(pin, displayMode, displaySettings, highlightDisplaySettings)
            {
                IsOutlined = this.ClusterLayer.MarkerInspectable,
                IsFilled = this.ClusterLayer.MarkerClickable,
                IsClickable = this.ClusterLayer.MarkerDoubleClickable,
                IsVisible = this.ClusterLayer.MarkerDraggable,
                IsDraggable = this.ClusterLayer.Visible,
                Opacity = this.ClusterLayer.ZIndex,
                Active = this.ClusterLayer.ShowMarkerDescription
            };

            ClusterTextPinExtensions.SendTextPinClusterUpdate(this, p);
            this.Entries.Add(p);
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, TextPinDisplaySettings displaySettings)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].SetModeSettings(displayMode, displaySettings);
            ClusterTextPinExtensions.ApplyTextPinStyle(this, index, this.Entries[index]);
        }

        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].DisplayMode = displayMode;
            // Restyles the pin after the mode change, so the map picks up the settings set that
            // belongs to the new mode.
            ClusterTextPinExtensions.ApplyTextPinStyle(this, index, this.Entries[index]);
        }

        public void SetDescription(int index, string description)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].TextPinFeature.Description = description;
            ClusterTextPinExtensions.ApplyTextPinStyle(this, index, this.Entries[index]);
        }

        public void SetOptions(int index, string text, string description, 
            TextPinDisplaySettings displaySettings, TextPinDisplaySettings highlightDisplaySettings)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].TextPinFeature.Text = text;
            this.Entries[index].TextPinFeature.Description = description;
            // Both the Normal and Highlight settings are replaced while the current display mode
            // stays as it is. A single restyle call then sends the text, description and styles
            // together.
            this.Entries[index].SetModeSettings(DisplayModeOption.Normal, displaySettings);
            this.Entries[index].SetModeSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            ClusterTextPinExtensions.ApplyTextPinStyle(this, index, this.Entries[index]);
        }

        public void SetLocation(int index, double lat, double lng)
        {
            this.ClusterLayer.Host.EnsureInitialized();

            this.Entries[index].TextPinFeature.Lat = lat;
            this.Entries[index].TextPinFeature.Lng = lng;

            // The local coordinates are written first, and then the same values are forwarded for
            // this index.
            ClusterTextPinExtensions.SetClusterPinCoordinates(this, index, lat, lng);
        }

        public void Remove(int index)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // This is forwarded while the pin still sits at this index. After RemoveAt, later pins
            // shift down by one: removing index 1 of four pins turns old index 3 into index 2.
            ClusterTextPinExtensions.SetClusterPinIndex(this, index);
            this.Entries.RemoveAt(index);
        }

        public void RemoveAll()
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // The map is refreshed before the local list is emptied.
            ClusterTextPinExtensions.RefreshClusterPin(this);
            this.Entries.Clear();
        }

        public bool GetInspectable(int index)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // The inspectable flag is stored in IsOutlined.
            return this.Entries[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].IsOutlined = inspectable;
            ClusterTextPinExtensions.SetClusterPinStatus(this, index, inspectable);
        }

        public bool GetClickable(int index)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            return this.Entries[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // The clickable flag is stored in IsFilled and forwarded through
            // SetClusterPinVisibility.
            this.Entries[index].IsFilled = clickable;
            ClusterTextPinExtensions.SetClusterPinVisibility(this, index, clickable);
        }

        public bool GetDoubleClickable(int index)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // The double-clickable flag is stored in IsClickable.
            return this.Entries[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].IsClickable = doubleClickable;
            ClusterTextPinExtensions.SetClusterPinFlag(this, index, doubleClickable);
        }

        public bool GetVisible(int index)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // Visibility is stored in IsDraggable, and Add seeds it from the layer's Visible.
            return this.Entries[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].IsDraggable = visible;
            ClusterTextPinExtensions.SetClusterPinEnabled(this, index, visible);
        }

        internal void SetAllVisible(bool visible)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // Every entry is updated locally, and then one layer-wide call is sent. With an empty
            // list the call is still made.
            for (int i = 0; i < this.Entries.Count; i++)
                this.Entries[i].IsDraggable = visible;
            ClusterTextPinExtensions.SetClusterBool(this, visible);
        }

        public int GetZIndex(int index)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // The z-index is stored in Opacity. A pin added while the layer ZIndex is 3 returns 3
            // here until SetAllZIndex changes every entry.
            return this.Entries[index].Opacity;
        }

        internal void SetAllZIndex(int zIndex)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            for (int i = 0; i < this.Entries.Count; i++)
                this.Entries[i].Opacity = zIndex;
            ClusterTextPinExtensions.SetClusterInt(this, zIndex);
        }

        public bool GetDraggable(int index)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // Draggability is read from IsVisible, which Add seeds from MarkerDraggable. No
            // per-pin setter for it exists here.
            return this.Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].IsVisible = draggable;
            ClusterTextPinExtensions.SetClusterPinFocus(this, index, draggable);
        }

        public bool GetShowDescription(int index)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            // The show-description flag is stored in Active and seeded from ShowMarkerDescription.
            return this.Entries[index].Active;
        }

        public void SetShowDescription(int index, bool showDescription)
        {
            this.ClusterLayer.Host.EnsureInitialized();
            this.Entries[index].Active = showDescription;
            ClusterTextPinExtensions.SetClusterPinActive(this, index, showDescription);
        }
    }
}
