/*
 * Keeps an ordered list of per-pin style entries for one Pin4Layer and exposes them by position.
 * Every write first calls Layer.Context.Poll, then changes the entry, then calls a
 * PinFourExtensions method with the collection and index so the layer learns of the change. The
 * list order is the public index, so every index a caller holds depends on earlier removals.
 */
namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections
{
    using System.Collections.Generic;
    using DisplaySettings;
    using DisplaySettings.Markers.Pins;
    using FeatureLayers.MarkerLayers.PinLayers;
    using Features.Markers.Pins;

    public class Pin4Collection : IIndexedCollection
    {
        /// <summary>
        /// The layer whose Context is polled before each write and most reads. It is set once, by
        /// the constructor.
        /// </summary>
        Pin4Layer _owner;
        internal Pin4Layer Layer
        {
            get { return _owner; }
            private set { _owner = value; }
        }

        /// <summary>
        /// Each entry pairs a Pin with its display state for each mode. The list position is the
        /// index used by every method here.
        /// </summary>
        List<Pin4FeatureStyle> _features;
        internal List<Pin4FeatureStyle> Entries
        {
            get { return _features; }
            private set { _features = value; }
        }

        #region Constructors
        /// <summary>
        /// The collection starts empty. Only code in this assembly can create one, and it must pass
        /// the layer that owns it.
        /// </summary>
        internal Pin4Collection(Pin4Layer owner)
        {
            this.Layer = owner;
            this.Entries = new List<Pin4FeatureStyle>();
        }
        #endregion

        #region Public Methods

        #region Item
        /// <summary>
        /// Neither the indexer nor Count polls the context. An index outside 0 to Count - 1 throws
        /// ArgumentOutOfRangeException from List.
        /// </summary>
        public Pin4 this[int index] => Entries[index].Pin;
        #endregion

        public int Count => Entries.Count;

        public Pin4DisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode) => Entries[index].GetPinSettings(displayMode);

        public DisplayModeOption GetDisplayMode(int index) => ((DisplayStateBase)Entries[index]).DisplayMode;

        /// <summary>
        /// Poll runs before the write, so the state check comes before any change. UpdatePin4Marker
        /// is given the whole entry, not only the changed settings.
        /// </summary>
        public void SetDisplaySettings(int index, DisplayModeOption displayMode, Pin4DisplaySettings displaySettings)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].SetPinSettings(displayMode, displaySettings);

            PinFourExtensions.UpdatePin4Marker(this, index, Entries[index]);
        }

        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].DisplayMode = displayMode;

            PinFourExtensions.UpdatePin4Marker(this, index, Entries[index]);
        }

        public void SetDescription(int index, string description)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].Pin.Description = description;

            PinFourExtensions.UpdatePin4Marker(this, index, Entries[index]);
        }

        /// <summary>
        /// All four values are written before one UpdatePin4Marker call, so the layer gets one
        /// update instead of four. displaySettings is stored for Drawing mode and
        /// highlightDisplaySettings for Hover mode.
        /// </summary>
        public void SetOptions(
            int index
            , string text
            , string description
            , Pin4DisplaySettings displaySettings
            , Pin4DisplaySettings highlightDisplaySettings)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].Pin.Description = description;
            Entries[index].SetPinSettings(DisplayModeOption.Normal, displaySettings);
            Entries[index].SetPinSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            Entries[index].Pin.Text = text;

            PinFourExtensions.UpdatePin4Marker(this, index, Entries[index]);
        }

        /// <summary>
        /// Only the new coordinates are sent, through NotifyPin4Position, instead of the full
        /// entry.
        /// </summary>
        public void SetLocation(int index, double lat, double lng)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].Pin.Lat = lat;
            Entries[index].Pin.Lng = lng;

            PinFourExtensions.NotifyPin4Position(this, index, lat, lng);
        }

        /// <summary>
        /// The notification runs after RemoveAt and carries the old index. Later pins shift down by
        /// one, so with four pins, removing index 1 moves the former pins 2 and 3 to indexes 1 and
        /// 2.
        /// </summary>
        public void Remove(int index)
        {
            Layer.Context.EnsureInitialized();

            Entries.RemoveAt(index);

            PinFourExtensions.NotifyPin4Removed(this, index);
        }

        /// <summary>
        /// One cleared notification replaces a removal notice for each pin.
        /// </summary>
        public void RemoveAll()
        {
            Layer.Context.EnsureInitialized();

            Entries.Clear();

            PinFourExtensions.NotifyPin4Cleared(this);
        }

        /// <summary>
        /// Unlike the indexer, these getters poll the context before reading.
        /// </summary>
        public bool GetInspectable(int index)
        {
            Layer.Context.EnsureInitialized();

            return ((DisplayStateBase)Entries[index]).IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Context.EnsureInitialized();
            Entries[index].IsOutlined = inspectable;
            PinFourExtensions.NotifyPin4Visibility(this, index, inspectable);
        }

        public bool GetClickable(int index)
        {
            Layer.Context.EnsureInitialized();

            return Entries[index].IsFilled;
        }

        /// <summary>
        /// The value is stored in the entry's IsFilled, which GetClickable reads back.
        /// NotifyPin4Selection receives the new value.
        /// </summary>
        public void SetClickable(int index, bool clickable)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].IsFilled = clickable;

            PinFourExtensions.NotifyPin4Selection(this, index, clickable);
        }

        public bool GetDoubleClickable(int index)
        {
            Layer.Context.EnsureInitialized();

            return Entries[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            Layer.Context.EnsureInitialized();
            Entries[index].IsClickable = doubleClickable;
            PinFourExtensions.NotifyPin4Enabled(this, index, doubleClickable);
        }

        public bool GetVisible(int index)
        {
            Layer.Context.EnsureInitialized();

            return Entries[index].IsDraggable;
        }

        /// <summary>
        /// The value is stored in IsDraggable, which GetVisible returns, and it is reported through
        /// NotifyPin4Highlight.
        /// </summary>
        public void SetVisible(int index, bool visible)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].IsDraggable = visible;

            PinFourExtensions.NotifyPin4Highlight(this, index, visible);
        }

        public int GetZIndex(int index)
        {
            Layer.Context.EnsureInitialized();

            return ((DisplayStateBase)Entries[index]).Opacity;
        }

        /// <summary>
        /// The value is stored in the entry's Opacity, which GetZIndex returns, and it is reported
        /// through NotifyPin4Count.
        /// </summary>
        public void SetZIndex(int index, int zIndex)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].Opacity = zIndex;

            PinFourExtensions.NotifyPin4Count(this, index, zIndex);
        }

        public bool GetDraggable(int index)
        {
            Layer.Context.EnsureInitialized();

            return Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            Layer.Context.EnsureInitialized();
            Entries[index].IsVisible = draggable;
            PinFourExtensions.NotifyPin4Focus(this, index, draggable);
        }

        public bool GetShowDescription(int index)
        {
            Layer.Context.EnsureInitialized();

            return Entries[index].Active;
        }

        /// <summary>
        /// The value is stored in Active, which GetShowDescription reads back, and it is reported
        /// through NotifyPin4Draggable.
        /// </summary>
        public void SetShowDescription(int index, bool showDescription)
        {
            Layer.Context.EnsureInitialized();

            Entries[index].Active = showDescription;
            
            PinFourExtensions.NotifyPin4Draggable(this, index, showDescription);
        }
        #endregion
    }
}
