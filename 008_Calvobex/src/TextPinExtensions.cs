/*
 * Mirrors the icon-pin calls for a text-pin collection. Each Set method invokes a script member
 * through Layer.Owner by a name from StringDecryptor.DecryptString, with the layer Id and pin
 * index first. SendAddedEvent and SendTextPinState build payloads from a TextPinDisplaySet, using
 * its current DisplayMode settings for the pin URL and text colour. The first identifies the pin
 * by latitude and longitude, the second by index.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

internal static class TextPinExtensions {

    internal static void SetTextPinFlag(this TextPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 61473), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetTextPinEnabled(this TextPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 61470), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetTextPinVisible(this TextPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 63145), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetTextPinDraggable(this TextPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 58886), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetTextPinOrder(this TextPinCollection collection, int index, int value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 63446), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetTextPinClickable(this TextPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 63410), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetTextPinOpacityFlag(this TextPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 61637), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetTextPinAnchor(this TextPinCollection collection, int index, double anchorX, double anchorY) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 59351), new object[]
    {
        collection.Layer.Id,
        index,//index
        anchorX,
        anchorY,
    });

    internal static void SetTextPinIndex(this TextPinCollection collection, int index) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 62492), new object[]
    {
        collection.Layer.Id,
        index,//index
    });

    /// <summary>
    /// Takes no index; the sole argument is the layer Id.
    /// </summary>
    internal static void ResetTextPins(this TextPinCollection collection) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 61832), new object[]
    {
        collection.Layer.Id
    });

    /// <summary>
    /// Identifies the new pin by Lat and Lng rather than by index. After the description come
    /// Active, IsOutlined, IsFilled, IsClickable, IsDraggable, Opacity and IsVisible. The receiving
    /// member reads arguments by position, so this order must match it.
    /// </summary>
    internal static void SendAddedEvent(this TextPinCollection collection, TextPinDisplaySet displaySet)
    {
        var settings = displaySet.GetModeSettings(displaySet.DisplayMode);
        // The member name comes from nameof, so renaming this method renames the script call. The
        // text colour comes from the mode settings rather than the fixed black used for icon pins,
        // and default(EMarkerSize) is the enum's zero value.
        collection.Layer.Owner.InvokeMember(nameof(SendAddedEvent), new object[]
        {
            collection.Layer.Id, displaySet.TextPinFeature.Lat, displaySet.TextPinFeature.Lng,
            InfoWindowBuilder.TextPinUrl(displaySet.TextPinFeature, settings), 0, 0,
            ColorConverter.ToHexString(settings.TextColor), MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(default(EMarkerSize)), displaySet.TextPinFeature.Description,
            displaySet.Active, displaySet.IsOutlined, displaySet.IsFilled, displaySet.IsClickable,
            displaySet.IsDraggable, displaySet.Opacity, displaySet.IsVisible
        });
    }

    internal static void SendTextPinState(this TextPinCollection collection, int index, TextPinDisplaySet displaySet)
    {
        // Sends the same payload as SendAddedEvent up to the description, but with the index in
        // place of Lat and Lng and without the trailing display flags.
        var settings = displaySet.GetModeSettings(displaySet.DisplayMode);
        // Also named by nameof, so the script member must be called SendTextPinState.
        collection.Layer.Owner.InvokeMember(nameof(SendTextPinState), new object[]
        {
            collection.Layer.Id, index, InfoWindowBuilder.TextPinUrl(displaySet.TextPinFeature, settings), 0, 0,
            ColorConverter.ToHexString(settings.TextColor), MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(default(EMarkerSize)), displaySet.TextPinFeature.Description
        });
    }
}
