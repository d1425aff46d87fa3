/*
 * Keeps an ordered list of character pin entries and passes every change on to the map through
 * CharPinCollectionExtensions calls. Each entry pairs a pin with its per-mode display settings and
 * its interaction flags. A pin's position in the list is the index used on the map side, so each
 * mutator updates the entry and then forwards that same index. Every operation except the indexer,
 * Count, GetDisplaySettings and GetDisplayMode first has the layer's owner throw if inspection is
 * active. New entries take their starting flags from the owning layer.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy
{
    public class CharPinCollection : IIndexedCollection
    {
        /// <summary>
        /// The layer whose owner guards every edit and whose current flags seed each new entry.
        /// </summary>
        private CharPinLayer charPinLayer;
        /// <summary>
        /// Kept in the same order as the pins on the map, so list positions and map indexes must
        /// stay aligned.
        /// </summary>
        private List<CharPinDisplaySet> charPinMarkerFeatureList;

        internal CharPinLayer Layer
        {
            get { return charPinLayer; }
            private set { charPinLayer = value; }
        }

        internal List<CharPinDisplaySet> Entries
        {
            get { return charPinMarkerFeatureList; }
            private set { charPinMarkerFeatureList = value; }
        }

        /// <summary>
        /// Starts empty, and the layer is fixed for the collection's lifetime because the setters
        /// are private.
        /// </summary>
        internal CharPinCollection(CharPinLayer charPinLayer)
        {
            Layer = charPinLayer;
            Entries = new List<CharPinDisplaySet>();
        }

        /// <summary>
        /// Returns the pin itself, not its settings. An index outside 0..Count-1 throws from the
        /// list.
        /// </summary>
        public CharPin this[int i]
        {
            get { return Entries[i].CharPinFeature; }
        }

        public int Count
        {
            get { return Entries.Count; }
        }

        /// <summary>
        /// Reads the stored settings for the given mode without notifying the map or checking the
        /// inspection state.
        /// </summary>
        public CharPinDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return Entries[index].GetModeSettings(displayMode);
        }

        public DisplayModeOption GetDisplayMode(int index)
        {
            return Entries[index].DisplayMode;
        }

        /// <summary>
        /// The new pin's index is the old Count: adding to an empty collection gives index 0.
        /// </summary>
        public void Add(CharPin charPin, DisplayModeOption displayMode, CharPinDisplaySettings displaySettings, CharPinDisplaySettings highlightDisplaySettings)
        {
            Layer.Owner.EnsureInitialized();
            // Flags are copied from the layer at this moment, so later changes to the layer do not
            // reach pins that already exist.
            CharPinDisplaySet entry = new CharPinDisplaySet(charPin, displayMode, displaySettings, highlightDisplaySettings)
            {
                IsOutlined = Layer.MarkerInspectable,
                IsFilled = Layer.MarkerClickable,
                IsClickable = Layer.MarkerDoubleClickable,
                IsVisible = Layer.MarkerDraggable,
                IsDraggable = Layer.Visible,
                Opacity = Layer.ZIndex,
                Active = Layer.ShowMarkerDescription
            };
            // The map is told about the pin before the entry is appended, so its index equals
            // Entries.Count at the time of the call.
            CharPinCollectionExtensions.AddCharPin(this, entry);
            Entries.Add(entry);
        }

        /// <summary>
        /// Changes only the requested mode's settings, then resends the whole entry so the map
        /// redraws it.
        /// </summary>
        public void SetDisplaySettings(int index, DisplayModeOption displayMode, CharPinDisplaySettings displaySettings)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].SetModeSettings(displayMode, displaySettings);
            CharPinCollectionExtensions.UpdateCharPin(this, index, Entries[index]);
        }

        public void SetDescription(int index, string description)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].CharPinFeature.Description = description;
            CharPinCollectionExtensions.UpdateCharPin(this, index, Entries[index]);
        }

        public void SetText(int index, string text)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].CharPinFeature.Text = text;
            CharPinCollectionExtensions.UpdateCharPin(this, index, Entries[index]);
        }

        /// <summary>
        /// Applies text, description and both mode settings together and sends one update instead
        /// of three.
        /// </summary>
        public void SetOptions(int index, string text, string description, CharPinDisplaySettings displaySettings, CharPinDisplaySettings highlightDisplaySettings)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].CharPinFeature.Text = text;
            Entries[index].CharPinFeature.Description = description;
            // The plain settings go to Normal and the highlight settings go to Highlight.
            Entries[index].SetModeSettings(DisplayModeOption.Normal , displaySettings);
            Entries[index].SetModeSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            CharPinCollectionExtensions.UpdateCharPin(this, index, Entries[index]);
        }

        /// <summary>
        /// Sends only the new position rather than the whole entry.
        /// </summary>
        public void SetLocation(int index, double lat, double lng)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].CharPinFeature.Lat = lat;
            Entries[index].CharPinFeature.Lng = lng;
            CharPinCollectionExtensions.SetPinPosition(this, index, lat, lng);
        }

        /// <summary>
        /// The map is told first while the index still points to this entry. Afterwards, every
        /// later entry shifts down by one, so an entry at index 3 becomes index 2.
        /// </summary>
        public void Remove(int index)
        {
            Layer.Owner.EnsureInitialized();
            CharPinCollectionExtensions.RemovePin(this, index);
            Entries.RemoveAt(index);
        }

        /// <summary>
        /// Clears the map before the list, so both end up empty.
        /// </summary>
        public void RemoveAll()
        {
            Layer.Owner.EnsureInitialized();
            CharPinCollectionExtensions.ClearPins(this);
            Entries.Clear();
        }

        /// <summary>
        /// Returns the flag that Add seeded from the layer's MarkerInspectable value.
        /// </summary>
        public bool GetInspectable(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsOutlined = inspectable;
            CharPinCollectionExtensions.SetPinState(this, index, inspectable);
        }

        public bool GetClickable(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsFilled = clickable;
            CharPinCollectionExtensions.SetPinEnabled(this, index, clickable);
        }

        public bool GetDoubleClickable(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsClickable = doubleClickable;
            CharPinCollectionExtensions.SetPinDraggable(this, index, doubleClickable);
        }

        public bool GetVisible(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsDraggable = visible;
            CharPinCollectionExtensions.SetPinVisible(this, index, visible);
        }

        /// <summary>
        /// Returns the value that Add seeded from the layer's ZIndex, or the last value passed to
        /// SetZIndex.
        /// </summary>
        public int GetZIndex(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].Opacity;
        }

        /// <summary>
        /// Stores the value on the entry before forwarding it, so GetZIndex matches what was sent.
        /// </summary>
        public void SetZIndex(int index, int zIndex)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].Opacity =  zIndex;
            CharPinCollectionExtensions.SetPinZIndex(this, index, zIndex);
        }

        public bool GetDraggable(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsVisible = draggable;
            CharPinCollectionExtensions.SetPinSelected(this, index, draggable);
        }

        public bool GetShowDescription(int index)
        {
            Layer.Owner.EnsureInitialized();
            return Entries[index].Active;
        }

        /// <summary>
        /// Stores the value that GetShowDescription reads back, then forwards it to the map.
        /// </summary>
        public void SetShowDescription(int index, bool showDescription)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].Active = showDescription;
            CharPinCollectionExtensions.SetPinClickable(this, index, showDescription);
        }
    }
}
