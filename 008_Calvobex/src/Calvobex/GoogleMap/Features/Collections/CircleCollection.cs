/*
 * Keeps the per-circle state for one circle layer and routes every change to the map through
 * CircleOperations. Each circle is a CircleDisplayState held in Entries, and the integer index
 * that every public member takes is that entry's position in the list. Getters read a flag
 * straight from the stored entry. Setters follow a fixed order: first the map's
 * ThrowIfPageNotInitialized check, then an update to the stored entry, then a call that hands the
 * collection and index to a CircleOperations method. Adding, removing and clearing are done by
 * CircleOperations, which receives this collection and so can reach Layer and Entries.
 */
using System;
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.FeatureLayers;

namespace Calvobex.GoogleMap.Features.Collections
{
    /// <summary>
    /// Represents a collection of circles.
    /// </summary>
    public sealed class CircleCollection : IIndexedCollection {
        /// <summary>
        /// The reference to the circle layer to which this collection belongs.
        /// </summary>
        internal CircleLayer Layer { get; private set; }

        /// <summary>
        /// The internal list of circles.
        /// </summary>
        internal List<CircleDisplayState> Entries {
            // The list object is assigned only in the constructor, so it stays the same for the
            // collection's whole life. Code with internal access can still change its contents.
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleCollection" /> class.
        /// </summary>
        ///
        /// <param name="parentLayer">
        /// The circle layer that contains this collection.
        /// </param>
        ///
        internal CircleCollection(CircleLayer parentLayer) {
            // Layer is the only link back to the map. Every page check goes through Layer.Map, and
            // the single-argument Add reads its settings from the layer. A null parentLayer is
            // stored as given and fails only when a member first dereferences it.
            this.Layer = parentLayer;

            // The list starts empty, so Count is 0 and any index throws from the List indexer
            // until a circle has been added.
            this.Entries = new List<CircleDisplayState>();
        }

        /// <summary>
        /// Gets the circle at the specified index.
        /// </summary>
        ///
        /// <param name="i">
        /// The index for this circle.
        /// </param>
        ///
        /// <returns>
        /// The circle at the specified index.
        /// </returns>
        ///
        public Circle this[int i] {
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from List. For
            // example, with two circles only 0 and 1 are valid. Unlike the setters, this indexer
            // and Count make no page check.
            get { return this.Entries[i].Circle; }
        }

        /// <summary>
        /// Gets the number of circles in this collection.
        /// </summary>
        ///
        /// <returns>
        /// The number of circles in this collection.
        /// </returns>
        ///
        public int Count { get { return this.Entries.Count; } }

        /// <summary>
        /// Gets the display settings for the given circle and display mode.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle.
        /// </param>
        /// <param name="displayMode">
        /// The display mode for the requested display settings.
        /// </param>
        ///
        /// <returns>
        /// The display settings for the specified circle and display mode.
        /// </returns>
        ///
        public CircleDisplaySettings GetDisplaySettings(
            int index, DisplayModeOption displayMode
        ) {
            // CircleDisplayState.GetSettings decides which settings belong to displayMode; this
            // method only locates the entry, and it makes no page check.
            return this.Entries[index].GetSettings(displayMode);
        }

        /// <summary>
        /// Gets the current display mode of the given circle.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle.
        /// </param>
        ///
        /// <returns>
        /// The current display mode of the given circle.
        /// </returns>
        ///
        public DisplayModeOption GetDisplayMode(int index) {
            // Returns the DisplayMode property of the entry directly. No page check is made, so
            // this also works before the page is initialized.
            return this.Entries[index].DisplayMode;
        }

        /// <summary>
        /// Adds a circle to this collection. The circle will be constructed
        /// from the default and highlight display settings.
        /// </summary>
        ///
        /// <param name="circle">
        /// The circle to add.
        /// </param>
        ///
        public void Add(Circle circle) {

            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // The layer's DisplaySettings and HighlightDisplaySettings are fetched at the moment
            // of the call, so the new circle receives whatever the layer holds at that moment.
            CircleDisplaySettings displaySettings = this.Layer.DisplaySettings;
            CircleDisplaySettings highlightDisplaySettings = this.Layer.HighlightDisplaySettings;
            // This overload always passes DisplayModeOption.Normal, so every circle added through it
            // starts in that mode.
            CircleDisplayState entity = new CircleDisplayState(
                circle, DisplayModeOption.Normal, displaySettings, highlightDisplaySettings
            );

            // The page check runs before the entry is built, so an uninitialized page throws
            // before any state is created. Placing the entry and drawing it is left entirely to
            // CircleOperations.AddCircle.
            CircleOperations.AddCircle(this, entity);
        }

        /// <summary>
        /// Adds a circle to this collection.
        /// </summary>
        ///
        /// <param name="circle">
        /// The circle to add.
        /// </param>
        /// <param name="displayMode">
        /// The display mode to use for this circle.
        /// </param>
        /// <param name="displaySettings">
        /// The display settings to use for displaying this circle.
        /// </param>
        /// <param name="highlightDisplaySettings">
        /// The display settings to use for highlighting this circle.
        /// </param>
        ///
        public void Add(
            Circle circle, DisplayModeOption displayMode,
            CircleDisplaySettings displaySettings,
            CircleDisplaySettings highlightDisplaySettings
        ) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // This works like the other overload, except that the caller chooses the mode and both
            // settings objects. They are passed through without checks here, so any null handling
            // lies in CircleDisplayState.
            CircleDisplayState entity = new CircleDisplayState(
                circle, displayMode, displaySettings, highlightDisplaySettings
            );

            CircleOperations.AddCircle(this, entity);
        }

        /// <summary>
        /// Sets the circle's display mode and display settings.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle.
        /// </param>
        /// <param name="displayMode">
        /// The display mode of the circle.
        /// </param>
        /// <param name="displaySettings">
        /// The display settings to be set o the circle.
        /// When set to null, default settings will be applied.
        /// </param>
        ///
        /// <exception cref="T:System.ArgumentException">
        /// Thrown when an illegal circle index is passed.
        /// </exception>
        ///
        public void SetDisplaySettings(
            int circleIndex, DisplayModeOption displayMode,
            CircleDisplaySettings displaySettings
        ) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Update the circle display mode and display settings.
            this.Entries[circleIndex].SetSettings(displayMode, displaySettings);

            // The entry is updated first because ApplyCircleStyle receives only the collection and
            // the index, and has to find the new mode and settings through them. A bad index
            // throws from the List indexer before any style is applied.
            CircleOperations.ApplyCircleStyle(this, circleIndex);
        }

        /// <summary>
        /// Sets the center coordinates of a circle.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle to modify.
        /// </param>
        /// <param name="lat">
        /// The latitude of the center of this circle.
        /// </param>
        /// <param name="lng">
        /// The longitude of the center of this circle.
        /// </param>
        ///
        public void SetCenter(int circleIndex, double lat, double lng) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // The center is not stored in Entries. The coordinates go straight to
            // CircleOperations.SetCircleCenter, with no range check on lat or lng here.
            CircleOperations.SetCircleCenter(this, circleIndex, lat, lng);
        }

        /// <summary>
        /// Sets the radius of a circle.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle to modify.
        /// </param>
        /// <param name="radius">
        /// The new radius for this circle.
        /// </param>
        ///
        public void SetRadius(int circleIndex, double radius) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // As in SetCenter, the radius is passed on with no check here, so zero or negative
            // values reach CircleOperations.SetCircleRadius unchanged.
            CircleOperations.SetCircleRadius(this, circleIndex, radius);
        }

        /// <summary>
        /// Removes the indicated circle from this collection.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle to remove.
        /// </param>
        ///
        public void Remove(int circleIndex) {
            // No ThrowIfPageNotInitialized call is made before delegating.
            // CircleOperations.RemoveCircleAt alone decides what happens for a bad index or an
            // uninitialized page.
            CircleOperations.RemoveCircleAt(this, circleIndex);
        }

        /// <summary>
        /// Removes all circles from this collection.
        /// </summary>
        ///
        public void RemoveAll() {
            // Like Remove, this makes no page check here. On an empty collection the outcome
            // depends only on CircleOperations.ClearCircles.
            CircleOperations.ClearCircles(this);
        }

        /// <summary>
        /// Gets the inspectable state of a circle.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle to query.
        /// </param>
        ///
        /// <returns>
        /// True if the specified circle is inspectable, false otherwise. When
        /// a circle is inspectable, the user can view the latitude and longitude
        /// of any point on the circle just by hovering over the circle.
        /// </returns>
        ///
        public bool GetInspectable(int index) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // The inspectable state is read from the entry's IsOutlined flag. No member of this
            // class writes IsOutlined, so the value is whatever the entry holds.
            return this.Entries[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            this.Layer.Map.EnsureInitialized();
            this.Entries[index].IsOutlined = inspectable;
            CircleOperations.SetCircleFlag(this, index, inspectable);
        }

        /// <summary>
        /// Gets the clickable state of a circle.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle to query.
        /// </param>
        ///
        /// <returns>
        /// True if the circle is clickable, false otherwise.
        /// </returns>
        ///
        public bool GetClickable(int index) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Returns IsFilled, the same flag that SetClickable writes. For example, after
            // SetClickable(0, true), GetClickable(0) returns true.
            return this.Entries[index].IsFilled;
        }

        /// <summary>
        /// Sets the clickable state of a circle.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle to modify.
        /// </param>
        /// <param name="clickable">
        /// The new clickable state for the circle.
        /// </param>
        ///
        /// <exception cref="T:System.ArgumentException">
        /// Thrown when an illegal circle index is passed.
        /// </exception>
        ///
        public void SetClickable(int circleIndex, bool clickable) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Update the circle's clickable state.
            this.Entries[circleIndex].IsFilled = clickable;

            // The flag is stored first, and then the same value goes to SetCircleToggle. Both
            // steps follow the page check, so a failed check leaves the stored flag unchanged.
            CircleOperations.SetCircleToggle(this, circleIndex, clickable);
        }

        /// <summary>
        /// Gets the double-clickable state of a circle.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle to query.
        /// </param>
        ///
        /// <returns>
        /// True if the circle is double-clickable, false otherwise. When a
        /// circle is double-clickable, it will respond to a double-click by
        /// re-centering on the double-click location. When a double-clickable
        /// circle is also clickable, the user has to be careful in how
        /// quickly they press the mouse button, since only the results of a
        /// double-click or a single click can be returned, not both results.
        /// </returns>
        ///
        public bool GetDoubleClickable(int index) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Reads IsClickable, which is the flag that SetDoubleClickable writes, so the value
            // set there is the value read here.
            return this.Entries[index].IsClickable;
        }

        /// <summary>
        /// Sets the double-clickable state of a circle.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle to modify.
        /// </param>
        /// <param name="doubleClickable">
        /// The new double-clickable state for the circle.
        /// </param>
        ///
        /// <exception cref="T:System.ArgumentException">
        /// Thrown when an illegal circle index is passed.
        /// </exception>
        ///
        public void SetDoubleClickable(int circleIndex, bool doubleClickable) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Update the circle's double-clickable state.
            this.Entries[circleIndex].IsClickable = doubleClickable;

            // IsClickable is assigned before SetCircleState receives the same bool. A bad index
            // throws at the assignment, before SetCircleState runs.
            CircleOperations.SetCircleState(this, circleIndex, doubleClickable);
        }

        /// <summary>
        /// Gets the visibility state of a circle.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle to get visibility for.
        /// </param>
        ///
        /// <returns>
        /// True if the circle is visible, false otherwise.
        /// </returns>
        ///
        public bool GetVisible(int index) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Visibility is held in the entry's IsDraggable flag, which is the flag that
            // SetVisible writes.
            return this.Entries[index].IsDraggable;
        }

        /// <summary>
        /// Sets the visibility state of a circle.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle to modify.
        /// </param>
        /// <param name="visible">
        /// The new visibility state for the circle.
        /// </param>
        ///
        /// <exception cref="T:System.ArgumentException">
        /// Thrown when an illegal circle index is passed.
        /// </exception>
        ///
        public void SetVisible(int circleIndex, bool visible) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Update the circle's visibility.
            this.Entries[circleIndex].IsDraggable = visible;

            // IsDraggable is stored before SetCircleOption is called. If that call throws, the
            // stored flag keeps the new value.
            CircleOperations.SetCircleOption(this, circleIndex, visible);
        }

        /// <summary>
        /// Gets the z-index of a circle.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle to query.
        /// </param>
        ///
        /// <returns>
        /// The z-index of the circle. Larger numbers are moved to the top of
        /// the z-order, so they appear above circles with lower z-index numbers.
        /// </returns>
        ///
        public int GetZIndex(int index) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // The z-index is kept in the entry's int Opacity property, which SetZIndex writes. Any
            // int is accepted, including negative values.
            return this.Entries[index].Opacity;
        }

        /// <summary>
        /// Sets the z-index of a circle.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle to modify.
        /// </param>
        /// <param name="zIndex">
        /// The new zIndex for the circle.
        /// </param>
        ///
        /// <exception cref="T:System.ArgumentException">
        /// Thrown when an illegal circle index is passed.
        /// </exception>
        ///
        public void SetZIndex(int circleIndex, int zIndex) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Update the circle's z-index.
            this.Entries[circleIndex].Opacity = zIndex;

            // The value is stored before SetCircleValue is called. For example, after SetZIndex(2,
            // 5), GetZIndex(2) returns 5 even if the map call throws.
            CircleOperations.SetCircleValue(this, circleIndex, zIndex);
        }

        /// <summary>
        /// Gets the drag-ability state of a circle.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle to query.
        /// </param>
        ///
        /// <returns>
        /// True if the circle is draggable, false otherwise.
        /// </returns>
        ///
        public bool GetDraggable(int index) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Reads the entry's IsVisible flag. No member of this class writes IsVisible, so the
            // value is whatever the entry holds.
            return this.Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            this.Layer.Map.EnsureInitialized();
            this.Entries[index].IsVisible = draggable;
            CircleOperations.SetCircleVisibility(this, index, draggable);
        }

        /// <summary>
        /// Gets the editable state of a circle.
        /// </summary>
        ///
        /// <param name="index">
        /// The index of the circle to query.
        /// </param>
        ///
        /// <returns>
        /// True if the specified circle is editable, otherwise false. When a
        /// circle is editable, the user can change the center and the radius
        /// just by clicking and dragging.
        /// </returns>
        ///
        public bool GetEditable(int index) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Reads Enabled, which is the flag that SetEditable writes, so a value set there is
            // returned here.
            return this.Entries[index].Enabled;
        }

        /// <summary>
        /// Sets the editable state of a circle.
        /// </summary>
        ///
        /// <param name="circleIndex">
        /// The index of the circle to modify.
        /// </param>
        /// <param name="editable">
        /// The new editable state for the circle.
        /// </param>
        ///
        /// <exception cref="T:System.ArgumentException">
        /// Thrown when an illegal circle index is passed.
        /// </exception>
        ///
        public void SetEditable(int circleIndex, bool editable) {
            // Make sure host page is initialized and that circles are supported.
            this.Layer.Map.EnsureInitialized();

            // Update the circle's editable state.
            this.Entries[circleIndex].Enabled = editable;

            // Enabled is updated before SetCircleEditable runs, in the same store-then-apply order
            // that the other setters use.
            CircleOperations.SetCircleEditable(this, circleIndex, editable);
        }
    }
}
