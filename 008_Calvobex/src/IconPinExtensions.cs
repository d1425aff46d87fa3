/*
 * Sends per-pin settings for an icon-pin collection to script members invoked through Layer.Owner.
 * Each call carries the layer Id and, except ResetIconPins, a pin index. The Set methods differ
 * only in the member name taken from StringDecryptor.DecryptString and in the value they pass.
 * SendIconPinState instead builds a full display payload from an IconPinDisplaySet.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

internal static class IconPinExtensions {

    internal static void SetIconPinFlag(this IconPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 63366), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetIconPinEnabled(this IconPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 60083), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetIconPinVisible(this IconPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 57359), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetIconPinDraggable(this IconPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 58299), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetIconPinOrder(this IconPinCollection collection, int index, int value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 57994), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetIconPinClickable(this IconPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 61977), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    internal static void SetIconPinOpacityFlag(this IconPinCollection collection, int index, bool value) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 61495), new object[]
    {
        collection.Layer.Id,
        index,//index
        value//value
    });

    /// <summary>
    /// Anchor X and Y are passed as two separate doubles after the index, not as one object.
    /// </summary>
    internal static void SetIconPinAnchor(this IconPinCollection collection, int index, double anchorX, double anchorY) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 61132), new object[]
    {
        collection.Layer.Id,
        index,//index
        anchorX,
        anchorY,
    });

    /// <summary>
    /// Takes only the index with no value, so the receiving member gets just two arguments.
    /// </summary>
    internal static void SetIconPinIndex(this IconPinCollection collection, int index) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 59529), new object[]
    {
        collection.Layer.Id,
        index,//index
    });

    /// <summary>
    /// The sole argument is the layer Id; no pin index is passed.
    /// </summary>
    internal static void ResetIconPins(this IconPinCollection collection) => collection.Layer.Owner.InvokeMember(StringDecryptor.DecryptString("", 62855), new object[]
    {
        collection.Layer.Id
    });

    internal static void SendIconPinState(this IconPinCollection collection, int index, IconPinDisplaySet displaySet)
    {
        // The settings of the current DisplayMode feed the pin URL, so changing DisplayMode before
        // this call changes what is sent.
        var settings = displaySet.GetModeSettings(displaySet.DisplayMode);
        // Unlike the setters, the member name comes from nameof, so the script side must expose a
        // member named SendIconPinState, and renaming this method changes the call. The two zeros,
        // the black text colour and the Medium label height are fixed for every icon pin.
        collection.Layer.Owner.InvokeMember(nameof(SendIconPinState), new object[]
        {
            collection.Layer.Id, index, InfoWindowBuilder.IconPinUrl(displaySet.IconPinFeature, settings), 0, 0,
            ColorConverter.ToHexString(Calvobex.GoogleMap.DisplaySettings.Color.Black), MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(EMarkerSize.Medium), displaySet.IconPinFeature.Description
        });
    }
}
