/*
 * Keeps an ordered list of pin style records for a clusterable pin layer, one record per pin, and
 * reports every change to ClusterablePin4CollectionExtensions. Add copies the layer's current defaults into
 * a new record. Each setter writes one field of one record, then sends a notice with that index.
 * The SetAll methods write every record and send a single notice for the whole collection. All
 * mutators and most getters first call Layer.Owner.EnsureInitialized, so the owner must be able to
 * initialize before they run.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Markers.Pins;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections {

    public class ClusterablePin4Collection : IIndexedCollection {

        private ClusterablePin4Layer _layer;
        /// <summary>
        /// Records are kept in insertion order, and a pin's position in this list is the index
        /// every accessor takes.
        /// </summary>
        private List<Pin4FeatureStyle> _markerDispComs;
        internal ClusterablePin4Layer Layer {
            get { return _layer; }
            private set { _layer = value; }
        }
        internal List<Pin4FeatureStyle> PinItems {
            get { return _markerDispComs; }
            private set { _markerDispComs = value; }
        }
        internal ClusterablePin4Collection(ClusterablePin4Layer layer) {
            this.Layer = layer;
            this.PinItems = new List<Pin4FeatureStyle>();
        }
        /// <summary>
        /// Reads without calling EnsureInitialized; an index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException from the list.
        /// </summary>
        public Pin4 this[int i] {
            get { return PinItems[i].Pin; }
        }
        public int Count {
            get { return PinItems.Count; }
        }
        public Pin4DisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode) {
            return PinItems[index].GetPinSettings(displayMode);
        }
        public DisplayModeOption GetDisplayMode(int index) {
            return PinItems[index].DisplayMode;
        }
        public void Add(Pin4 pin) {
            Layer.Owner.EnsureInitialized();
            // The pin starts in Normal mode, and both its normal and highlight settings come from
            // the layer's current values.
            Pin4DisplaySettings normalDs = Layer.MarkerDisplaySettings, highlightDs = Layer.MarkerHighlightDisplaySettings;
            // The layer's defaults go into fields with different names: IsOutlined holds
            // inspectable, IsFilled clickable, IsClickable double-clickable, IsVisible draggable,
            // IsDraggable visible, Opacity z-index and Active show-description; the getters and
            // setters below use the same mapping.
            Pin4FeatureStyle dispCtr = new Pin4FeatureStyle(pin, DisplayModeOption.Normal, normalDs, highlightDs) {
                IsOutlined = Layer.MarkerInspectable,
                IsFilled = Layer.MarkerClickable,
                IsClickable = Layer.MarkerDoubleClickable,
                IsVisible = Layer.MarkerDraggable,
                IsDraggable = Layer.Visible,
                Opacity = Layer.ZIndex,
                Active = Layer.ShowMarkerDescription,
            };
            // The notice runs before the record joins the list, so Count still equals the new
            // pin's index; with 3 pins it is notified while Count is 3 and is then stored at index
            // 3.
            ClusterablePin4CollectionExtensions.NotifyPinAdded(this, dispCtr);
            PinItems.Add(dispCtr);
        }
        /// <summary>
        /// Works like the one-argument Add, except that the caller picks the mode and both
        /// settings; the flags and z-index still come from the layer.
        /// </summary>
        public void Add(Pin4 pin, DisplayModeOption displayMode, Pin4DisplaySettings displaySettings, Pin4DisplaySettings highlightDisplaySettings) {
            Layer.Owner.EnsureInitialized();
            Pin4FeatureStyle dispCtr = new Pin4FeatureStyle(pin, displayMode, displaySettings, highlightDisplaySettings) {
                IsOutlined = Layer.MarkerInspectable,
                IsFilled = Layer.MarkerClickable,
                IsClickable = Layer.MarkerDoubleClickable,
                IsVisible = Layer.MarkerDraggable,
                IsDraggable = Layer.Visible,
                Opacity = Layer.ZIndex,
                Active = Layer.ShowMarkerDescription,
            };
            ClusterablePin4CollectionExtensions.NotifyPinAdded(this, dispCtr);
            PinItems.Add(dispCtr);
        }
        public void SetDisplaySettings(int index, DisplayModeOption displayMode, Pin4DisplaySettings displaySettings) {
            Layer.Owner.EnsureInitialized();
            // Replaces the settings for the given mode only; the label is always re-rendered,
            // whichever mode is current.
            PinItems[index].SetPinSettings(displayMode, displaySettings);
            ClusterablePin4CollectionExtensions.RenderPinLabel(this, index, PinItems[index]);
        }
        public void SetText(int index, string text) {
            Layer.Owner.EnsureInitialized();
            // The text is set on the pin object itself, which the indexer also returns, so callers
            // holding that pin see the change.
            PinItems[index].Pin.Text = text;
            ClusterablePin4CollectionExtensions.RenderPinLabel(this, index, PinItems[index]);
        }
        public void Remove(int index) {
            Layer.Owner.EnsureInitialized();
            ClusterablePin4CollectionExtensions.NotifyPinRemoved(this, index);
            PinItems.RemoveAt(index);
        }
        public void RemoveAll() {
            Layer.Owner.EnsureInitialized();
            // The notice is sent before Clear, so the items are still listed while it runs.
            ClusterablePin4CollectionExtensions.NotifyCollectionCleared(this);
            PinItems.Clear();
        }
        public bool GetInspectable(int index) {
            Layer.Owner.EnsureInitialized();
            return PinItems[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Owner.EnsureInitialized();
            PinItems[index].IsOutlined = inspectable;
            ClusterablePin4CollectionExtensions.NotifyPinStateChanged(this, index, inspectable);
        }
        public bool GetClickable(int index) {
            Layer.Owner.EnsureInitialized();
            return PinItems[index].IsFilled;
        }
        public void SetClickable(int index, bool clickable) {
            Layer.Owner.EnsureInitialized();
            // The clickable flag is stored in IsFilled; the notice receives the index and the new
            // flag.
            PinItems[index].IsFilled = clickable;
            ClusterablePin4CollectionExtensions.NotifyPinVisibilityChanged(this, index, clickable);
        }
        public bool GetDoubleClickable(int index) {
            Layer.Owner.EnsureInitialized();
            return PinItems[index].IsClickable;
        }
        public void SetDoubleClickable(int index, bool doubleClickable) {
            Layer.Owner.EnsureInitialized();
            // The double-clickable flag is stored in IsClickable.
            PinItems[index].IsClickable = doubleClickable;
            ClusterablePin4CollectionExtensions.NotifyPinSelectionChanged(this, index, doubleClickable);
        }
        public bool GetVisible(int index) {
            Layer.Owner.EnsureInitialized();
            return PinItems[index].IsDraggable;
        }
        public void SetVisible(int index, bool visible) {
            Layer.Owner.EnsureInitialized();
            // Visibility is stored in IsDraggable.
            PinItems[index].IsDraggable = visible;
            ClusterablePin4CollectionExtensions.NotifyPinEnabledChanged(this, index, visible);
        }
        internal void SetAllVisible(bool value) {
            this.Layer.Owner.EnsureInitialized();
            // Writes every record and then sends one collection-wide notice, not one per pin; an
            // empty list still sends the notice.
            foreach (Pin4FeatureStyle dispCom in this.PinItems)
                dispCom.IsDraggable = value;
            ClusterablePin4CollectionExtensions.NotifyCollectionToggled(this, value);
        }
        public int GetZIndex(int index) {
            Layer.Owner.EnsureInitialized();
            return PinItems[index].Opacity;
        }
        public void SetZIndex(int index, int zIndex) {
            Layer.Owner.EnsureInitialized();
            // The z-index is stored in the int field Opacity.
            PinItems[index].Opacity = zIndex;
            ClusterablePin4CollectionExtensions.NotifyPinValueChanged(this, index, zIndex);
        }
        internal void SetAllZIndex(int value) {
            this.Layer.Owner.EnsureInitialized();
            // Every record gets the same z-index, and only the shared value is passed to the
            // single notice.
            foreach (Pin4FeatureStyle dispCom in this.PinItems)
                dispCom.Opacity = value;
            ClusterablePin4CollectionExtensions.NotifyPinIndexChanged(this, value);
        }
        public bool GetDraggable(int index) {
            Layer.Owner.EnsureInitialized();
            return PinItems[index].IsVisible;
        }
        public void SetDraggable(int index, bool draggable) {
            Layer.Owner.EnsureInitialized();
            // The draggable flag is stored in IsVisible.
            PinItems[index].IsVisible = draggable;
            ClusterablePin4CollectionExtensions.NotifyPinDraggableChanged(this, index, draggable);
        }
        public bool GetShowDescription(int index) {
            Layer.Owner.EnsureInitialized();
            return PinItems[index].Active;
        }
        public void SetShowDescription(int index, bool showDescription) {
            Layer.Owner.EnsureInitialized();
            // The show-description flag is stored in Active.
            PinItems[index].Active = showDescription;
            ClusterablePin4CollectionExtensions.NotifyPinClickableChanged(this, index, showDescription);
        }
    }
}
