/*
 * Holds one clustering pin layer's letter pins as display sets in a list, and passes every change
 * on to the map through ClusterableCharPinCollectionExtensions. Most calls first run
 * Layer.Source.EnsureInitialized, then change the stored set, then pass the pin's list index to
 * the matching map call. The list position is therefore the key shared by both sides. Per-pin
 * flags are stored in display-set fields that Add pairs with layer defaults, and the getters and
 * setters read and write them through the same pairing.
 */
using System.Collections.Generic;

using Calvobex.GoogleMap.Features.Markers.Legacy;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy
{
    public class ClusterableCharPinCollection : IIndexedCollection
    {
        /// <summary>
        /// Owning layer, set once in the constructor; its Source, defaults and flags are read on
        /// every add and change.
        /// </summary>
        ClusterableCharPinLayer clusterableCharPinLayer;
        internal ClusterableCharPinLayer Layer
        {
            get { return clusterableCharPinLayer; }
            private set { clusterableCharPinLayer = value; }
        }

        /// <summary>
        /// Backing list whose positions are the indexes every method takes; an index outside
        /// 0..Count-1 makes the list indexer throw ArgumentOutOfRangeException.
        /// </summary>
        List<CharPinDisplaySet> clusterableCharPins;
        internal List<CharPinDisplaySet> Pins
        {
            get { return clusterableCharPins; }
            private set { clusterableCharPins = value; }
        }
        internal ClusterableCharPinCollection(ClusterableCharPinLayer clusterableCharPinLayer)
        {
            Layer = clusterableCharPinLayer;
            Pins = new List<CharPinDisplaySet>();
        }
        /// <summary>
        /// Returns the pin itself, not its display set; modes and settings are reached through the
        /// other methods.
        /// </summary>
        public CharPin this[int i] { get { return Pins[i].CharPinFeature; } }
        public int Count { get { return Pins.Count; } }
        /// <summary>
        /// Takes the mode as an argument, so settings of a mode other than the current DisplayMode
        /// can be read.
        /// </summary>
        public CharPinDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
        {
            return Pins[index].GetModeSettings(displayMode);
        }
        public DisplayModeOption GetDisplayMode(int index)
        {
            return Pins[index].DisplayMode;
        }
        /// <summary>
        /// Wraps the pin with the layer's normal and highlight settings and starts it in Normal
        /// mode. The flag fields copy layer defaults in a fixed pairing that the getters and
        /// setters below rely on: IsOutlined holds inspectable, IsFilled clickable, IsClickable
        /// double-clickable, IsVisible draggable, IsDraggable visible, Opacity the z-index and
        /// Active show-description.
        /// </summary>
        public void Add(CharPin charPin)
        {
            // Every changing call starts this way, so the layer's source is ready before the list
            // or the map is touched.
            Layer.Source.EnsureInitialized();

            CharPinDisplaySettings normalDisplaySettings = Layer.MarkerDisplaySettings;
            CharPinDisplaySettings highlightDisplaySettings = Layer.MarkerHighlightDisplaySettings;
            CharPinDisplaySet clusterableCharPin = new CharPinDisplaySet(charPin,
                                                                Calvobex.GoogleMap.DisplaySettings.DisplayModeOption.Normal,
                                                                normalDisplaySettings,
                                                                highlightDisplaySettings);
            clusterableCharPin.IsOutlined = Layer.MarkerInspectable;
            clusterableCharPin.IsFilled = Layer.MarkerClickable;
            clusterableCharPin.IsClickable = Layer.MarkerDoubleClickable;
            clusterableCharPin.IsVisible = Layer.MarkerDraggable;
            clusterableCharPin.IsDraggable = Layer.Visible;
            clusterableCharPin.Opacity = Layer.ZIndex;
            clusterableCharPin.Active = Layer.ShowMarkerDescription;
            
            // Added to the list before the map call, so the new pin sits at index Count-1 when the
            // map learns of it; with two pins already stored it becomes index 2.
            Pins.Add(clusterableCharPin);

            ClusterableCharPinCollectionExtensions.AddClusterablePin(this, clusterableCharPin);
        }
        /// <summary>
        /// Same as the other Add, but the caller picks the starting mode and both settings; the
        /// flags still come from the layer.
        /// </summary>
        public void Add(CharPin charPin, DisplayModeOption displayMode, CharPinDisplaySettings displaySettings, CharPinDisplaySettings highlightDisplaySettings)
        {
            Layer.Source.EnsureInitialized();

            CharPinDisplaySet clusterableCharPin = new CharPinDisplaySet(charPin, displayMode, displaySettings, highlightDisplaySettings);
            clusterableCharPin.IsOutlined = Layer.MarkerInspectable;
            clusterableCharPin.IsFilled = Layer.MarkerClickable;
            clusterableCharPin.IsClickable = Layer.MarkerDoubleClickable;
            clusterableCharPin.IsVisible = Layer.MarkerDraggable;
            clusterableCharPin.IsDraggable = Layer.Visible;
            clusterableCharPin.Opacity = Layer.ZIndex;
            clusterableCharPin.Active = Layer.ShowMarkerDescription;

            Pins.Add(clusterableCharPin);

            ClusterableCharPinCollectionExtensions.AddClusterablePin(this, clusterableCharPin);
        }
        /// <summary>
        /// Replaces settings only for the given mode; the map is updated even if that mode is not
        /// the one showing.
        /// </summary>
        public void SetDisplaySettings(int index, DisplayModeOption displayMode, CharPinDisplaySettings displaySettings)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].SetModeSettings(displayMode, displaySettings);

            ClusterableCharPinCollectionExtensions.UpdateClusterablePin(this, index, Pins[index]);
        }
        public void SetDisplayMode(int index, DisplayModeOption displayMode)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].DisplayMode = displayMode;

            ClusterableCharPinCollectionExtensions.UpdateClusterablePin(this, index, Pins[index]);
        }
        public void SetDescription(int index, string description)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].CharPinFeature.Description = description;

            ClusterableCharPinCollectionExtensions.UpdateClusterablePin(this, index, Pins[index]);
        }
        public void SetText(int index, string text)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].CharPinFeature.Text = text;

            ClusterableCharPinCollectionExtensions.UpdateClusterablePin(this, index, Pins[index]);
        }
        /// <summary>
        /// Sets both modes' settings, the text and the description, then sends a single update
        /// rather than one per field.
        /// </summary>
        public void SetOptions(int index, string text, string description,
                               CharPinDisplaySettings displaySettings, CharPinDisplaySettings highlightDisplaySettings)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].SetModeSettings(DisplayModeOption.Normal, displaySettings);
            Pins[index].CharPinFeature.Description = description;
            Pins[index].SetModeSettings(DisplayModeOption.Highlight, highlightDisplaySettings);
            Pins[index].CharPinFeature.Text = text;

            ClusterableCharPinCollectionExtensions.UpdateClusterablePin(this, index, Pins[index]);
        }
        public void RemoveAll()
        {
            Layer.Source.EnsureInitialized();

            ClusterableCharPinCollectionExtensions.ClearClusterablePins(this);

            Pins.Clear();
        }
        /// <summary>
        /// The map is told first, while index still names this pin in Pins. After RemoveAt every
        /// later pin moves down one place, so with three pins, removing 0 makes the old index 1
        /// become 0 for all later calls.
        /// </summary>
        public void Remove(int index)
        {
            Layer.Source.EnsureInitialized();

            ClusterableCharPinCollectionExtensions.RemoveClusterablePinById(this, index);

            Pins.RemoveAt(index);
        }
        public bool GetInspectable(int index)
        {
            Layer.Source.EnsureInitialized();

            return Pins[index].IsOutlined;
        }
        /// <summary>
        /// Stores the flag in IsOutlined, the field Add filled from the layer's inspectable
        /// default, and pushes just that state to the map.
        /// </summary>
        public void SetInspectable(int index, bool inspectable)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].IsOutlined = inspectable;

            ClusterableCharPinCollectionExtensions.SetClusterablePinState(this, index, inspectable);
        }
        public bool GetClickable(int index)
        {
            Layer.Source.EnsureInitialized();

            return Pins[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            Layer.Source.EnsureInitialized();
            Pins[index].IsFilled = clickable;
            ClusterableCharPinCollectionExtensions.SetClusterablePinEnabled(this, index, clickable);
        }

        /// <summary>
        /// Double-clickable is kept in IsClickable, per the pairing set up in Add.
        /// </summary>
        public bool GetDoubleClickable(int index)
        {
            Layer.Source.EnsureInitialized();

            return Pins[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            Layer.Source.EnsureInitialized();
            Pins[index].IsClickable = doubleClickable;
            ClusterableCharPinCollectionExtensions.SetClusterablePinDraggable(this, index, doubleClickable);
        }

        /// <summary>
        /// Visibility is kept in IsDraggable, per the same pairing.
        /// </summary>
        public bool GetVisible(int index)
        {
            Layer.Source.EnsureInitialized();

            return Pins[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].IsDraggable = visible;

            ClusterableCharPinCollectionExtensions.SetClusterablePinVisible(this, index, visible);
        }

        /// <summary>
        /// Every stored pin takes the same value, and a single call reaches the map for the whole
        /// collection instead of one per pin.
        /// </summary>
        internal void SetAllVisible(bool visible)
        {
            Layer.Source.EnsureInitialized();

            foreach (CharPinDisplaySet clusterableCharPin in Pins)
            {
                clusterableCharPin.IsDraggable = visible;
            }
            ClusterableCharPinCollectionExtensions.SetClusterEnabled(this, visible);
        }

        /// <summary>
        /// The z-index is stored in the int field Opacity.
        /// </summary>
        public int GetZIndex(int index)
        {
            Layer.Source.EnsureInitialized();

            return Pins[index].Opacity;
        }
        public void SetZIndex(int index, int zIndex)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].Opacity = zIndex;

            ClusterableCharPinCollectionExtensions.SetClusterablePinZIndex(this, index, zIndex);
        }
        /// <summary>
        /// Gives every pin the same z-index value in Opacity, then passes that value to the map
        /// for each pin.
        /// </summary>
        internal void SetAllZIndex(int zIndex)
        {
            Layer.Source.EnsureInitialized();

            foreach (CharPinDisplaySet clusterableCharPin in Pins)
            {
                clusterableCharPin.Opacity = zIndex;
            }
            for (int i = 0; i < Pins.Count; i++)
            {
                ClusterableCharPinCollectionExtensions.SetClusterablePinZIndex(this, i, zIndex);
            }
        }
        /// <summary>
        /// Draggable is kept in IsVisible.
        /// </summary>
        public bool GetDraggable(int index)
        {
            Layer.Source.EnsureInitialized();

            return Pins[index].IsVisible;
        }
        public void SetDraggable(int index, bool draggable)
        {
            Layer.Source.EnsureInitialized();

            Pins[index].IsVisible = draggable;

            ClusterableCharPinCollectionExtensions.SetClusterablePinSelected(this, index, draggable);
        }
        /// <summary>
        /// Show-description is kept in Active, filled from the layer's ShowMarkerDescription in
        /// Add.
        /// </summary>
        public bool GetShowDescription(int index)
        {
            Layer.Source.EnsureInitialized();

            return Pins[index].Active;
        }

        public void SetShowDescription(int index, bool showDescription)
        {
            Layer.Source.EnsureInitialized();
            Pins[index].Active = showDescription;
            ClusterableCharPinCollectionExtensions.SetClusterablePinClickable(this, index, showDescription);
        }
    }
}
