/*
 * Translates operations on a CharPinCollection into calls on the map page's script functions.
 * Every method invokes through collection.Layer.Owner and passes the layer's Id first, so the page
 * can find the layer; calls on a single pin then give its index. AddCharPin creates a pin with its
 * full appearance and state, UpdateCharPin resends only the appearance of an existing pin, and
 * each Set method changes one property. Nothing is returned, and the methods do no bounds or null
 * checks of their own.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

/// <summary>
/// CharPinCollection: Native Invokers
/// </summary>
internal static class CharPinCollectionExtensions
{
    #region Native Invokers

    /// <summary>
    /// Resolves the settings for the pin's current DisplayMode, builds the icon URL from them, and
    /// sends position, appearance and all state flags in one call. The page reads the arguments by
    /// position, so their order must match the script function exactly. The label height is always
    /// the Large marker height plus the stroke extension, whatever the pin's own size.
    /// </summary>
    internal static void AddCharPin(this CharPinCollection collection, CharPinDisplaySet pin)
    {
        CharPinDisplaySettings settings = pin.GetModeSettings(pin.DisplayMode);

        string url = InfoWindowBuilder.CharPinUrl(pin.CharPinFeature, settings);

        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_add_pin_char, new object[] {
            collection.Layer.Id,
            pin.CharPinFeature.Lat,
            pin.CharPinFeature.Lng,
            url,
            0,
            0,
            ColorConverter.ToHexString(settings.TextColor),
            MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(EMarkerSize.Large) + CharPinDisplaySettings.StrokeWeightExtension,
            CharPinDisplaySettings.StrokeStyleExtension,
            pin.CharPinFeature.Description,
            pin.Active,
            pin.IsOutlined,
            pin.IsFilled,
            pin.IsClickable,
            pin.IsDraggable,
            pin.Opacity,
            pin.IsVisible,
        });
    }

    /// <summary>
    /// Addresses the pin by index instead of by coordinates and sends only the appearance
    /// arguments. Position and the state flags are not part of this call; they are changed through
    /// SetPinPosition and the other Set methods.
    /// </summary>
    internal static void UpdateCharPin(this CharPinCollection collection, int index, CharPinDisplaySet pin)
    {
        CharPinDisplaySettings settings = pin.GetModeSettings(pin.DisplayMode);

        string url = InfoWindowBuilder.CharPinUrl(pin.CharPinFeature, settings);

        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_insert_pin_char, new object[] {
            collection.Layer.Id,
            index,
            url,
            0,
            0,
            ColorConverter.ToHexString(settings.TextColor),
            MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(EMarkerSize.Large) + CharPinDisplaySettings.StrokeWeightExtension,
            CharPinDisplaySettings.StrokeStyleExtension,
            pin.CharPinFeature.Description,
        });
    }

    /// <summary>
    /// Sends method_enable_char_marker_cinfow, not method_enable_char_marker, which SetPinEnabled
    /// uses.
    /// </summary>
    internal static void SetPinState(this CharPinCollection collection, int index, bool value)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_enable_char_marker_cinfow, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetPinEnabled(this CharPinCollection collection, int index, bool value)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_enable_char_marker, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetPinDraggable(this CharPinCollection collection, int index, bool value)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_make_draggable_char, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetPinVisible(this CharPinCollection collection, int index, bool value)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_show_char_marker, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetPinZIndex(this CharPinCollection collection, int index, int zIndex)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_zindex_char_marker, new object[] {
            collection.Layer.Id,
            index,
            zIndex,
        });
    }

    /// <summary>
    /// Selection is sent as method_make_flat_char_marker, while SetPinClickable sends
    /// method_make_float_char_marker. The two names differ by one letter, so keep them apart when
    /// editing.
    /// </summary>
    internal static void SetPinSelected(this CharPinCollection collection, int index, bool value)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_make_flat_char_marker, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetPinClickable(this CharPinCollection collection, int index, bool value)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_make_float_char_marker, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetPinPosition(this CharPinCollection collection, int index, double lat, double lng)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_position_set_char_marker, new object[] {
            collection.Layer.Id,
            index,
            lat,
            lng,
        });
    }

    /// <summary>
    /// Sends only the layer Id and the index, through method_char_marker_hop.
    /// </summary>
    internal static void RemovePin(this CharPinCollection collection, int index)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_char_marker_hop, new object[] {
            collection.Layer.Id,
            index,
        });
    }

    /// <summary>
    /// Sends only the layer Id, so every pin of this layer is addressed at once rather than one
    /// index at a time.
    /// </summary>
    internal static void ClearPins(this CharPinCollection collection)
    {
        collection.Layer.Owner.InvokeMember(CalvobexConstants.method_clear_char_markers, new object[] {
            collection.Layer.Id,
        });
    }

    #endregion
}
