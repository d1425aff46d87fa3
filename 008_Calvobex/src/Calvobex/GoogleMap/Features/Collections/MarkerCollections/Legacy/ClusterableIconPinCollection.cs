/*
 * Keeps an indexed list of display sets, one per clusterable icon pin, for a single marker layer,
 * and hands each change to a helper in IconPinCollectionExtensions. Every public entry point first
 * calls EnsureInitialized on the layer's source. It then reads or changes the entry in Entries,
 * and setters finish by calling one helper with this collection and the affected index or value.
 * New pins take their display mode, settings and flags from the layer at the moment they are
 * added. The flags are stored on IconPinDisplaySet members under other names, and Add sets the
 * mapping that every getter and setter follows.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy
{
    public class ClusterableIconPinCollection : IIndexedCollection
    {
        private ClusterableIconPinLayer _layer;
        /// <summary>
        /// One entry per pin, in the order added; positions here are the indexes every public
        /// method takes, and they shift down after Remove.
        /// </summary>
        private List<IconPinDisplaySet> _items;

        internal ClusterableIconPinLayer Layer
        {
            get { return _layer; }
            private set { _layer = value; }
        }
        internal List<IconPinDisplaySet> Entries
        {
            get { return _items; }
            private set { _items = value; }
        }

        internal ClusterableIconPinCollection(ClusterableIconPinLayer layer)
		{
            Layer = layer;
            Entries = new List<IconPinDisplaySet>();
        }

        /// <summary>
        /// Returns the pin itself rather than its display set; an index outside 0 to Count-1 throws
        /// from the list indexer, as in every indexed method here.
        /// </summary>
        public IconPin this[int i] { get { return Entries[i].IconPinFeature; } }
        public int Count { get { return Entries.Count; } }

        public IconPinDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return Entries[index].GetModeSettings(displayMode);
        }
        public DisplayModeOption GetDisplayMode(int index)
        {
            return Entries[index].DisplayMode;
        }

        public void Add(IconPin pin)
        {
            // Called first in every accessor, getters included, so the source is set up before any
            // entry is read or changed.
            Layer.Source.EnsureInitialized();

            var displaySettings = Layer.MarkerDisplaySettings;
            var highlightDisplaySettings = Layer.MarkerHighlightDisplaySettings;
            // New entries always start in Normal mode; the layer's bool flags and int z-index are
            // read once here, so later layer changes reach existing entries only through
            // SetVisibleAll or SetZIndexAll.
            var item = new IconPinDisplaySet(pin, DisplayModeOption.Normal, displaySettings, highlightDisplaySettings);
            // Inspectable goes in IsOutlined, clickable in IsFilled, double-clickable in
            // IsClickable, draggable in IsVisible, layer visibility in IsDraggable, z-index in
            // Opacity and show-description in Active; the getters and setters below use the same
            // members.
            item.IsOutlined = Layer.MarkerInspectable;
            item.IsFilled = Layer.MarkerClickable;
            item.IsClickable = Layer.MarkerDoubleClickable;
            item.IsVisible = Layer.MarkerDraggable;
            item.IsDraggable = Layer.Visible;
            item.Opacity = Layer.ZIndex;
            item.Active = Layer.ShowMarkerDescription;

            // The entry is appended before the cluster helper runs, so the new pin sits at index
            // Count-1 when that helper is called.
            Entries.Add(item);

            IconPinCollectionExtensions.CreateIconPinCluster(this, item);
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, IconPinDisplaySettings displaySettings)
        {
            Layer.Source.EnsureInitialized();
            Entries[index].SetModeSettings(displayMode, displaySettings);
            IconPinCollectionExtensions.NotifyMemberChangedEvent(this, index, Entries[index]);
        }

        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            Layer.Source.EnsureInitialized();

			Entries[index].DisplayMode = displayMode;
            IconPinCollectionExtensions.NotifyMemberChangedEvent(this, index, Entries[index]);
        }
        public void SetDescription(int index, string description)
        {
            Layer.Source.EnsureInitialized();

            Entries[index].IconPinFeature.Description = description;
			IconPinCollectionExtensions.NotifyMemberChangedEvent(this, index, Entries[index]);
        }
        /// <summary>
        /// Replaces the description and both the Normal and Highlight settings, then sends a single
        /// change notice covering all three.
        /// </summary>
        public void SetOptions(int index, string description, IconPinDisplaySettings displaySettings, IconPinDisplaySettings highlightDisplaySettings)
        {
            Layer.Source.EnsureInitialized();

            Entries[index].IconPinFeature.Description = description;
            Entries[index].SetModeSettings(DisplayModeOption.Normal, displaySettings);
            Entries[index].SetModeSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
			IconPinCollectionExtensions.NotifyMemberChangedEvent(this, index, Entries[index]);
        }
        public void SetLocation(int index, double lat, double lng)
        {
            Layer.Source.EnsureInitialized();

            // The pin's own coordinates are updated before the helper receives the same latitude
            // and longitude.
            Entries[index].IconPinFeature.Lat = lat;
            Entries[index].IconPinFeature.Lng = lng;
            IconPinCollectionExtensions.SetIconPinCoordinates(this, index, lat, lng);
        }

        public void Remove(int index)
        {
            Layer.Source.EnsureInitialized();

            // RemoveAt shifts later entries down: removing index 1 of three moves the old index 2
            // to 1, and the helper receives the removed position.
            Entries.RemoveAt(index);
            IconPinCollectionExtensions.SetIconPinLevel(this, index);
        }
        public void RemoveAll()
        {
            Layer.Source.EnsureInitialized();

            Entries.Clear();
            IconPinCollectionExtensions.RefreshIconPinCollection(this);
        }

        public bool GetInspectable(int index)
        {
            Layer.Source.EnsureInitialized();

            return Entries[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Source.EnsureInitialized();
            Entries[index].IsOutlined = inspectable;
            IconPinCollectionExtensions.SetIconPinIndexFlag(this, index, inspectable);
        }
        public bool GetClickable(int index)
        {
            Layer.Source.EnsureInitialized();

            return Entries[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            Layer.Source.EnsureInitialized();
            Entries[index].IsFilled = clickable;
            IconPinCollectionExtensions.SetIconPinLabelFlag(this, index, clickable);
        }
        public bool GetDoubleClickable(int index)
        {
            Layer.Source.EnsureInitialized();

            return Entries[index].IsClickable;
        }
        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            Layer.Source.EnsureInitialized();

            // The double-clickable flag is kept in IsClickable and passed to SetIconPinVisibility
            // with the same index.
            Entries[index].IsClickable = doubleClickable;
            IconPinCollectionExtensions.SetIconPinVisibility(this, index, doubleClickable);
        }
        public bool GetVisible(int index)
        {
            Layer.Source.EnsureInitialized();

			return Entries[index].IsDraggable;	
        }
        internal void SetVisibleAll(bool value)
        {
            this.Layer.Source.EnsureInitialized();
            // Sets every entry's IsDraggable, which holds visibility, then calls the helper once
            // with the value rather than once per index; with no entries only that call remains.
            for (int i = 0; i < Entries.Count; i++)
            {
                Entries[i].IsDraggable = value;
            }

            IconPinCollectionExtensions.SetIconPinBool(this, value);
        }
        public int GetZIndex(int index)
        {
            Layer.Source.EnsureInitialized();

            return Entries[index].Opacity;
        }
        public void SetZIndex(int index, int zIndex)
        {
            Layer.Source.EnsureInitialized();

            Entries[index].Opacity = zIndex;
            IconPinCollectionExtensions.SetIconPinIntPair(this, index, zIndex);
        }
        internal void SetZIndexAll(int value)
        {
            // Like SetVisibleAll, writes the z-index into every entry's Opacity and then makes one
            // SetIconPinIndex call.
            this.Layer.Source.EnsureInitialized();
            for (int i = 0; i < Entries.Count; i++)
            {
                Entries[i].Opacity = value;
            }

            IconPinCollectionExtensions.SetIconPinIndex(this, value);
        }
        public bool GetDraggable(int index)
        {
            Layer.Source.EnsureInitialized();

			return Entries[index].IsVisible;	
        }

        public void SetDraggable(int index, bool draggable)
        {
            Layer.Source.EnsureInitialized();
            Entries[index].IsVisible = draggable;
            IconPinCollectionExtensions.SetIconPinIndexState(this, index, draggable);
        }
        public bool GetShowDescription(int index)
        {
            Layer.Source.EnsureInitialized();

			return Entries[index].Active;	
        }
        public void SetShowDescription(int index, bool showDescription)
        {
            Layer.Source.EnsureInitialized();

            // Show-description is stored in Active and passed with its index to
            // SetIconPinSelection.
            Entries[index].Active = showDescription;
            IconPinCollectionExtensions.SetIconPinSelection(this, index, showDescription);
        }
    }
}
