/*
 * Keeps an ordered list of state entries for one pin layer, each wrapping a Pin3 feature with its
 * display mode, its display and highlight settings, and the flags that control how the pin behaves
 * on the map. Both Add overloads copy the layer's current flags into a new entry, append it and
 * then tell the map about it through PinThreeExtensions. After that, each setter changes one entry
 * by index and sends a matching notification for that one property. Every setter and flag getter
 * runs the layer context's thread check first. The indexer, Count, GetDisplaySettings and
 * GetDisplayMode do not.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.Features.Markers.Pins;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections {
    /// <summary>
    /// Pins are reached only by integer position, and Remove shifts the
    /// later entries down one place.
    /// </summary>
    public class Pin3Collection : IIndexedCollection {

        #region Properties

        /// <summary>
        /// The owning layer supplies the default flags and settings for new pins and the Context
        /// whose thread check guards each call; it is set once, in the constructor.
        /// </summary>
        private Pin3Layer pin3Layer;
        internal Pin3Layer MarkerLayer {
            get { return pin3Layer; }
            private set { pin3Layer = value; }
        }

        /// <summary>
        /// One entry per added pin, in the order the pins were added; every index parameter in this
        /// class is a position in this list.
        /// </summary>
        private List<Pin3MarkerState> pin3Features;
        /// <summary>
        /// The getter hands out this same list instance, not a copy.
        /// </summary>
        internal List<Pin3MarkerState> Entries {
            get { return pin3Features; }
            private set { pin3Features = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The layer is stored as given; a null layer only fails later, with a
        /// NullReferenceException at the first Add or setter that reads MarkerLayer.Context.
        /// </summary>
        internal Pin3Collection(Pin3Layer layer) {
            MarkerLayer = layer;
            Entries = new List<Pin3MarkerState>();
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Gets a Pin3 feature immediately based on its index.
        /// </summary>
        public Pin3 this[int i] {
            // An out-of-range index throws ArgumentOutOfRangeException from the list; with three
            // pins, valid values are 0 to 2.
            get { return Entries[i].Feature; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the total number of Pin3 features in this collection.
        /// </summary>
        public int Count {
            // Because this is read without the thread check, it can be called from any thread, but
            // it only reflects Adds that have already finished.
            get { return Entries.Count; }
        }
        /// <summary>
        /// Gets the canonical Pin3DisplaySettings structure for the 
        /// Pin3 object at the specified index in display mode.
        /// </summary>
        public Pin3DisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode) {
            // The entry works out the settings for the requested mode, which does not have to be
            // the mode the pin is currently in.
            return Entries[index].GetDisplaySettings(displayMode);
        }
        /// <summary>
        /// Gets the DisplayModeOption for the specified Pin3 feature.
        /// </summary>
        public DisplayModeOption GetDisplayMode(int index) {
            // Pins added through Add(pin) start in Display; the other overload starts them in
            // whatever mode the caller passes.
            return Entries[index].DisplayMode;
        }
        /// <summary>
        /// Adds a Pin3 feature to this collection, whilst passing
        /// all other arguments from the default layer settings.
        /// </summary>
        public void Add(Pin3 pin) {
            // Both settings are read from the layer at the moment of the call, so pins added at
            // different times can start with different defaults. Adding the same Pin3 twice
            // creates two separate entries with two indices.
            Pin3DisplaySettings stDisplay, stHighlight;
            Pin3MarkerState feature;
                        
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Get Pin3DisplaySettings
            stDisplay = MarkerLayer.MarkerDisplaySettings;
            stHighlight = MarkerLayer.MarkerHighlightDisplaySettings;

            // Construct new feature
            feature = new Pin3MarkerState(pin, DisplayModeOption.Normal, stDisplay, stHighlight);
            // Entry members carry other meanings than their names: IsOutlined holds inspectable,
            // IsFilled clickable, IsClickable double-clickable, IsVisible draggable, IsDraggable
            // visible, Opacity the z-index and Active show-description. All the getters and
            // setters below use this same pairing, so new code must follow it too, or a getter
            // will return another property's value.
            feature.IsOutlined = MarkerLayer.MarkerInspectable;
            feature.IsFilled = MarkerLayer.MarkerClickable;
            feature.IsClickable = MarkerLayer.MarkerDoubleClickable;
            // The layer's MarkerDraggable goes to IsVisible, which GetDraggable later reads back.
            feature.IsVisible = MarkerLayer.MarkerDraggable;
            // The layer's Visible goes to IsDraggable, which GetVisible and SetVisible use.
            feature.IsDraggable = MarkerLayer.Visible;
            // The layer's ZIndex is stored in Opacity; GetZIndex returns it unchanged, and nothing
            // in this class changes it after the add.
            feature.Opacity = MarkerLayer.ZIndex;
            // These flags are copied as values when the pin is added, so later changes to the
            // layer's defaults do not reach pins already in the list; the per-index setters are
            // the only way to change them here.
            feature.Active = MarkerLayer.ShowMarkerDescription;

            // Add feature to our collection
            Entries.Add(feature);
            
            // Notify the map of the new marker
            PinThreeExtensions.UpdatePin3Marker(this, feature);
        }

        /// <summary>
        /// Adds a Pin3 feature to this collection, which allows the DisplayMode,
        /// DisplaySettings and HighlightDisplaySettings to be specified.
        /// </summary>
        public void Add(Pin3 pin, DisplayModeOption displayMode, Pin3DisplaySettings displaySettings, Pin3DisplaySettings highlightDisplaySettings) {

            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Construct new feature
            Pin3MarkerState feature = new Pin3MarkerState(pin, displayMode, displaySettings, highlightDisplaySettings);
            // Uses the same layer defaults and the same member pairing as Add(pin); only the mode
            // and the two display settings come from the caller.
            feature.IsOutlined = MarkerLayer.MarkerInspectable;
            feature.IsFilled = MarkerLayer.MarkerClickable;
            feature.IsClickable = MarkerLayer.MarkerDoubleClickable;
            feature.IsVisible = MarkerLayer.MarkerDraggable;
            feature.IsDraggable = MarkerLayer.Visible;
            feature.Opacity = MarkerLayer.ZIndex;
            // The entry is appended after every flag is set, so it gets index Count - 1: with two
            // pins already present, the new pin is index 2.
            feature.Active = MarkerLayer.ShowMarkerDescription;

            // Add feature to our collection
            Entries.Add(feature);

            // Notify the map of the new marker
            PinThreeExtensions.UpdatePin3Marker(this, feature);
        }
        public void Remove(int index) {
            MarkerLayer.Context.EnsureInitialized();
            Entries.RemoveAt(index);
            PinThreeExtensions.NotifyPin3Removed(this, index);
        }

        public void RemoveAll() {
            MarkerLayer.Context.EnsureInitialized();
            Entries.Clear();
            PinThreeExtensions.NotifyPin3Cleared(this);
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, Pin3DisplaySettings displaySettings)
        {
            MarkerLayer.Context.EnsureInitialized();
            Entries[index].SetDisplaySettings(displayMode, displaySettings);
            PinThreeExtensions.UpdatePin3MarkerAt(this, index, Entries[index]);
        }

        /// <summary>
        /// Sets a description on a Pin3 feature.
        /// </summary>
        public void SetDescription(int index, string description) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Modify description
            Entries[index].Feature.Description = description;

            // Trigger self-update
            PinThreeExtensions.UpdatePin3MarkerAt(this, index, Entries[index]);
        }
        /// <summary>
        /// Updates the text of a Pin3 feature.
        /// </summary>
        public void SetText(int index, string text) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Modify text
            Entries[index].Feature.Text = text;

            // Trigger self-update
            PinThreeExtensions.UpdatePin3MarkerAt(this, index, Entries[index]);
        }
        /// <summary>
        /// Determines whether a Pin3 feature is inspectable or not.
        /// </summary>
        public bool GetInspectable(int index) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();
            
            // Return result
            return Entries[index].IsOutlined;
        }
        /// <summary>
        /// Determines whether a Pin3 feature is inspectable or not.
        /// </summary>
        public void SetInspectable(int index, bool inspectable) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Modify inspectable
            Entries[index].IsOutlined = inspectable;

            // Trigger self-update
            PinThreeExtensions.NotifyPin3Visibility(this, index, inspectable);
        }
        /// <summary>
        /// Determines whether a Pin3 feature is clickable or not.
        /// </summary>
        public bool GetClickable(int index) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Return result
            return Entries[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            MarkerLayer.Context.EnsureInitialized();
            Entries[index].IsFilled = clickable;
            PinThreeExtensions.NotifyPin3Selection(this, index, clickable);
        }
        /// <summary>
        /// Determines whether a Pin3 feature is double clickable or not.
        /// </summary>
        public bool GetDoubleClickable(int index) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Return result
            return Entries[index].IsClickable;
        }
        /// <summary>
        /// Determines whether a Pin3 feature is double clickable or not.
        /// </summary>
        public void SetDoubleClickable(int index, bool doubleClickable) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Modify double clickable
            Entries[index].IsClickable = doubleClickable;

            // Trigger self-update
            PinThreeExtensions.NotifyPin3Focus(this, index, doubleClickable);
        }
        /// <summary>
        /// Determines whether a Pin3 feature is visible or not.
        /// </summary>
        public bool GetVisible(int index) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Return result
            return Entries[index].IsDraggable;
        }
        /// <summary>
        /// Determines whether a Pin3 feature is visible or not.
        /// </summary>
        public void SetVisible(int index, bool visible) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Modify visible
            Entries[index].IsDraggable = visible;

            // Trigger self-update
            PinThreeExtensions.NotifyPin3Highlight(this, index, visible);
        }
        /// <summary>
        /// Gets z index for the Pin3 feature.
        /// </summary>
        public int GetZIndex(int index) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Return result
            return Entries[index].Opacity;
        }

        public void SetZIndex(int index, int zIndex)
        {
            MarkerLayer.Context.EnsureInitialized();
            Entries[index].Opacity = zIndex;
            PinThreeExtensions.NotifyPin3Count(this, index, zIndex);
        }
        /// <summary>
        /// Determines whether a Pin3 feature is draggable or not.
        /// </summary>
        public bool GetDraggable(int index) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Return result
            return Entries[index].IsVisible;
        }
        /// <summary>
        /// Determines whether a Pin3 feature is draggable or not.
        /// </summary>
        public void SetDraggable(int index, bool draggable) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Modify property
            Entries[index].IsVisible = draggable;

            // Trigger self-update
            PinThreeExtensions.NotifyPin3Enabled(this, index, draggable);
        }
        /// <summary>
        /// Determines whether a Pin3 feature shows it's description.
        /// </summary>
        public bool GetShowDescription(int index) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Get result
            return Entries[index].Active;
        }
        /// <summary>
        /// Determines whether a Pin3 feature shows it's description.
        /// </summary>
        public void SetShowDescription(int index, bool showDescription) {
            // Check thread, throw exception if not
            MarkerLayer.Context.EnsureInitialized();

            // Modify property
            Entries[index].Active = showDescription;

            // Trigger self-update
            PinThreeExtensions.NotifyPin3Draggable(this, index, showDescription);
        }

        #endregion
    }
}
