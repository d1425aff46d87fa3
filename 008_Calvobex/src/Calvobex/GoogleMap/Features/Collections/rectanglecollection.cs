/*
 * Keeps one list of RectangleDisplaySet entries and addresses each entry by its position in that
 * list. Each entry pairs a Rectangle with its display mode, its normal and highlight settings, and
 * a set of per-rectangle flags. Most accessors first call Layer.Host.WorkOnGoogleMaps and then
 * read or write the entry at the given index. Setters store the value on the entry and then pass
 * the collection, the index and the value to a matching RectangleCollectionExtensions method.
 * Getters return the value stored on the entry and never query the map. Adding, removing and
 * clearing are handed entirely to RectangleCollectionExtensions, which receives this collection.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.GeoData;

#pragma warning disable //No warnings

namespace Calvobex.GoogleMap.Features.Collections
{
    #region Region collection

    /// <summary>
    /// Represents a collection of <see cref="Calvobex.GoogleMap.Features.Rectangle">Rectangles</see>.
    /// <para>
    /// Managing the Rectangles that appear in a map is done via a <see cref="RectangleCollection"/>. 
    /// You add new Rectangles or remove Rectangles that exist in the map.
    /// A <see cref="RectangleCollection"/> is associated with a <see cref="RectangleLayer"/>.
    /// </para>
    /// <para>
    /// The <see cref="RectangleCollection"/> offers the opportunity to assign Rectangles with individual 
    /// display attributes that you can apply for Rectangles on a case-by-case basis . The 
    /// association between <see cref="Calvobex.GoogleMap.Features.Rectangle">Rectangles</see> and their individual 
    /// properties takes place through the index of the Rectangles in the collection. Please note that the index of a Rectangle can change 
    /// after other Rectangles have been removed or new Rectangles have been added.
    /// </para>
    /// </summary>
    /// <seealso cref="Calvobex.GoogleMap.Features.Rectangle"/>
    /// <seealso cref="RectangleCollection"/>
    /// <seealso cref="DisplaySettings.RectangleDisplaySettings"/>
    public sealed class RectangleCollection : IIndexedCollection
    {
        /// <summary>
        /// The rectangle layer.
        /// </summary>
        private RectangleLayer rl;

        /// <summary>
        /// The internal collection of rectangles.
        /// </summary>
        private List<RectangleDisplaySet> rectangles;

        /// <summary>
        /// The rectangle layer.
        /// </summary>
        internal RectangleLayer Layer { get => rl; private set => rl = value; }

        /// <summary>
        /// Gets the collection of rectangles.
        /// </summary>
        internal List<RectangleDisplaySet> Entries { get => rectangles; private set => rectangles = value; }

        /// <summary>
        /// The constructor initializes a new instance of a 
        /// <see cref="RectangleCollection"/> that is associated with a 
        /// <see cref="RectangleLayer"/> that the instance is based on and
        /// that it belongs to.
        /// </summary>
        /// <param name="dl">A instance that represents the <see cref="RectangleLayer"/> of the map.</param>
        internal RectangleCollection(RectangleLayer dl)
        {
            // The layer is stored without a null check, but Add and the setters and getters
            // dereference Layer.Host. A null layer therefore shows up as a NullReferenceException
            // on first use, not here.
            Layer = dl;

            // The list starts empty, so Count is 0. Until a rectangle is added, any call that
            // indexes Entries directly throws ArgumentOutOfRangeException.
            Entries = new List<RectangleDisplaySet>();
        }

        /// <summary>
        /// Gets the rectangle in the collection that has the specified index.
        /// </summary>
        /// <param name="i">The index of the Rectangle in the collection.</param>
        /// <returns>A instance that represents the rectangle.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">The index is less than zero or it is greater than or equal the value of <see cref="Count"/>.</exception>
        public Rectangle this[int i] => Entries[i].RectangleFeature;

        /// <summary>
        /// Gets the number of rectangles.
        /// </summary>
        public int Count => Entries.Count;

        /// <summary>
        /// Gets the displays settings that apply to the rectangle at the specified index if it has the specified display mode.
        /// </summary>
        /// <param name="index">The index of the rectangle.</param>
        /// <param name="displayMode">The display mode.</param>
        /// <returns>The display settings.</returns>
        public RectangleDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode) => Entries[index].GetModeSettings(displayMode);

        /// <summary>
        /// Gets the display mode of the rectangular at the specified index.
        /// </summary>
        /// <param name="index">The index of the rectangle.</param>
        /// <returns>the display mode of the rectangle.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">The index is less than zero or it is greater than or equal the value of <see cref="Count"/>.</exception>
        public DisplayModeOption GetDisplayMode(int index) => Entries[index].DisplayMode;

        /// <summary>
        /// Adds a rectangle to the collection.
        /// </summary>
        /// <remarks>The index of an rectangle is evaluated in the order in which it is added.</remarks>
        /// <param name="rectangle">The <see cref="Calvobex.GoogleMap.Features.Rectangle"/> to be added.</param>
        public void Add(Rectangle rectangle)
        {
            RectangleDisplaySettings displaySettings, displaySettingsHighlight;

            Layer.Host.EnsureInitialized();

            // Both settings objects are taken from the layer at the moment of adding, so each new
            // entry starts from the layer-wide look.
            displaySettings = Layer.DisplaySettings;

            displaySettingsHighlight = Layer.HighlightDisplaySettings;

            // The entry is built with DisplayModeOption.Normal, so a new rectangle uses the
            // layer's settings until SetDisplayMode assigns another mode.
            RectangleDisplaySet rectangle_intern = new RectangleDisplaySet(rectangle, DisplayModeOption.Normal, displaySettings, displaySettingsHighlight);

            // Nothing is put into Entries in this method. The entry reaches the list, and the map,
            // only through AddRectangle, which also decides which index the rectangle gets.
            RectangleCollectionExtensions.AddRectangle(this, rectangle_intern);
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, RectangleDisplaySettings displaySettings)
        {
            Layer.Host.EnsureInitialized();
            Entries[index].SetModeSettings(displayMode, displaySettings);
            RectangleCollectionExtensions.UpdateRectangleStyle(this, index);
        }

        /// <summary>
        /// Sets the display Mode of the rectangle at the specified index in the collection.
        /// </summary>
        /// <param name="rectangleIndex">The index of the rectangle in the collection.</param>
        /// <param name="displayMode">The display mode.</param>
        /// <remarks>If no explicit (Default) display mode is set, the rectangle displays based on the display settings of the <see cref="RectangleLayer"/>.</remarks>
        public void SetDisplayMode(int rectangleIndex, DisplayModeOption displayMode)
        {
            Layer.Host.EnsureInitialized();

            // The mode is written to the entry first, so GetDisplayMode returns it at once.
            // UpdateRectangleStyle then receives the collection and the index, not the mode.
            Entries[rectangleIndex].DisplayMode = displayMode;

            // An out-of-range index has already thrown on the line above, so this call never runs
            // for a bad index.
            RectangleCollectionExtensions.UpdateRectangleStyle(this, rectangleIndex);
        }

        /// <summary>
        /// Sets the bounds of the rectangle located at the specified index.
        /// </summary>
        /// <param name="rectangleIndex">The index of the rectangle in the collection.</param>
        /// <param name="bounds">The actual <see cref="LatLngBounds"/> of the rectangle.</param>
        public void SetBounds(int rectangleIndex, LatLngBounds bounds)
        {
            Layer.Host.EnsureInitialized();

            // The bounds are not stored on the entry; they are unpacked into four numbers in the
            // order south-west latitude, south-west longitude, north-east latitude, north-east
            // longitude. For example, bounds from (10, 20) to (11, 21) are sent as 10, 20, 11, 21.
            // The two corners are not checked against each other here.
            RectangleCollectionExtensions.SetRectangleBounds(this, rectangleIndex, bounds.SwLatLng.Lat, bounds.SwLatLng.Lng, bounds.NeLatLng.Lat, bounds.NeLatLng.Lng);
        }

        /// <summary>
        /// Removes the rectangle located at the specified index.
        /// </summary>
        /// <param name="rectangleIndex">The index of the rectangle in the collection.</param>
        public void Remove(int rectangleIndex)
        {
            // The index is passed on unchecked. Any validation, the removal from the map and any
            // shift of later indexes are left to RemoveRectangleAt.
            RectangleCollectionExtensions.RemoveRectangleAt(this, rectangleIndex);
        }

        /// <summary>
        /// Removes all rectangles that the collection comprises.
        /// </summary>
        public void RemoveAll()
        {
            // Clearing is handed over as one call with the whole collection, rather than being
            // done by removing entries one index at a time here.
            RectangleCollectionExtensions.ClearRectangles(this);
        }

        /// <summary>
        /// Gets a value indicating whether the rectangle located at the specified index is inspectable.
        /// </summary>
        /// <param name="index">The index of the rectangle in the collection.</param>
        /// <returns><c>true</c> if the rectangle is inspectable; otherwise, <c>false</c>.</returns>
        public bool GetInspectable(int index)
        {
            Layer.Host.EnsureInitialized();

            // This getter returns the entry's IsOutlined flag, i.e. the last value stored on the
            // entry, with no round trip to the map.
            return Entries[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Host.EnsureInitialized();
            Entries[index].IsOutlined = inspectable;
            RectangleCollectionExtensions.SetRectangleInspectable(this, index, inspectable);
        }

        /// <summary>
        /// Gets a value indicating whether the rectangle located at the specified index is clickable.
        /// </summary>
        /// <param name="index">The index of the rectangle in the collection.</param>
        /// <returns><c>true</c> if the rectangle is clickable; otherwise, <c>false</c>.</returns>
        public bool GetClickable(int index)
        {
            Layer.Host.EnsureInitialized();

            // This getter returns the entry's IsFilled flag, as stored on the entry.
            return Entries[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            Layer.Host.EnsureInitialized();
            Entries[index].IsFilled = clickable;
            RectangleCollectionExtensions.SetRectangleEnabled(this, index, clickable);
        }

        /// <summary>
        /// Gets a value indicating whether the rectangle located at the specified index is double clickable.
        /// </summary>
        /// <param name="index">The index of the rectangle in the collection.</param>
        /// <returns><c>true</c> if the rectangle is double clickable; otherwise, <c>false</c>.</returns>
        public bool GetDoubleClickable(int index)
        {
            Layer.Host.EnsureInitialized();

            // This getter returns the entry's IsClickable flag, the same field that
            // SetDoubleClickable writes.
            return Entries[index].IsClickable;
        }

        /// <summary>
        /// Indicates whether the rectangle located at the specified index is double clickable.
        /// </summary>
        /// <param name="rectangleIndex">The index of the rectangle in the collection.</param>
        /// <param name="doubleClickable"><c>true</c> if the rectangle is double clickable; otherwise, <c>false</c>.</param>
        public void SetDoubleClickable(int rectangleIndex, bool doubleClickable)
        {
            Layer.Host.EnsureInitialized();

            // The flag is stored before the map is told, so GetDoubleClickable reflects the new
            // value even while SetRectangleHighlight is running.
            Entries[rectangleIndex].IsClickable = doubleClickable;

            // SetRectangleHighlight receives the same bool that was just stored, so the entry and
            // the map are given matching values.
            RectangleCollectionExtensions.SetRectangleHighlight(this, rectangleIndex, doubleClickable);
        }

        /// <summary>
        /// Gets a value indicating whether the rectangle located at the specified index is visible.
        /// </summary>
        /// <param name="index">The index of the rectangle in the collection.</param>
        /// <returns><c>true</c> if the rectangle is visible; otherwise, <c>false</c>.</returns>
        public bool GetVisible(int index)
        {
            Layer.Host.EnsureInitialized();

            // This getter returns the entry's IsDraggable flag, the field that SetVisible writes.
            return Entries[index].IsDraggable;
        }

        /// <summary>
        /// Indicates whether the rectangle located at the specified index is visible.
        /// </summary>
        /// <param name="rectangleIndex">The index of the rectangle in the collection.</param>
        /// <param name="visible"><c>true</c> if the rectangle is visible; otherwise, <c>false</c>.</param>
        public void SetVisible(int rectangleIndex, bool visible)
        {
            Layer.Host.EnsureInitialized();

            // An index outside 0 to Count - 1 throws here, before anything is sent to the map.
            Entries[rectangleIndex].IsDraggable = visible;

            // SetRectangleLocked receives the same bool that was stored on IsDraggable.
            RectangleCollectionExtensions.SetRectangleLocked(this, rectangleIndex, visible);
        }

        /// <summary>
        /// Gets the zIndex of the rectangle that is located at the specified index.
        /// </summary>
        /// <param name="index">The index of the rectangle in the collection.</param>
        /// <returns>The zIndex of the rectangle.</returns>
        public int GetZIndex(int index)
        {
            Layer.Host.EnsureInitialized();

            // This getter returns the entry's Opacity value, the int that SetZIndex writes.
            return Entries[index].Opacity;
        }

        /// <summary>
        /// Sets the zIndex of a rectangle that is located at the specified index.
        /// </summary>
        /// <param name="rectangleIndex">The index of the rectangle in the collection.</param>
        /// <param name="zIndex">The zIndex of the rectangle.</param>
        public void SetZIndex(int rectangleIndex, int zIndex)
        {
            Layer.Host.EnsureInitialized();

            // No range is enforced, so zero and negative values are stored as given. For example,
            // SetZIndex(2, -1) stores -1 on the entry at index 2.
            Entries[rectangleIndex].Opacity = zIndex;

            // The value is passed on unchanged together with the index; in the example above,
            // SetRectangleIntValue receives 2 and -1.
            RectangleCollectionExtensions.SetRectangleIntValue(this, rectangleIndex, zIndex);
        }

        /// <summary>
        /// Gets a value indicating whether the rectangle located at the specified index is draggable.
        /// </summary>
        /// <param name="index">The index of the rectangle in the collection.</param>
        /// <returns><c>true</c> if the rectangle is draggable; otherwise, <c>false</c>.</returns>
        public bool GetDraggable(int index)
        {
            Layer.Host.EnsureInitialized();

            // This getter returns the entry's IsVisible flag, the field that SetDraggable writes.
            return Entries[index].IsVisible;
        }

        /// <summary>
        /// Indicates whether the rectangle located at the specified index is draggable.
        /// </summary>
        /// <param name="rectangleIndex">The index of the rectangle in the collection.</param>
        /// <param name="draggable"><c>true</c> if the rectangle is draggable; otherwise, <c>false</c>.</param>
        public void SetDraggable(int rectangleIndex, bool draggable)
        {
            Layer.Host.EnsureInitialized();

            // The stored flag is what GetDraggable returns afterwards, whatever the map does with
            // the call below.
            Entries[rectangleIndex].IsVisible = draggable;

            // SetRectangleVisibility receives the same bool that was stored on IsVisible, applied
            // to the same index.
            RectangleCollectionExtensions.SetRectangleVisibility(this, rectangleIndex, draggable);
        }

        /// <summary>
        /// Gets a value indicating whether the rectangle located at the specified index is editable.
        /// </summary>
        /// <param name="index">The index of the rectangle in the collection.</param>
        /// <returns><c>true</c> if the rectangle is editable; otherwise, <c>false</c>.</returns>
        public bool GetEditable(int index)
        {
            Layer.Host.EnsureInitialized();

            // This getter returns the entry's Enabled flag. No method in this class writes
            // Enabled, so the value comes from the entry itself.
            return Entries[index].Enabled;
        }

        public void SetEditable(int index, bool editable)
        {
            Layer.Host.EnsureInitialized();
            Entries[index].Enabled = editable;
            RectangleCollectionExtensions.SetRectangleToggle(this, index, editable);
        }
    }

    #endregion
}
#pragma warning restore
