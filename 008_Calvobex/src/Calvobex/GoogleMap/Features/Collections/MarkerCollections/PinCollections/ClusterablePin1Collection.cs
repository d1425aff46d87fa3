/*
 * Holds the per-pin state of one clusterable pin layer in insertion order and mirrors each change
 * to the map view. Every mutating method, and most getters, first calls the host's
 * EnsureInitialized. It then changes the stored Pin1MarkerState at a list index and passes the
 * collection, the index and the state to a PinClusterExtensions helper. A new pin starts with the
 * layer's current flags, z-index and description setting. The list position is how a pin is
 * addressed on both sides, so indexes shift when a pin is removed.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;
using Calvobex.GoogleMap.Features.Markers.Pins;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections
{
    public class ClusterablePin1Collection : IIndexedCollection
    {
        /// <summary>
        /// Parent layer. It supplies the host that must be initialized and the layer-wide defaults
        /// copied into each added pin.
        /// </summary>
        internal ClusterablePin1Layer Layer { get; private set; }

        /// <summary>
        /// Pin state in insertion order. An index into this list is what every other method and
        /// every view message uses to address a pin.
        /// </summary>
        internal List<Pin1MarkerState> Items { get; private set; }

        internal ClusterablePin1Collection(
            ClusterablePin1Layer parentLayer)
        {
            this.Layer = parentLayer;
            this.Items = new List<Pin1MarkerState>();
        }

        /// <summary>
        /// Reads local state only, without initializing the host. An index outside 0..Count-1
        /// throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public Pin1 this[int i]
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
        /// Returns the settings stored for the given mode without initializing the host or
        /// contacting the view.
        /// </summary>
        public Pin1DisplaySettings GetDisplaySettings(
            int index,
            DisplayModeOption displayMode)
        {
            return this.Items[index].GetDisplaySettings(displayMode);
        }

        public DisplayModeOption GetDisplayMode(int index)
        {
            return this.Items[index].DisplayMode;
        }

        public void Add(
            Pin1 pin,
            DisplayModeOption displayMode,
            Pin1DisplaySettings displaySettings,
            Pin1DisplaySettings highlightDisplaySettings)
        {
            this.Layer.Host.EnsureInitialized();

            // Layer values are copied once, when the pin is created. Each flag lives in a
            // differently named field, and the matching getters and setters use the same one:
            // inspectable in IsOutlined, clickable in IsFilled, double-clickable in IsClickable,
            // draggable in IsVisible, visible in IsDraggable, z-index in Opacity, show description
            // in Active.
            Pin1MarkerState internalPin
                = new Pin1MarkerState(
                    pin,
                    displayMode,
                    displaySettings,
                    highlightDisplaySettings)
                {
                    IsOutlined
                        = this.Layer.MarkerInspectable,
                    IsFilled
                        = this.Layer.MarkerClickable,
                    IsClickable
                        = this.Layer.MarkerDoubleClickable,
                    IsVisible
                        = this.Layer.MarkerDraggable,
                    IsDraggable
                        = this.Layer.Visible,
                    Opacity
                        = this.Layer.ZIndex,
                    Active
                        = this.Layer.ShowMarkerDescription,
                };

            // The pin is appended before the push, so it already has index Count - 1 when the view
            // is told; with three pins stored, the new one becomes index 3.
            this.Items.Add(internalPin);

            PinClusterExtensions.PushPinOptions(
                this,
                internalPin);
        }

        public void SetDisplaySettings(
            int index,
            DisplayModeOption displayMode,
            Pin1DisplaySettings displaySettings)
        {
            this.Layer.Host.EnsureInitialized();

            Pin1MarkerState internalPin
                = this.Items[index];

            // Only the settings for the given mode are replaced; the settings for the other mode
            // stay as they were.
            internalPin.SetDisplaySettings(
                displayMode,
                displaySettings);

            // The updated state is passed with its unchanged index to the view helper.
            PinClusterExtensions.PushPinLabel(
                this,
                index,
                internalPin);
        }

        public void SetDisplayMode(
            int index,
            DisplayModeOption displayMode)
        {
            this.Layer.Host.EnsureInitialized();

            Pin1MarkerState internalPin
                = this.Items[index];

            // Only the mode is changed; the stored settings for both modes are kept.
            internalPin.DisplayMode
                = displayMode;

            PinClusterExtensions.PushPinLabel(
                this,
                index,
                internalPin);
        }

        public void SetDescription(int index, string description)
        {
            this.Layer.Host.EnsureInitialized();

            Pin1MarkerState internalPin
                = this.Items[index];

            // The description is written onto Feature, the same object the indexer returns.
            internalPin.Feature.Description
                = description;

            PinClusterExtensions.PushPinLabel(
                this,
                index,
                internalPin);
        }

        public void SetOptions(
            int index,
            string text,
            string description,
            Pin1DisplaySettings displaySettings,
            Pin1DisplaySettings highlightDisplaySettings)
        {
            this.Layer.Host.EnsureInitialized();

            Pin1MarkerState internalPin
                = this.Items[index];

            // Normal settings, description, text and highlight settings are all updated before a
            // single push, so the view receives them together.
            internalPin.SetDisplaySettings(
               DisplayModeOption.Normal,
               displaySettings);

            internalPin.Feature.Description = description;

            internalPin.Feature.Text = text;

            internalPin.SetDisplaySettings(
               DisplayModeOption.Highlight,
               highlightDisplaySettings);

            PinClusterExtensions.PushPinLabel(
                this,
                index,
                internalPin);
        }

        public void RemoveAll()
        {
            this.Layer.Host.EnsureInitialized();

            PinClusterExtensions.SendPinReset(this);

            this.Items.Clear();
        }

        public void Remove(int index)
        {
            this.Layer.Host.EnsureInitialized();

            // The view is told while the index still names this pin. After RemoveAt every later
            // pin moves down one: removing index 1 of three pins turns the old index 2 into 1.
            PinClusterExtensions.SendPinIndex(this, index);

            this.Items.RemoveAt(index);
        }

        public bool GetInspectable(int index)
        {
            this.Layer.Host.EnsureInitialized();

            // Inspectable starts from the layer when the pin is added; SetInspectable changes it.
            return this.Items[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            this.Layer.Host.EnsureInitialized();
            this.Items[index].IsOutlined = inspectable;
            PinClusterExtensions.SendPinIntFlag(this, index, inspectable);
        }

        public bool GetClickable(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsFilled;
        }

        public void SetClickable(int index, bool clickable)
        {
            this.Layer.Host.EnsureInitialized();

            // The stored field and the view message take the same bool, keeping local state and
            // view in step.
            this.Items[index].IsFilled
                = clickable;

            PinClusterExtensions.SendPinDisplayFlag(this, index, clickable);
        }

        public bool GetDoubleClickable(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].IsClickable
                = doubleClickable;

            PinClusterExtensions.SendPinHoverFlag(this, index, doubleClickable);
        }

        public bool GetVisible(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].IsDraggable = visible;

            PinClusterExtensions.SendPinSelectionFlag(this, index, visible);
        }

        internal void SetAllVisible(bool visible)
        {
            this.Layer.Host.EnsureInitialized();

            // Every stored pin is changed first, then one message without an index is sent. With
            // no pins the loop does nothing, but the message is still sent.
            for(
                int i = 0;
                i < this.Items.Count;
                i++)
            {
                this.Items[i].IsDraggable
                    = visible;
            }

            PinClusterExtensions.SendPinBoolFlag(this, visible);
        }

        public int GetZIndex(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].Opacity;
        }

        public void SetZIndex(
            int index, int zIndex)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].Opacity = zIndex;

            PinClusterExtensions.SendPinIntPair(this, index, zIndex);
        }

        internal void SetAllZIndex(int zIndex)
        {
            this.Layer.Host.EnsureInitialized();

            // Same pattern as SetAllVisible: each stored z-index is overwritten, then one
            // collection-wide value is sent even when the list is empty.
            for(
                int i = 0;
                i < this.Items.Count;
                i++)
            {
                this.Items[i].Opacity
                    = zIndex;
            }

            PinClusterExtensions.SendPinIntValue(this, zIndex);
        }

        public bool GetDraggable(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            this.Layer.Host.EnsureInitialized();

            this.Items[index].IsVisible = draggable;

            PinClusterExtensions.SendPinLayerFlag(this, index, draggable);
        }

        public bool GetShowDescription(int index)
        {
            this.Layer.Host.EnsureInitialized();

            return this.Items[index].Active;
        }

        public void SetShowDescription(
            int index, bool showDescription)
        {
            this.Layer.Host.EnsureInitialized();

            // Whether the description may be shown is kept in Active and sent with the pin's
            // index.
            this.Items[index].Active
                = showDescription;

            PinClusterExtensions.SendPinEnabledFlag(this, index, showDescription);
        }
    }
}
