/// <summary>
/// Pushes pin marker changes from the .NET side into a scripted map view. Every method takes the
/// bridge that owns the collection's layer, fills an object array with the layer id plus pin data,
/// and passes it to InvokeMember under a function name obtained from StringDecryptor. The two
/// update methods first work out the display settings, image path, label font size and label offset
/// from the marker state. The single-property setters send only the layer id, the pin index and one
/// value. None of the methods keep state between calls beyond the two static spacing fields.
/// </summary>
internal static class PinScriptExtensions
{
    /// <summary>
    /// Sends a full pin description for the state's feature, including position, image, label
    /// styling, text and the behaviour flags, so the script side gets everything needed for that
    /// pin in one call.
    /// </summary>
    internal static void UpdatePinLabel(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, Pin2MarkerState state)
    {
        string imagePath = null;
        int fontSize = 0;
        // The settings used throughout are the ones for the state's current DisplayMode, so a pin
        // in another mode gets that mode's size, colour and text position.
        Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings settings = state.GetDisplaySettings(state.DisplayMode);
        // The image path comes from the shared script bridge and depends only on the chosen
        // settings, not on the feature.
        imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath(settings);
        // fontSize starts as the label height for the pin size. It may be raised below and is then
        // sent as part of the font-size argument.
        fontSize = MarkerMetrics.GetLabelHeight(settings.Size);
        // The font family name is MarkerDisplaySettings.KeyPrefix. The same value is sent to the
        // script as the label's font argument, so both sides name the same family.
        using (System.Drawing.Font font = new System.Drawing.Font(Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix, (float)fontSize))
        {
            // The small scratch bitmap only provides a Graphics surface for measuring text. The
            // using blocks dispose the graphics, bitmap and font in reverse order of creation.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ResourceTable.GetInt(3), ResourceTable.GetInt(3)))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.MeasureString(state.Feature.Text, font);
                }
            }
        }
        System.Drawing.Point labelPosition;
        // A TextPosition of zero takes the fixed anchor point for the pin size. Any other value
        // takes a position computed from the text and the pin's radius.
        if (settings.TextPosition != 0)
        {
            // The increment is added before both layout and sending, so the computed position and
            // the font-size argument agree. For example, a label height of h gives a font size of
            // h plus FontSizeIncrement.
            fontSize += FontSizeIncrement;
            // The radius is cast to int, so any fractional part is dropped before layout.
            // LabelSpacing is passed as the gap argument.
            labelPosition = LabelLayout.ComputeLabelPosition(Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix, fontSize, state.Feature.Text, (int)MarkerMetrics.GetRadius(settings.Size), LabelSpacing);
        }
        else
        {
            labelPosition = Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings.GetAnchorPoint(settings.Size);
        }
        // The bridge comes from the layer's owner, so the call reaches the view that hosts this
        // collection.
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 60804);
        // Slot positions and the array length come from ResourceTable, so the argument order the
        // script expects is fixed by those table values, not by the order of these assignments.
        object[] args = new object[ResourceTable.GetInt(39)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = state.Feature.Lat;
        args[ResourceTable.GetInt(3)] = state.Feature.Lng;
        args[ResourceTable.GetInt(2)] = imagePath;
        args[ResourceTable.GetInt(6)] = labelPosition.X;
        args[ResourceTable.GetInt(12)] = labelPosition.Y;
        // The text colour is sent as a hex string from ColorConverter, not as a Color value.
        args[ResourceTable.GetInt(18)] = ColorConverter.ToHexString(settings.TextColor);
        args[ResourceTable.GetInt(14)] = Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix;
        // Adding an int to a string concatenates them, so this slot holds a string, not a number.
        args[ResourceTable.GetInt(19)] = fontSize + StringDecryptor.DecryptString("", 60236);
        args[ResourceTable.GetInt(31)] = state.Feature.Text;
        args[ResourceTable.GetInt(20)] = state.Feature.Description;
        args[ResourceTable.GetInt(34)] = state.Active;
        args[ResourceTable.GetInt(17)] = state.IsOutlined;
        args[ResourceTable.GetInt(15)] = state.IsFilled;
        args[ResourceTable.GetInt(35)] = state.IsClickable;
        args[ResourceTable.GetInt(36)] = state.IsDraggable;
        args[ResourceTable.GetInt(37)] = state.Opacity;
        args[ResourceTable.GetInt(38)] = state.IsVisible;
        // The script function receives the array as positional arguments. Any failure inside
        // InvokeMember propagates to the caller.
        bridge.InvokeMember(function, args);
    }
    /// <summary>
    /// FontSizeIncrement is read from ResourceTable during type initialisation, before any method
    /// here runs.
    /// </summary>
    private static readonly int FontSizeIncrement = ResourceTable.GetInt(3);
    /// <summary>
    /// LabelSpacing is passed to LabelLayout.ComputeLabelPosition only when TextPosition is
    /// non-zero.
    /// </summary>
    private static readonly int LabelSpacing = ResourceTable.GetInt(0);
    /// <summary>
    /// Restyles an existing pin addressed by index. It sends no coordinates and no behaviour flags,
    /// only image, label offset, colour, font, text and description.
    /// </summary>
    internal static void UpdatePinLabelAt(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, Pin2MarkerState state)
    {
        string imagePath = null;
        int fontSize = 0;
        Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin2DisplaySettings settings = state.GetDisplaySettings(state.DisplayMode);
        imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath(settings);
        fontSize = MarkerMetrics.GetLabelHeight(settings.Size);
        using (System.Drawing.Font font = new System.Drawing.Font(Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix, (float)fontSize))
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ResourceTable.GetInt(3), ResourceTable.GetInt(3)))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.MeasureString(state.Feature.Text, font);
                }
            }
        }
        System.Drawing.Point labelPosition;
        if (settings.TextPosition != 0)
        {
            fontSize += FontSizeIncrement;
            labelPosition = LabelLayout.ComputeLabelPosition(Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix, fontSize, state.Feature.Text, (int)MarkerMetrics.GetRadius(settings.Size), LabelSpacing);
        }
        else
        {
            labelPosition = Calvobex.GoogleMap.DisplaySettings.Markers.Pins.Pin1DisplaySettings.GetAnchorPoint(settings.Size);
        }
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 63333);
        // This array has a different length from the one in UpdatePinLabel because it carries
        // fewer fields.
        object[] args = new object[ResourceTable.GetInt(20)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        // The index identifies the pin inside the layer on the script side. It is passed without
        // any range check here.
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = imagePath;
        args[ResourceTable.GetInt(2)] = labelPosition.X;
        args[ResourceTable.GetInt(6)] = labelPosition.Y;
        args[ResourceTable.GetInt(12)] = ColorConverter.ToHexString(settings.TextColor);
        args[ResourceTable.GetInt(18)] = Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix;
        // Unlike UpdatePinLabel, this size string is built from a fresh GetLabelHeight call, so it
        // never includes FontSizeIncrement, even when the label position was computed with the
        // raised size.
        args[ResourceTable.GetInt(14)] = MarkerMetrics.GetLabelHeight(settings.Size) + StringDecryptor.DecryptString("", 62982);
        args[ResourceTable.GetInt(19)] = state.Feature.Text;
        args[ResourceTable.GetInt(31)] = state.Feature.Description;
        bridge.InvokeMember(function, args);
    }
    /// <summary>
    /// This setter and the ones after it share one pattern: layer id, pin index and a single value,
    /// sent under a different function name for each property.
    /// </summary>
    internal static void SetPinVisible(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, bool value)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 61123);
        object[] args = new object[ResourceTable.GetInt(2)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = value;
        bridge.InvokeMember(function, args);
    }
    internal static void SetPinDraggable(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, bool value)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 61693);
        object[] args = new object[ResourceTable.GetInt(2)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = value;
        bridge.InvokeMember(function, args);
    }
    internal static void SetPinClickable(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, bool value)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 60880);
        object[] args = new object[ResourceTable.GetInt(2)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = value;
        bridge.InvokeMember(function, args);
    }
    internal static void SetPinOptimized(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, bool value)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 61794);
        object[] args = new object[ResourceTable.GetInt(2)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = value;
        bridge.InvokeMember(function, args);
    }
    /// <summary>
    /// zIndex is sent as given. Ordering between pins is left to the script side.
    /// </summary>
    internal static void SetPinZIndex(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, int zIndex)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 62625);
        object[] args = new object[ResourceTable.GetInt(2)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = zIndex;
        bridge.InvokeMember(function, args);
    }
    internal static void SetPinTitleVisible(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, bool value)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 62414);
        object[] args = new object[ResourceTable.GetInt(2)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = value;
        bridge.InvokeMember(function, args);
    }
    internal static void SetPinRaised(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, bool value)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 58232);
        object[] args = new object[ResourceTable.GetInt(2)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = value;
        bridge.InvokeMember(function, args);
    }
    /// <summary>
    /// Latitude and longitude are sent as separate double arguments in the same call.
    /// </summary>
    internal static void SetPinPosition(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index, double lat, double lng)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 61769);
        object[] args = new object[ResourceTable.GetInt(6)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        args[ResourceTable.GetInt(3)] = lat;
        args[ResourceTable.GetInt(2)] = lng;
        bridge.InvokeMember(function, args);
    }
    /// <summary>
    /// Only the layer id and index are sent. Whether later pins are renumbered after removal is
    /// decided by the script, so callers should not assume indices stay stable.
    /// </summary>
    internal static void RemovePin(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection, int index)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 61095);
        object[] args = new object[ResourceTable.GetInt(3)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        args[ResourceTable.GetInt(1)] = index;
        bridge.InvokeMember(function, args);
    }
    /// <summary>
    /// Sends only the layer id, so it acts on the whole layer rather than on a single pin.
    /// </summary>
    internal static void ClearPins(this Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection collection)
    {
        BridgeBase bridge = collection.Layer.Owner;
        string function = StringDecryptor.DecryptString("", 57610);
        object[] args = new object[ResourceTable.GetInt(1)];
        args[ResourceTable.GetInt(0)] = collection.Layer.Id;
        bridge.InvokeMember(function, args);
    }
}
