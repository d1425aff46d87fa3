/*
 * Keeps the per-pin state records of one ClusterablePin2Layer in a list and gives callers access
 * to them by position. Every setter, and every getter except the display-settings ones, first
 * calls EnsureInitialized on the layer's host. It then reads or changes the record at the given
 * index, and setters pass the collection, index and new value to a CollectionNotifier method.
 * Indices are positions in Items, so a removal shifts every later pin. Several public options are
 * stored in differently named state fields, so each option's getter and setter must keep using the
 * same field.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Markers.Pins;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections
{
    public class ClusterablePin2Collection : IIndexedCollection
    {
        #region Fields

        /// <summary>
        /// Owning layer; its Host is readied before each access below.
        /// </summary>
        ClusterablePin2Layer _layer;

        /// <summary>
        /// One state record per pin, in the order callers index them; callers' indices are
        /// positions in this list.
        /// </summary>
        List<Pin2MarkerState> _items;

        #endregion

        #region Internal Properties

        internal ClusterablePin2Layer Layer
        {
            get => this._layer; private set => this._layer = value;
        }

        internal List<Pin2MarkerState> Items
        {
            get => this._items; private set => this._items = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty list; parentLayer is stored as given, and a null layer fails only
        /// later, when a method reaches Layer.Host.
        /// </summary>
        internal ClusterablePin2Collection(ClusterablePin2Layer parentLayer)
        {
            this.Layer = parentLayer;
            this.Items = new List<Pin2MarkerState>();
        }

        #endregion

        #region Methods
            
        /// <summary>
        /// Returns the record's Feature, not the record itself; an index outside 0..Count-1 throws
        /// from the list indexer without touching the host.
        /// </summary>
        public Pin2 this[int i]
        {
            get
            {
                return this.Items[i].Feature;
            }
        }

        public int Count
        {
            get
            {
                return this.Items.Count;
            }
        }

        /// <summary>
        /// Reads straight from the record for the requested mode and, unlike the other getters,
        /// does not ready the host first.
        /// </summary>
        public Pin2DisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return this.Items[index].GetDisplaySettings(displayMode);
        }

        public DisplayModeOption GetDisplayMode(int index)
        {
            return this.Items[index].DisplayMode;
        }

        /// <summary>
        /// The host is readied before the index is checked, so an out-of-range index still triggers
        /// initialization and then throws.
        /// </summary>
        public void SetDisplaySettings(int index, DisplayModeOption displayMode, Pin2DisplaySettings displaySettings)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].SetDisplaySettings(displayMode, displaySettings);
            CollectionNotifier.PublishItem(this, index, this.Items[index]);
        }

        public void SetText(int index, string text)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].Feature.Text = text;
            CollectionNotifier.PublishItem(this, index, this.Items[index]);
        }

        /// <summary>
        /// Later pins move down one place: with three pins, removing index 1 makes the former index
        /// 2 reachable at 1.
        /// </summary>
        public void Remove(int index)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items.RemoveAt(index);
            CollectionNotifier.DispatchInt(this, index);
        }

        /// <summary>
        /// Publishes even when the list was already empty.
        /// </summary>
        public void RemoveAll()
        {
            this.Layer.Host.EnsureInitialized();

            this.Items.Clear();
            CollectionNotifier.PublishNoArgs(this);
        }

        /// <summary>
        /// The inspectable option is stored in IsOutlined, the same field SetInspectable writes.
        /// </summary>
        public bool GetInspectable(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].IsOutlined = inspectable;
            CollectionNotifier.PublishIntAndFlag(this, index, inspectable);
        }

        /// <summary>
        /// Clickable is stored in IsFilled.
        /// </summary>
        public bool GetClickable(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].IsFilled = clickable;
            CollectionNotifier.DispatchIntAndFlag(this, index, clickable);
        }

        /// <summary>
        /// Double-clickable is stored in IsClickable.
        /// </summary>
        public bool GetDoubleClickable(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].IsClickable = doubleClickable;
            CollectionNotifier.RelayIntAndFlag(this, index, doubleClickable);
        }

        /// <summary>
        /// Visibility is stored in IsDraggable, the field SetAllVisible also writes.
        /// </summary>
        public bool GetVisible(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].IsDraggable = visible;
            CollectionNotifier.ForwardIntAndFlag(this, index, visible);
        }

        /// <summary>
        /// Writes every record, then sends one notification carrying only the flag, not one per
        /// index; an empty list still sends it.
        /// </summary>
        internal void SetAllVisible(bool visible)
        {
            this.Layer.Host.EnsureInitialized();

            foreach (var item in this.Items)
                item.IsDraggable = visible;

            CollectionNotifier.PublishFlag(this, visible);
        }

        /// <summary>
        /// The z-index is stored in the integer Opacity field, so values pass through unchanged in
        /// both directions.
        /// </summary>
        public int GetZIndex(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].Opacity;
        }

        public void SetZIndex(int index, int zIndex)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].Opacity = zIndex;
            CollectionNotifier.PublishTwoInts(this, index, zIndex);
        }

        /// <summary>
        /// Follows the same pattern as SetAllVisible: afterwards every record holds zIndex,
        /// announced by a single value-only call.
        /// </summary>
        internal void SetAllZIndex(int zIndex)
        {
            this.Layer.Host.EnsureInitialized();

            foreach (var item in this.Items)
                item.Opacity = zIndex;

            CollectionNotifier.PublishInt(this, zIndex);
        }

        /// <summary>
        /// Draggable is stored in IsVisible.
        /// </summary>
        public bool GetDraggable(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].IsVisible = draggable;
            CollectionNotifier.EmitIntAndFlag(this, index, draggable);
        }

        /// <summary>
        /// Show-description is stored in Active.
        /// </summary>
        public bool GetShowDescription(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].Active;
        }

        public void SetShowDescription(int index, bool showDescription)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].Active = showDescription;
            CollectionNotifier.PostIntAndFlag(this, index, showDescription);
        }
        #endregion
    }
}
