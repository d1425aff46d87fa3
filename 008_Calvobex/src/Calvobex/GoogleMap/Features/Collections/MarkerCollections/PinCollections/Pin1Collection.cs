/*
 * Holds the state of every pin on one Pin1Layer in a list whose positions serve as the pins'
 * indexes, and passes each change on to the map display through PinCollectionExtensions. Add
 * copies its starting flags from the layer. Each setter updates one entry and then sends either
 * the whole entry or a single flag, by index. The getters read the stored flags back. Every method
 * except the indexer, Count, GetDisplaySettings and GetDisplayMode first calls VerifyAccess on the
 * layer's owner.
 */
using System.Collections.Generic;

using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Markers.Pins;

namespace Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections
{
  /// <summary> This class represents a collection of pin1s </summary>
  public class Pin1Collection : IIndexedCollection
  {
    #region Properties

    internal Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers.Pin1Layer Layer { get; private set; }

    /// <summary>
    /// A pin's position in this list is the index that callers pass and that the display receives.
    /// Removing a pin shifts later pins down by one: removing index 1 of three pins turns the
    /// former index 2 into index 1.
    /// </summary>
    internal List<Pin1MarkerState> Entries { get; private set; }

    /// <summary>
    /// Returns the Pin1 feature, not its marker state. An out-of-range i throws from the list.
    /// </summary>
    public Pin1 this[int i]
    {
      get { return this.Entries[i].Feature; }
    }

    public int Count
    {
      get { return this.Entries.Count; }
    }

    #endregion Properties

    #region Constructors

    internal Pin1Collection(Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers.Pin1Layer pinLayer)
      : base()
    {
      this.Layer = pinLayer;
      this.Entries = new List<Pin1MarkerState>();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Unlike the setters, this reader and GetDisplayMode make no VerifyAccess call.
    /// </summary>
    public Pin1DisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
    {
      return this.Entries[index].GetDisplaySettings(displayMode);
    }

    public DisplayModeOption GetDisplayMode(int index)
    {
      return this.Entries[index].DisplayMode;
    }

    public void Add(Pin1 pin, DisplayModeOption displayMode, Pin1DisplaySettings displaySettings, Pin1DisplaySettings highlightDisplaySettings)
    {
      Pin1MarkerState dataPin;

      this.Layer.Owner.EnsureInitialized();

      // Each flag starts from the layer's current value but is stored under a differently named
      // field. Inspectable goes in IsOutlined, clickable in IsFilled, double-clickable in
      // IsClickable, draggable in IsVisible, layer visibility in IsDraggable, z-index in Opacity
      // and show-description in Active. The getters read these same fields.
      dataPin = new Pin1MarkerState(
        pin, displayMode, displaySettings, highlightDisplaySettings);
      dataPin.IsOutlined = this.Layer.MarkerInspectable;
      dataPin.IsFilled = this.Layer.MarkerClickable;
      dataPin.IsClickable = this.Layer.MarkerDoubleClickable;
      dataPin.IsVisible = this.Layer.MarkerDraggable;
      dataPin.IsDraggable = this.Layer.Visible;
      dataPin.Opacity = this.Layer.ZIndex;
      dataPin.Active = this.Layer.ShowMarkerDescription;

      // The entry is appended before the display is told, so the new pin's index equals the old
      // Count.
      this.Entries.Add(dataPin);
      PinCollectionExtensions.SendPinDisplay(this, dataPin);

      return;
    }

    public void SetDisplaySettings(int index, DisplayModeOption displayMode, Pin1DisplaySettings displaySettings)
    {
      this.Layer.Owner.EnsureInitialized();

      // Only the settings for the given display mode change, yet the whole entry is resent by
      // index.
      this.Entries[index].SetDisplaySettings(displayMode, displaySettings);
      PinCollectionExtensions.SendPinDisplayById(this, index, this.Entries[index]);

      return;
    }

    public void SetText(int index, string text)
    {
      this.Layer.Owner.EnsureInitialized();

      this.Entries[index].Feature.Text = text;
      PinCollectionExtensions.SendPinDisplayById(this, index, this.Entries[index]);

      return;
    }

    public void SetOptions(int index, string text, string description, Pin1DisplaySettings displaySettings, Pin1DisplaySettings highlightDisplaySettings)
    {
      this.Layer.Owner.EnsureInitialized();

      this.Entries[index].Feature.Text = text;
      this.Entries[index].Feature.Description = description;
      // Text, description, and both the Normal and Highlight settings are replaced before one
      // combined update is sent.
      this.Entries[index].SetDisplaySettings(
        DisplayModeOption.Normal,
        displaySettings);
      this.Entries[index].SetDisplaySettings(
        DisplayModeOption.Highlight,
        highlightDisplaySettings);
      PinCollectionExtensions.SendPinDisplayById(this, index, this.Entries[index]);

      return;
    }

    public void Remove(int index)
    {
      this.Layer.Owner.EnsureInitialized();

      // An invalid index throws here, before any notification. Otherwise the display is told the
      // index that was just removed.
      this.Entries.RemoveAt(index);
      PinCollectionExtensions.NotifyPinRemoved(this, index);

      return;
    }

    public void RemoveAll()
    {
      this.Layer.Owner.EnsureInitialized();

      // Clears every entry and sends a single clear notice instead of one removal per pin.
      this.Entries.Clear();
      PinCollectionExtensions.NotifyPinCleared(this);

      return;
    }

    public bool GetInspectable(int index)
    {
      this.Layer.Owner.EnsureInitialized();

      return this.Entries[index].IsOutlined;
    }

    public void SetInspectable(int index, bool inspectable)
    {
      this.Layer.Owner.EnsureInitialized();

      this.Entries[index].IsOutlined = inspectable;
      // Each setter uses its own notify method, which carries only the index and the new value,
      // not the whole entry.
      PinCollectionExtensions.NotifyPinState(this, index, inspectable);

      return;
    }

    public bool GetClickable(int index)
    {
      this.Layer.Owner.EnsureInitialized();

      return this.Entries[index].IsFilled;
    }

    public void SetClickable(int index, bool clickable)
    {
      this.Layer.Owner.EnsureInitialized();

      this.Entries[index].IsFilled = clickable;
      PinCollectionExtensions.NotifyPinStateTwo(this, index, clickable);

      return;
    }

    public bool GetDoubleClickable(int index)
    {
      this.Layer.Owner.EnsureInitialized();

      return this.Entries[index].IsClickable;
    }

    public void SetDoubleClickable(int index, bool doubleClickable)
    {
      this.Layer.Owner.EnsureInitialized();

      this.Entries[index].IsClickable = doubleClickable;
      PinCollectionExtensions.NotifyPinStateThree(this, index, doubleClickable);

      return;
    }

    public bool GetVisible(int index)
    {
      this.Layer.Owner.EnsureInitialized();

      // Visibility is read from IsDraggable and z-index from Opacity. Add sets both from the
      // layer, and SetVisible and SetZIndex change them afterwards.
      return this.Entries[index].IsDraggable;
    }

    public void SetVisible(int index, bool visible)
    {
        this.Layer.Owner.EnsureInitialized();
        this.Entries[index].IsDraggable = visible;
        PinCollectionExtensions.NotifyPinStateFour(this, index, visible);
    }

    public int GetZIndex(int index)
    {
      this.Layer.Owner.EnsureInitialized();

      return this.Entries[index].Opacity;
    }

    public void SetZIndex(int index, int zIndex)
    {
        this.Layer.Owner.EnsureInitialized();
        this.Entries[index].Opacity = zIndex;
        PinCollectionExtensions.NotifyPinIntValue(this, index, zIndex);
    }

    public bool GetDraggable(int index)
    {
      this.Layer.Owner.EnsureInitialized();

      return this.Entries[index].IsVisible;
    }

    public void SetDraggable(int index, bool draggable)
    {
      this.Layer.Owner.EnsureInitialized();

      // Draggable is stored in IsVisible, which GetDraggable reads back.
      this.Entries[index].IsVisible = draggable;
      PinCollectionExtensions.NotifyPinStateFive(this, index, draggable);

      return;
    }

    public bool GetShowDescription(int index)
    {
      this.Layer.Owner.EnsureInitialized();

      return this.Entries[index].Active;
    }

    public void SetShowDescription(int index, bool showDescription)
    {
      this.Layer.Owner.EnsureInitialized();

      this.Entries[index].Active = showDescription;
      PinCollectionExtensions.NotifyPinStateSix(this, index, showDescription);

      return;
    }

    #endregion Methods
  }
}
