/*
 * Keeps one display set per pin for a single layer and addresses every pin by its position in that
 * list. The readers pull values straight from the stored set. Most members first call the layer
 * owner's VerifyWaitingMode. Each setter then updates the stored set and passes the change to a
 * matching IconPinExtensions helper, along with the collection and the index. Removing a pin
 * shifts every later index down by one.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy
{
    public class IconPinCollection : IIndexedCollection
    {
        private IconPinLayer _featureLayer;
        /// <summary>
        /// List position is the pin index used by every member and sent to the view helpers, so the
        /// two must stay in the same order.
        /// </summary>
        private List<IconPinDisplaySet> _items;
        internal IconPinLayer Layer { get { return _featureLayer; } private set { _featureLayer = value; } }
        internal List<IconPinDisplaySet> Pins { get { return _items; } private set { _items = value; } }

        internal IconPinCollection(IconPinLayer featureLayer)
        {
            Layer = featureLayer;
            Pins = new List<IconPinDisplaySet>();
        }

        /// <summary>
        /// Returns the pin feature, not its display set; an index outside 0..Count-1 throws from
        /// the List indexer.
        /// </summary>
        public IconPin this[int i]
        {
            get { return Pins[i].IconPinFeature; }
        }

        public int Count
        {
            get { return this.Pins.Count; }
        }

        /// <summary>
        /// Reads the stored settings for the requested mode without calling VerifyWaitingMode or
        /// notifying the view.
        /// </summary>
        public IconPinDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return Pins[index].GetModeSettings(displayMode);
        }

        public DisplayModeOption GetDisplayMode(int index)
        {
            return Pins[index].DisplayMode;
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, IconPinDisplaySettings displaySettings)
        {
            // Runs before the list is touched, so this check happens even when the index later
            // turns out to be out of range.
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.SetModeSettings(displayMode, displaySettings);
            // Sends the whole display set, so the view receives both mode settings and the current
            // mode, not only the changed one.
            IconPinExtensions.SendIconPinState(this, index, pair);
        }

        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.DisplayMode = displayMode;
            IconPinExtensions.SendIconPinState(this, index, pair);
        }

        public void SetDescription(int index, string description)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.IconPinFeature.Description = description;
            IconPinExtensions.SendIconPinState(this, index, pair);
        }

        public void SetOptions(int index, string description, IconPinDisplaySettings displaySettings, IconPinDisplaySettings highlightDisplaySettings)
        {
            // Sets the description and both mode settings, then makes a single SendIconPinState
            // call instead of three.
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.IconPinFeature.Description = description;
            pair.SetModeSettings(DisplayModeOption.Normal, displaySettings);
            pair.SetModeSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            IconPinExtensions.SendIconPinState(this, index, pair);
        }

        public void SetLocation(int index, double lat, double lng)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.IconPinFeature.Lat = lat;
            pair.IconPinFeature.Lng = lng;
            // Only the coordinates go to the view through SetIconPinAnchor; the display state is
            // not resent.
            IconPinExtensions.SetIconPinAnchor(this, index, lat, lng);
        }

        public void RemoveAll()
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinExtensions.ResetIconPins(this);
            Pins.Clear();
        }

        public void Remove(int index)
        {
            this.Layer.Owner.EnsureInitialized();
            // The view is told before RemoveAt, while the index still names this pin. With five
            // pins, removing index 2 leaves Count 4, and the old index 3 becomes 2.
            IconPinExtensions.SetIconPinIndex(this, index);
            Pins.RemoveAt(index);
        }

        public bool GetInspectable(int index)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            // Returns the stored IsOutlined flag and sends nothing to the view.
            return pair.IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.IsOutlined = inspectable;
            // The stored flag and the SetIconPinFlag call take the same value, so a later
            // GetInspectable returns what was sent.
            IconPinExtensions.SetIconPinFlag(this, index, inspectable);
        }

        public bool GetClickable(int index)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            return pair.IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.IsFilled = clickable;
            // Stores the value in IsFilled, which GetClickable reads, and passes it on through
            // SetIconPinEnabled.
            IconPinExtensions.SetIconPinEnabled(this, index, clickable);
        }

        public bool GetDoubleClickable(int index)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            return pair.IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.IsClickable = doubleClickable;
            // Stores the value in IsClickable, which GetDoubleClickable reads, and passes it on
            // through SetIconPinVisible.
            IconPinExtensions.SetIconPinVisible(this, index, doubleClickable);
        }

        public bool GetVisible(int index)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            return pair.IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            this.Layer.Owner.EnsureInitialized();
            Pins[index].IsDraggable = visible;
            IconPinExtensions.SetIconPinOpacityFlag(this, index, visible);
        }

        public int GetZIndex(int index)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            // The value returned here is the stored Opacity.
            return pair.Opacity;
        }

        public void SetZIndex(int index, int zIndex)
        {
            this.Layer.Owner.EnsureInitialized();
            Pins[index].Opacity = zIndex;
            IconPinExtensions.SetIconPinOrder(this, index, zIndex);
        }

        public bool GetDraggable(int index)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            return pair.IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            pair.IsVisible = draggable;
            // Stores the value in IsVisible, which GetDraggable reads, and passes it on through
            // SetIconPinClickable.
            IconPinExtensions.SetIconPinClickable(this, index, draggable);
        }

        public bool GetShowDescription(int index)
        {
            this.Layer.Owner.EnsureInitialized();
            IconPinDisplaySet pair = Pins[index];
            // Returns the stored Active flag; nothing in this collection sets it.
            return pair.Active;
        }

        public void SetShowDescription(int index, bool showDescription)
        {
            this.Layer.Owner.EnsureInitialized();
            Pins[index].Active = showDescription;
            IconPinExtensions.SetIconPinDraggable(this, index, showDescription);
        }
    }
}
