/*
 * Keeps an ordered list of per-pin state records for one clusterable pin layer and passes every
 * change on to the helpers in ClusterablePin3CollectionExtensions. Adding a pin wraps it in a
 * Pin3MarkerState, copies seven flags from the layer onto it, appends it and then announces it, so
 * a pin's index is its insertion position. Setters change the stored record first and then hand
 * the collection, index and new value to one helper call, while getters read the record back.
 * Nearly every member calls EnsureInitialized on the layer's owner before touching Entries, but
 * the indexer, Count, GetDisplaySettings and GetDisplayMode do not.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Markers.Pins;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections
{
    /// <summary>
    /// Indexes run from 0 to Count - 1 in insertion order, and there is no single-pin removal, so
    /// an index stays tied to its pin until RemoveAll clears everything.
    /// </summary>
    public class ClusterablePin3Collection : IIndexedCollection
    {
        /// <summary>
        /// Set once in the constructor; its defaults seed each new entry and its Owner is
        /// initialized before each operation.
        /// </summary>
        internal ClusterablePin3Layer Layer { get; private set; }
        /// <summary>
        /// One state record per pin, in the same order as the indexes callers use; every getter and
        /// setter below goes through this list.
        /// </summary>
        internal List<Pin3MarkerState> Entries { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clusterablePin3Layer">Clusterable 3-point pin layer</param>
        internal ClusterablePin3Collection(ClusterablePin3Layer clusterablePin3Layer)
        {
            Layer = clusterablePin3Layer;
            // The list starts empty, so Count is 0 until the first Add.
            Entries = new List<Pin3MarkerState>();
        }

        /// <summary>
        /// Gets a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Clusterable 3-point pin</returns>
        public Pin3 this[int index] => Entries[index].Feature;

        /// <summary>
        /// Gets the number
        /// </summary>
        public int Count => Entries.Count;

        /// <summary>
        /// Gets the display settings of a pin by index and display mode
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="displayMode">Display mode</param>
        /// <returns>Display settings of a clusterable 3-point pin</returns>
        public Pin3DisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            // Reads the settings stored for the requested mode without calling EnsureInitialized;
            // an index outside 0 to Count - 1 makes the List indexer throw
            // ArgumentOutOfRangeException, as it does in every indexed member here.
            return Entries[index].GetDisplaySettings(displayMode);
        }

        /// <summary>
        /// Gets the display mode of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Display mode</returns>
        public DisplayModeOption GetDisplayMode(int index)
        {
            return Entries[index].DisplayMode;
        }

        /// <summary>
        /// Adds a pin to the collection
        /// </summary>
        /// <param name="pin">Clusterable 3-point pin</param>
        public void Add(Pin3 pin)
        {
            Layer.Owner.EnsureInitialized();

            var displaySettings = Layer.MarkerDisplaySettings;
            var highlightDisplaySettings = Layer.MarkerHighlightDisplaySettings;
            // New pins start in Displayed mode with the normal and highlight settings the layer
            // holds at the moment of adding.
            var clusterablePin3Info = new Pin3MarkerState(pin, DisplayModeOption.Normal, displaySettings, highlightDisplaySettings);
            // Each layer default goes onto a differently named record property: inspectable into
            // IsOutlined, clickable into IsFilled, double-clickable into IsClickable, draggable
            // into IsVisible, layer visibility into IsDraggable, ZIndex into Opacity and
            // description display into Active; the per-index getters and setters below use these
            // same pairings.
            clusterablePin3Info.IsOutlined = Layer.MarkerInspectable;
            clusterablePin3Info.IsFilled = Layer.MarkerClickable;
            clusterablePin3Info.IsClickable = Layer.MarkerDoubleClickable;
            clusterablePin3Info.IsVisible = Layer.MarkerDraggable;
            clusterablePin3Info.IsDraggable = Layer.Visible;
            clusterablePin3Info.Opacity = Layer.ZIndex;
            clusterablePin3Info.Active = Layer.ShowMarkerDescription;
            // Appending gives the new pin index Count - 1; with three pins already present it
            // becomes index 3.
            Entries.Add(clusterablePin3Info);

            // Called after the append, so the helper receives a collection whose Count already
            // includes the new record.
            ClusterablePin3CollectionExtensions.SendClusterLabel(this, clusterablePin3Info);
        }
        /// <summary>
        /// Adds a pin to the collection
        /// </summary>
        /// <param name="pin">Clusterable 3-point pin</param>
        /// <param name="displayMode">Display mode</param>
        /// <param name="displaySettings">Display settings</param>
        public void Add(Pin3 pin, DisplayModeOption displayMode, Pin3DisplaySettings displaySettings, Pin3DisplaySettings highlightDisplaySettings)
        {
            Layer.Owner.EnsureInitialized();

            // Unlike the first overload, the caller chooses the starting mode and both settings
            // objects, but the seven flags below still come from the layer.
            var clusterablePin3Info = new Pin3MarkerState(pin, displayMode, displaySettings, highlightDisplaySettings);
            clusterablePin3Info.IsOutlined = Layer.MarkerInspectable;
            clusterablePin3Info.IsFilled = Layer.MarkerClickable;
            clusterablePin3Info.IsClickable = Layer.MarkerDoubleClickable;
            clusterablePin3Info.IsVisible = Layer.MarkerDraggable;
            clusterablePin3Info.IsDraggable = Layer.Visible;
            clusterablePin3Info.Opacity = Layer.ZIndex;
            clusterablePin3Info.Active = Layer.ShowMarkerDescription;

            Entries.Add(clusterablePin3Info);

            ClusterablePin3CollectionExtensions.SendClusterLabel(this, clusterablePin3Info);
        }

        /// <summary>
        /// Sets the display settings of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="displayMode">Display mode</param>
        /// <param name="displaySettings">Display settings</param>
        public void SetDisplaySettings(int index, DisplayModeOption displayMode, Pin3DisplaySettings displaySettings)
        {
            Layer.Owner.EnsureInitialized();

            // Stores the settings under the given mode, then the whole record and its index go to
            // SendClusterMarker.
            Entries[index].SetDisplaySettings(displayMode, displaySettings);

            ClusterablePin3CollectionExtensions.SendClusterMarker(this, index, Entries[index]);
        }


        /// <summary>
        /// Sets the display mode of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="displayMode">Display mode</param>
        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            Layer.Owner.EnsureInitialized();

            // Only the mode switches; the settings stored for each mode are left as they are
            // before SendClusterMarker receives the record.
            Entries[index].DisplayMode = displayMode;

            ClusterablePin3CollectionExtensions.SendClusterMarker(this, index, Entries[index]);
        }

        /// <summary>
        /// Sets the options of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="text">Text</param>
        /// <param name="displaySettings">Display settings</param>
        public void SetOptions(int index, string text, string description, Pin3DisplaySettings displaySettings, Pin3DisplaySettings highlightDisplaySettings)
        {
            Layer.Owner.EnsureInitialized();

            // Text and description are written onto the pin itself, then both the Displayed and
            // Highlighted settings are replaced, and a single SendClusterMarker call passes all
            // four changes on.
            Entries[index].Feature.Text = text;
            Entries[index].Feature.Description = description;
            Entries[index].SetDisplaySettings(DisplayModeOption.Normal, displaySettings);
            Entries[index].SetDisplaySettings(DisplayModeOption.Highlight, highlightDisplaySettings);

            ClusterablePin3CollectionExtensions.SendClusterMarker(this, index, Entries[index]);
        }


        /// <summary>
        /// Sets the location of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="lat">Latitude</param>
        /// <param name="lng">Longitude</param>
        public void SetLocation(int index, double lat, double lng)
        {
            Layer.Owner.EnsureInitialized();

            // Latitude and longitude go onto the pin, and the same two numbers go straight to
            // SetClusterPosition instead of a full record resend.
            Entries[index].Feature.Lat = lat;
            Entries[index].Feature.Lng = lng;

            ClusterablePin3CollectionExtensions.SetClusterPosition(this, index, lat, lng);
        }


        public void Remove(int index)
        {
            Layer.Owner.EnsureInitialized();

            Entries.RemoveAt(index);

            ClusterablePin3CollectionExtensions.RemoveCluster(this, index);
        }

        /// <summary>
        /// Removes all clusterable 3-point pins
        /// </summary>
        public void RemoveAll()
        {
            Layer.Owner.EnsureInitialized();

            // Clearing leaves Count at 0, so every previously valid index now throws; ResetCluster
            // then receives the empty collection.
            Entries.Clear();

            ClusterablePin3CollectionExtensions.ResetCluster(this);
        }

        /// <summary>
        /// Gets the inspectable of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Inspectable</returns>
        public bool GetInspectable(int index)
        {
            Layer.Owner.EnsureInitialized();

            // Inspectable is kept in IsOutlined, the property Add seeds from MarkerInspectable.
            return Entries[index].IsOutlined;
        }

        /// <summary>
        /// Sets the inspectable of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="inspectable">Inspectable</param>
        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Owner.EnsureInitialized();

            // The stored flag changes first, then the same value goes to SetClusterVisible for
            // this index.
            Entries[index].IsOutlined = inspectable;

            ClusterablePin3CollectionExtensions.SetClusterVisible(this, index, inspectable);
        }

        /// <summary>
        /// Gets the clickable of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Clickable</returns>
        public bool GetClickable(int index)
        {
            Layer.Owner.EnsureInitialized();

            // Clickable is kept in IsFilled; nothing in this collection sets it after Add, so it
            // keeps the layer's MarkerClickable value.
            return Entries[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsFilled = clickable;
            ClusterablePin3CollectionExtensions.SetClusterEnabled(this, index, clickable);
        }

        /// <summary>
        /// Gets the doubleClickable of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>DoubleClickable</returns>
        public bool GetDoubleClickable(int index)
        {
            Layer.Owner.EnsureInitialized();

            // Double-clickable is kept in IsClickable, which, like clickable, is only set in Add.
            return Entries[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            Layer.Owner.EnsureInitialized();
            Entries[index].IsClickable = doubleClickable;
            ClusterablePin3CollectionExtensions.SetClusterDraggable(this, index, doubleClickable);
        }

        /// <summary>
        /// Gets the visible of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Visible</returns>
        public bool GetVisible(int index)
        {
            Layer.Owner.EnsureInitialized();

            // Visibility is kept in IsDraggable, seeded from the layer's Visible flag.
            return Entries[index].IsDraggable;
        }

        /// <summary>
        /// Sets the visible of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="visible">Visible</param>
        public void SetVisible(int index, bool visible)
        {
            Layer.Owner.EnsureInitialized();

            Entries[index].IsDraggable = visible;

            // After the record is updated, the new visibility goes to SetClusterClickable for this
            // index.
            ClusterablePin3CollectionExtensions.SetClusterClickable(this, index, visible);
        }

        /// <summary>
        /// Sets the visible of the clusterable 3-point pins in the collection
        /// </summary>
        internal void SetAllVisible(bool visible)
        {
            Layer.Owner.EnsureInitialized();

            foreach (var clusterablePin3Info in Entries)
            {
                // Pin3MarkerState must be a class for this assignment through the loop variable to
                // compile, so the stored records themselves change.
                clusterablePin3Info.IsDraggable = visible;
            }
            // One call covers the whole collection instead of one call per pin.
            ClusterablePin3CollectionExtensions.SetAllClustersVisible(this, visible);
        }

        /// <summary>
        /// Gets the zIndex of the clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Clusterable 3-point pin zIndex</returns>
        public int GetZIndex(int index)
        {
            Layer.Owner.EnsureInitialized();

            // zIndex is kept in the integer Opacity property that Add seeds from the layer's
            // ZIndex.
            return Entries[index].Opacity;
        }

        /// <summary>
        /// Sets the zIndex of the clusterable 3-point pins in the collection
        /// </summary>
        internal void SetAllZIndex(int zIndex)
        {
            Layer.Owner.EnsureInitialized();

            foreach (var clusterablePin3Info in Entries)
            {
                // Every record gets the same value, for example 5 for all pins; there is no
                // per-index zIndex setter.
                clusterablePin3Info.Opacity = zIndex;
            }
            // SetClusterSize receives that single value once, with no index.
            ClusterablePin3CollectionExtensions.SetClusterSize(this, zIndex);
        }

        /// <summary>
        /// Gets the draggable of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Draggable</returns>
        public bool GetDraggable(int index)
        {
            Layer.Owner.EnsureInitialized();

            // Draggable is kept in IsVisible, seeded from MarkerDraggable.
            return Entries[index].IsVisible;
        }

        /// <summary>
        /// Sets the draggable of a clusterable 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="draggable">Draggable</param>
        public void SetDraggable(int index, bool draggable)
        {
            Layer.Owner.EnsureInitialized();

            Entries[index].IsVisible = draggable;

            // After the record changes, the flag goes to SetClusterLabelVisible for this index.
            ClusterablePin3CollectionExtensions.SetClusterLabelVisible(this, index, draggable);
        }

        /// <summary>
        /// Gets the showDescription of a 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>ShowDescription</returns>
        public bool GetShowDescription(int index)
        {
            Layer.Owner.EnsureInitialized();

            // Description display is kept in Active, seeded from ShowMarkerDescription.
            return Entries[index].Active;
        }

        /// <summary>
        /// Sets the showDescription of a 3-point pin by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="showDescription">ShowDescription</param>
        public void SetShowDescription(int index, bool showDescription)
        {
            Layer.Owner.EnsureInitialized();

            // Unlike the other setters, the helper runs before the record changes, so while
            // SetClusterOpacityEnabled runs Entries[index].Active still holds the previous value,
            // and if the helper throws, Active stays unchanged.
            ClusterablePin3CollectionExtensions.SetClusterOpacityEnabled(this, index, showDescription);
            Entries[index].Active = showDescription;
        }
    }
}
