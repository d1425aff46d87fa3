/*
 * Keeps an ordered list of per-icon display state for one icon layer and passes every change on to
 * the map through the static IconCollectionExtensions helpers. Each changing member first calls
 * the map's CheckIsInUpdatingSession, then changes the local entry, then reports the change to the
 * map with the same index, so the list order and the map's order stay aligned. The named getters
 * also run the session check, so reads need an open session too. New icons take their interaction
 * flags, visibility, ZIndex and description setting from the layer. These values are stored in
 * IconDisplayState fields with other names, and each getter reads the same field that Add or its
 * setter wrote.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.FeatureLayers;

namespace Calvobex.GoogleMap.Features.Collections
{
    /// <summary>
    /// Represents a collection of icons.
    /// </summary>
    public class IconCollection : IIndexedCollection
    {
        #region Private Fields

        /// <summary>
        /// The owning layer supplies the defaults copied into new entries and, through its Map, the
        /// session check that every change and named read performs.
        /// </summary>
        private IconLayer _iconLayer;

        /// <summary>
        /// Entries are kept in insertion order, and a position in this list is the index passed to
        /// the map helpers, so the list must not be reordered without telling the map.
        /// </summary>
        private List<IconDisplayState> _icons;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the icon layer.
        /// </summary>
        internal IconLayer Layer
        {
            get { return _iconLayer; }
            private set { _iconLayer = value; }
        }

        /// <summary>
        /// Gets or sets the icon entries.
        /// </summary>
        internal List<IconDisplayState> Entries
        {
            get { return _icons; }
            private set { _icons = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the icon collection.
        /// </summary>
        /// <param name="iconLayer">The icon layer.</param>
        internal IconCollection(IconLayer iconLayer)
        {
            // The layer is stored as given with no null check, so a null layer makes every member
            // that reaches Layer.Map fail.
            Layer = iconLayer;
            Entries = new List<IconDisplayState>();
        }

        #endregion

        #region Methods

        #region Accessing Item Property

        /// <summary>
        /// Gets an icon at the specified index.
        /// </summary>
        /// <param name="i">An integer indicating the index of the icon.</param>
        public Icon this[int i]
        {
            // Returns the entry's Icon rather than its display state, and an index outside 0 to
            // Count - 1 throws from the list. Unlike the named getters, this read and Count do not
            // run the session check.
            get { return Entries[i].Icon; }
        }

        /// <summary>
        /// Gets an integer indicating the number of icons in the collection.
        /// </summary>
        public int Count
        {
            get { return Entries.Count; }
        }

        #endregion

        #region Accessing Setting Property

        /// <summary>
        /// Gets the icon display settings at the specified index.
        /// </summary>
        /// <param name="index">An integer indicating the index of the icon display settings.</param>
        /// <param name="displayMode">The display mode of the icon display settings.</param>
        public IconDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            // Delegates to the entry, which returns the settings stored for the requested mode.
            return Entries[index].GetSettings(displayMode);
        }

        /// <summary>
        /// Gets the display mode of the specified icon.
        /// </summary>
        /// <param name="index">An integer that specifies the index of the icon.</param>
        public DisplayModeOption GetDisplayMode(int index)
        {
            return Entries[index].DisplayMode;
        }

        #endregion

        #region Adding Items

        /// <summary>
        /// Adds an icon into the collection.
        /// </summary>
        /// <param name="icon">The icon to be added.</param>
        public void Add(Icon icon)
        {
            // Runs first, so the session rule is checked before the list or the map is touched.
            Layer.Map.EnsureInitialized();

            // The new icon starts in Normal mode and uses the layer's current normal and highlight
            // settings objects.
            var displaySettings = Layer.IconDisplaySettings;
            var highlightDisplaySettings = Layer.IconHighlightDisplaySettings;
            // Layer defaults go into fields with other names: inspectable into IsOutlined,
            // clickable into IsFilled, double-clickable into IsClickable, draggable into
            // IsVisible, layer visibility into IsDraggable, ZIndex into Opacity and description
            // display into Active. Every getter and setter below uses this same mapping, so any
            // change to it must be made everywhere at once. These are value copies taken at this
            // moment, so later changes to the layer's flags do not reach icons already added.
            var item = new IconDisplayState(icon, DisplayModeOption.Normal, displaySettings, highlightDisplaySettings)
            {
                IsOutlined = Layer.IconInspectable,
                IsFilled = Layer.IconClickable,
                IsClickable = Layer.IconDoubleClickable,
                IsVisible = Layer.IconDraggable,
                IsDraggable = Layer.Visible,
                Opacity = Layer.ZIndex,
                Active = Layer.ShowIconDescription
            };
            // The entry is appended before the map is told, so when AddIcon runs the new entry
            // sits at Count - 1, for example at index 0 for the first icon.
            Entries.Add(item);

            // Passes the collection and the finished entry, so the map receives the icon together
            // with all the values set above.
            IconCollectionExtensions.AddIcon(this, item);
        }

        /// <summary>
        /// Adds an icon with specified display mode and display settings into the collection.
        /// </summary>
        /// <param name="icon">The icon to be added.</param>
        /// <param name="displayMode">The display mode of icon.</param>
        /// <param name="displaySettings">The display settings of the icon.</param>
        /// <param name="highlightDisplaySettings">The display settings used when the icon is highlighted.</param>
        public void Add(Icon icon, DisplayModeOption displayMode, IconDisplaySettings displaySettings,
            IconDisplaySettings highlightDisplaySettings)
        {
            // Follows the same session rule and order as the default Add: the caller supplies the
            // mode and both settings, while the flags still come from the layer.
            Layer.Map.EnsureInitialized();

            // Uses the same field mapping as the other Add overload, and the two must be kept in
            // step.
            var item = new IconDisplayState(icon, displayMode, displaySettings, highlightDisplaySettings)
            {
                IsOutlined = Layer.IconInspectable,
                IsFilled = Layer.IconClickable,
                IsClickable = Layer.IconDoubleClickable,
                IsVisible = Layer.IconDraggable,
                IsDraggable = Layer.Visible,
                Opacity = Layer.ZIndex,
                Active = Layer.ShowIconDescription
            };
            Entries.Add(item);
            IconCollectionExtensions.AddIcon(this, item);
        }

        #endregion

        #region Setting Display Settings

        /// <summary>
        /// Sets the display settings at the specified index.
        /// </summary>
        /// <param name="index">The index of icon.</param>
        /// <param name="displayMode">The display mode.</param>
        /// <param name="displaySettings">The display settings to be applied.</param>
        public void SetDisplaySettings(int index, DisplayModeOption displayMode, IconDisplaySettings displaySettings)
        {
            Layer.Map.EnsureInitialized();

            // Only the settings for the named mode are replaced, and DisplayMode stays as it was.
            Entries[index].SetSettings(displayMode, displaySettings);

            // The whole entry is sent again after the change, so the map receives the entry's full
            // current state rather than a single field.
            IconCollectionExtensions.UpdateIcon(this, index, Entries[index]);
        }

        /// <summary>
        /// Sets the display mode.
        /// </summary>
        /// <param name="index">The index of icon.</param>
        /// <param name="displayMode">The display mode to be applied.</param>
        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            Layer.Map.EnsureInitialized();

            // Changing the mode changes which stored settings GetSettings returns. For example,
            // switching from Normal to Highlight makes the highlight settings given at Add apply.
            Entries[index].DisplayMode = displayMode;

            IconCollectionExtensions.UpdateIcon(this, index, Entries[index]);
        }

        #endregion

        #region Setting Options

        /// <summary>
        /// Sets the description of the specified icon.
        /// </summary>
        /// <param name="index">The index of icon.</param>
        /// <param name="description">The description to be set. Pass null reference to clear the description.</param>
        public void SetDescription(int index, string description)
        {
            Layer.Map.EnsureInitialized();

            // A null description is stored as it is, which the parameter documentation describes
            // as clearing it.
            this.Entries[index].Icon.Description = description;

            IconCollectionExtensions.UpdateIcon(this, index, Entries[index]);
        }

        /// <summary>
        /// Sets the text of the specified icon.
        /// </summary>
        /// <param name="index">The index of icon.</param>
        /// <param name="text">The text to be set. Pass null reference to clear the text.</param>
        public void SetText(int index, string text)
        {
            Layer.Map.EnsureInitialized();

            Entries[index].Icon.Text = text;

            IconCollectionExtensions.UpdateIcon(this, index, Entries[index]);
        }

        /// <summary>
        /// Sets the options of the specified icon.
        /// </summary>
        /// <param name="index">The index of icon.</param>
        /// <param name="text">The text to be set. Pass null reference to clear the text.</param>
        /// <param name="description">The description to be set. Pass null reference to clear the description.</param>
        /// <param name="displaySettings">The display settings.</param>
        /// <param name="highlightDisplaySettings">The display settings used when the icon is highlighted.</param>
        public void SetOptions(int index, string text, string description, IconDisplaySettings displaySettings,
            IconDisplaySettings highlightDisplaySettings)
        {
            Layer.Map.EnsureInitialized();

            // Both settings, the description and the text are all written before one UpdateIcon
            // call. This way the map gets a single update carrying all four values instead of one
            // update per field. Null strings are stored unchanged.
            Entries[index].SetSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            Entries[index].SetSettings(DisplayModeOption.Normal, displaySettings);
            Entries[index].Icon.Description = description;
            Entries[index].Icon.Text = text;

            IconCollectionExtensions.UpdateIcon(this, index, Entries[index]);
        }

        /// <summary>
        /// Sets the position of specified icon.
        /// </summary>
        /// <param name="index">The index of icon.</param>
        /// <param name="lat">The latitude to be set.</param>
        /// <param name="lng">The longitude to be set.</param>
        public void SetLocation(int index, double lat, double lng)
        {
            Layer.Map.EnsureInitialized();

            // The coordinates are written onto the Icon object itself, so reading the icon through
            // the indexer afterwards shows the new position.
            Entries[index].Icon.Lat = lat;
            Entries[index].Icon.Lng = lng;

            // A position change uses its own helper with the raw coordinates instead of sending
            // the whole entry again.
            IconCollectionExtensions.SetIconPosition(this, index, lat, lng);
        }

        #endregion

        #region Removing

        /// <summary>
        /// Removes the icon at the specified index.
        /// </summary>
        /// <param name="index">The index of the icon to remove.</param>
        public void Remove(int index)
        {
            Layer.Map.EnsureInitialized();

            // Later entries shift down by one. For example, with three icons, removing index 1
            // turns the old index 2 into index 1, so callers that hold indices must adjust them.
            Entries.RemoveAt(index);

            // This is called with the same index after the local removal, keeping the map's order
            // aligned with Entries.
            IconCollectionExtensions.RemoveIconAt(this, index);
        }

        /// <summary>
        /// Removes all the icons in the collection.
        /// </summary>
        public void RemoveAll()
        {
            Layer.Map.EnsureInitialized();

            // Local state is cleared first, and afterwards Count is 0, so any indexed call throws
            // until icons are added again.
            Entries.Clear();

            IconCollectionExtensions.ClearIcons(this);
        }

        #endregion

        #region Setting Interaction

        /// <summary>
        /// Gets whether the specified icon is inspectable.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        public bool GetInspectable(int index)
        {
            Layer.Map.EnsureInitialized();

            // Inspectable state is kept in IsOutlined, which is set from the layer at Add or later
            // by SetInspectable.
            return Entries[index].IsOutlined;
        }

        /// <summary>
        /// Sets whether the specified icon is inspectable.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        /// <param name="inspectable">true for inspectable; false for not inspectable.</param>
        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Map.EnsureInitialized();

            Entries[index].IsOutlined = inspectable;

            // The new value is sent to the map through SetIconFlag.
            IconCollectionExtensions.SetIconFlag(this, index, inspectable);
        }

        /// <summary>
        /// Gets whether the specified icon is clickable.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        public bool GetClickable(int index)
        {
            Layer.Map.EnsureInitialized();

            return Entries[index].IsFilled;
        }

        /// <summary>
        /// Sets whether the specified icon is clickable.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        /// <param name="clickable">true for clickable; false for not clickable.</param>
        public void SetClickable(int index, bool clickable)
        {
            Layer.Map.EnsureInitialized();

            // Clickable state is kept in IsFilled, and SetIconEnabled sends the same value to the
            // map.
            Entries[index].IsFilled = clickable;
            IconCollectionExtensions.SetIconEnabled(this, index, clickable);
        }

        /// <summary>
        /// Gets whether the specified icon is double clickable.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        public bool GetDoubleClickable(int index)
        {
            Layer.Map.EnsureInitialized();

            return Entries[index].IsClickable;
        }

        /// <summary>
        /// Sets whether the specified icon is double clickable.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        /// <param name="doubleClickable">true for double clickable; false for not double clickable.</param>
        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            Layer.Map.EnsureInitialized();

            // Double-clickable state is kept in IsClickable, which GetDoubleClickable reads, and
            // the same value is passed to the map through SetIconHidden.
            Entries[index].IsClickable = doubleClickable;

            IconCollectionExtensions.SetIconHidden(this, index, doubleClickable);
        }

        #endregion

        #region Setting Display

        /// <summary>
        /// Gets whether the specified icon is visible.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        public bool GetVisible(int index)
        {
            Layer.Map.EnsureInitialized();

            // Visibility is read from IsDraggable, which Add fills from the layer's Visible
            // setting.
            return Entries[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            Layer.Map.EnsureInitialized();
            Entries[index].IsDraggable = visible;
            IconCollectionExtensions.SetIconSelected(this, index, visible);
        }

        /// <summary>
        /// Gets ZIndex of the specified icon.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        public int GetZIndex(int index)
        {
            Layer.Map.EnsureInitialized();

            // ZIndex is kept in the integer Opacity field, which is set from Layer.ZIndex at Add
            // or later by SetZIndex.
            return Entries[index].Opacity;
        }

        /// <summary>
        /// Sets ZIndex of the specified icon.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        /// <param name="zIndex">The ZIndex to be set.</param>
        public void SetZIndex(int index, int zIndex)
        {
            Layer.Map.EnsureInitialized();

            // The value is stored as given with no range check, then sent to the map through
            // SetIconIndex.
            Entries[index].Opacity = zIndex;

            IconCollectionExtensions.SetIconIndex(this, index, zIndex);
        }

        /// <summary>
        /// Gets whether the specified icon is draggable.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        public bool GetDraggable(int index)
        {
            Layer.Map.EnsureInitialized();

            // Draggable state is kept in IsVisible, which is filled from Layer.IconDraggable at
            // Add.
            return Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            Layer.Map.EnsureInitialized();
            Entries[index].IsVisible = draggable;
            IconCollectionExtensions.SetIconLocked(this, index, draggable);
        }

        /// <summary>
        /// Gets whether the specified icon shows its description.
        /// </summary>
        /// <param name="index">The index of the icon.</param>
        public bool GetShowDescription(int index)
        {
            Layer.Map.EnsureInitialized();

            // Whether the description is shown is kept in Active, which is copied from
            // Layer.ShowIconDescription at Add.
            return Entries[index].Active;
        }

        public void SetShowDescription(int index, bool showDescription)
        {
            Layer.Map.EnsureInitialized();
            Entries[index].Active = showDescription;
            IconCollectionExtensions.SetIconPinned(this, index, showDescription);
        }

        #endregion

        #endregion
    }
}
