/*
 * Holds the text pins of one layer as a list of display sets, each wrapping a pin with its normal
 * and highlight settings, its display mode and its per-pin flags. A pin's position in that list is
 * the index shared with the map script. Every setter writes the new value into the entry first and
 * then sends it on through a TextPinExtensions call with that same index. Almost every member
 * first calls the owner's EnsureInitialized; the indexer, Count and the display-mode and
 * display-settings getters skip it.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy
{
    /// <summary>
    /// Valid indexes run from 0 to Count - 1; any other index makes the underlying list throw
    /// ArgumentOutOfRangeException before anything is sent.
    /// </summary>
    public class TextPinCollection : IIndexedCollection
    {
        private TextPinLayer _layer;
        /// <summary>
        /// Order matters because list position is the index passed to every extension call: Add
        /// appends at the old Count, and Remove shifts later entries down by one.
        /// </summary>
        private List<TextPinDisplaySet> _pinHolders;

        internal TextPinLayer Layer { get => _layer; private set => _layer = value; }
        internal List<TextPinDisplaySet> Entries { get => _pinHolders; private set => _pinHolders = value; }

        internal TextPinCollection(TextPinLayer layer)
        {
            Layer = layer;
            Entries = new List<TextPinDisplaySet>();
        }

        public TextPin this[int i]
        {
            get
            {
                return Entries[i].TextPinFeature;
            }
        }

        public int Count
        {
            get
            {
                return Entries.Count;
            }
        }



        public TextPinDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return Entries[index].GetModeSettings(displayMode);
        }

        public DisplayModeOption GetDisplayMode(int index)
        {
            return Entries[index].DisplayMode;
        }

        public void Add(TextPin pin, DisplayModeOption displayMode, TextPinDisplaySettings displaySettings,
            TextPinDisplaySettings highlightDisplaySettings)
        {
            Layer.Owner.EnsureInitialized();

            // The new entry starts with the layer's current flags. Field names pair with flags as
            // follows: IsOutlined holds inspectable, IsFilled clickable, IsClickable
            // double-clickable, IsVisible draggable, IsDraggable visible, Opacity the z-index and
            // Active show-description. The getters below read the same pairing.
            TextPinDisplaySet pinHolder = new TextPinDisplaySet(pin, displayMode, displaySettings, highlightDisplaySettings);
            pinHolder.IsOutlined = Layer.MarkerInspectable;
            pinHolder.IsFilled = Layer.MarkerClickable;
            pinHolder.IsClickable = Layer.MarkerDoubleClickable;
            pinHolder.IsVisible = Layer.MarkerDraggable;
            pinHolder.IsDraggable = Layer.Visible;
            pinHolder.Opacity = Layer.ZIndex;
            pinHolder.Active = Layer.ShowMarkerDescription;


            // The entry is appended only after all its flags are set, so the added event carries
            // the complete entry. With three pins already present, the new pin gets index 3.
            Entries.Add(pinHolder);
            this.SendAddedEvent(pinHolder);
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, TextPinDisplaySettings displaySettings)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].SetModeSettings(displayMode, displaySettings);
            TextPinExtensions.SendTextPinState(this, index, Entries[index]);
        }

        public void SetDescription(int index, string description)
        {
            Layer.Owner.EnsureInitialized();

            Entries[index].TextPinFeature.Description = description;

            // Only the pin's description changes, but the whole entry state at this index is sent
            // again.
            TextPinExtensions.SendTextPinState(this, index, Entries[index]);
        }

        public void SetText(int index, string text)
        {
            Layer.Owner.EnsureInitialized();

            this.Entries[index].TextPinFeature.Text = text;

            TextPinExtensions.SendTextPinState(this, index, Entries[index]);
        }

        public void SetOptions(int index, string text, string description, TextPinDisplaySettings displaySettings,
            TextPinDisplaySettings highlightDisplaySettings)
        {
            Layer.Owner.EnsureInitialized();
            // Both mode settings, the text and the description are replaced in this entry. The
            // state is sent once, after all of them are stored.
            Entries[index].SetModeSettings(DisplayModeOption.Normal, displaySettings);
            Entries[index].SetModeSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            Entries[index].TextPinFeature.Text = text;
            Entries[index].TextPinFeature.Description = description;
            TextPinExtensions.SendTextPinState(this, index, Entries[index]);
        }

        public void RemoveAll()
        {
            Layer.Owner.EnsureInitialized();

            Entries.Clear();
            TextPinExtensions.ResetTextPins(this);
        }

        public void Remove(int index)
        {
            Layer.Owner.EnsureInitialized();

            // After RemoveAt, every later entry moves down one place. For example, removing index
            // 1 of four pins turns old index 3 into 2. SetTextPinIndex receives the removed
            // position.
            Entries.RemoveAt(index);
            TextPinExtensions.SetTextPinIndex(this, index);
        }

        public bool GetInspectable(int index)
        {
            Layer.Owner.EnsureInitialized();

            return Entries[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Owner.EnsureInitialized();

            Entries[index].IsOutlined = inspectable;
            TextPinExtensions.SetTextPinFlag(this, index, inspectable);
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
            TextPinExtensions.SetTextPinEnabled(this, index, clickable);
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
            TextPinExtensions.SetTextPinDraggable(this, index, doubleClickable);
        }

        public bool GetVisible(int index)
        {
            Layer.Owner.EnsureInitialized();

            // Visibility lives in IsDraggable, which Add filled from Layer.Visible.
            return Entries[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsDraggable = visible;
            TextPinExtensions.SetTextPinVisible(this, index, visible);
        }

        public int GetZIndex(int index)
        {
            Layer.Owner.EnsureInitialized();

            // The z-index is kept in the Opacity field and set from Layer.ZIndex when the pin is
            // added.
            return Entries[index].Opacity;
        }

        public void SetZIndex(int index, int zIndex)
        {
            Layer.Owner.EnsureInitialized();

            Entries[index].Opacity = zIndex;
            TextPinExtensions.SetTextPinOrder(this, index, zIndex);
        }

        public bool GetDraggable(int index)
        {
            Layer.Owner.EnsureInitialized();

            // The draggable flag lives in IsVisible, which Add filled from Layer.MarkerDraggable.
            return Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            Layer.Owner.EnsureInitialized();

            Entries[index].IsVisible = draggable;
            TextPinExtensions.SetTextPinClickable(this, index, draggable);
        }

        public bool GetShowDescription(int index)
        {
            Layer.Owner.EnsureInitialized();
            // Show-description is kept in Active, which Add took from Layer.ShowMarkerDescription.
            return Entries[index].Active;
        }
        public void SetShowDescription(int index, bool showDescription)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].Active = showDescription;
            TextPinExtensions.SetTextPinOpacityFlag(this, index, showDescription);
        }
    }
}
