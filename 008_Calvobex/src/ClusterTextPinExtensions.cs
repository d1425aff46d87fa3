/*
 * Extension methods that control clustered text pins on a map by invoking named script functions
 * on the cluster layer's host, always passing the layer id first. SendTextPinClusterUpdate places
 * a new pin with its text, colour, position, per-size cluster image paths and state flags, and
 * ApplyTextPinStyle restyles an existing pin by its marker id. The remaining methods each forward
 * one value for one pin, or for the whole layer, to a single script function. Nothing is stored
 * here: each call reads ClusterLayer and the display set at the moment of the call, so the host
 * must already know the layer that the id names.
 */
using System;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

internal static class ClusterTextPinExtensions
{
    internal static void SendTextPinClusterUpdate(this ClusterableTextPinCollection collection, TextPinDisplaySet displaySet)
    {
        // The current display mode's settings supply both the pin text and the text colour, so
        // after a mode change this method or ApplyTextPinStyle has to run again before the map
        // shows it.
        var textDisplaySetting = displaySet.GetModeSettings(displaySet.DisplayMode);
        var text = InfoWindowBuilder.TextPinUrl(displaySet.TextPinFeature, textDisplaySetting);

        // One image path is built for each cluster size and stored at the enum's integer value, so
        // the enum values must run from 0 upward with no gaps. For example, values 0, 1 and 2 give
        // a three-slot array whose slot 2 holds the path for ClusterStyles[2].
        var clusterSizeMarkerStyles = Enum.GetValues(typeof(EClusterSize));
        var sizedMarkerStyles = new string[clusterSizeMarkerStyles.Length];
        foreach (EClusterSize clusterSize in clusterSizeMarkerStyles)
            sizedMarkerStyles[(int)clusterSize] = BridgeBase.ScriptBridge.GetImagePath(collection.ClusterLayer.ClusterStyles[(int)clusterSize]);

        // Arguments are positional and must match the script function's parameter order. The block
        // from the two zeros through the description has the same layout as in ApplyTextPinStyle,
        // with the position before it and the JSON size arrays and state flags after it.
        collection.ClusterLayer.Host.InvokeMember("PinTextClusterablePutOnAsTwoSizes", new object[]
        {
            collection.ClusterLayer.Id,
            displaySet.TextPinFeature.Lat,
            displaySet.TextPinFeature.Lng,
            text,
            0,
            0,
            ColorConverter.ToHexString(textDisplaySetting.TextColor),
            MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(default(EMarkerSize)) + StringDecryptor.DecryptString("", 60267),
            StringDecryptor.DecryptString("", 58202),
            displaySet.TextPinFeature.Description,
            JsonHelper.Serialize<string[]>(sizedMarkerStyles),
            JsonHelper.Serialize<int[]>(ClusterSizeTable.SizeCodes),
            true,
            collection.ClusterLayer.ClusterInspectable,
            collection.ClusterLayer.ClusterClickable,
            displaySet.Active,
            displaySet.IsOutlined,
            displaySet.IsFilled,
            displaySet.IsClickable,
            displaySet.IsDraggable,
            displaySet.Opacity,
            displaySet.IsVisible
        });
    }

    /// <summary>
    /// Restyles a pin that is already placed, found by markerId, using the same text, colour and
    /// label arguments as SendTextPinClusterUpdate. It sends no position, cluster images or flags.
    /// </summary>
    internal static void ApplyTextPinStyle(this ClusterableTextPinCollection collection, int markerId, TextPinDisplaySet displaySet)
    {
        var textDisplaySetting = displaySet.GetModeSettings(displaySet.DisplayMode);
        var text = InfoWindowBuilder.TextPinUrl(displaySet.TextPinFeature, textDisplaySetting);

        collection.ClusterLayer.Host.InvokeMember("PinTextClusterablePutOn", new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            text,
            0,
            0,
            ColorConverter.ToHexString(textDisplaySetting.TextColor),
            MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(default(EMarkerSize)) + StringDecryptor.DecryptString("", 59218),
            StringDecryptor.DecryptString("", 59487),
            displaySet.TextPinFeature.Description
        });
    }

    /// <summary>
    /// The isVisible value for the pin is sent to setMarkerTextVisibleTo, so go by the parameter,
    /// not the method name, when choosing which setter to call.
    /// </summary>
    internal static void SetClusterPinStatus(this ClusterableTextPinCollection collection, int markerId, bool isVisible)
    {
        collection.ClusterLayer.Host.InvokeMember("setMarkerTextVisibleTo", new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            isVisible
        });
    }

    /// <summary>
    /// The isClickable value for the pin is sent to setMarkerTextClickableTo.
    /// </summary>
    internal static void SetClusterPinVisibility(this ClusterableTextPinCollection collection, int markerId, bool isClickable)
    {
        collection.ClusterLayer.Host.InvokeMember("setMarkerTextClickableTo", new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            isClickable
        });
    }

    /// <summary>
    /// The isDraggable value for the pin is sent to setMarkerTextDraggableTo.
    /// </summary>
    internal static void SetClusterPinFlag(this ClusterableTextPinCollection collection, int markerId, bool isDraggable)
    {
        collection.ClusterLayer.Host.InvokeMember("setMarkerTextDraggableTo", new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            isDraggable
        });
    }

    /// <summary>
    /// This acts on the whole layer, so no marker id is passed.
    /// </summary>
    internal static void SetClusterBool(this ClusterableTextPinCollection collection, bool isInspectable)
    {
        collection.ClusterLayer.Host.InvokeMember("setMarkerInspectableTo", new object[]
        {
            collection.ClusterLayer.Id,
            isInspectable
        });
    }

    /// <summary>
    /// Only the two ids are passed to lockTextMarker; no on/off value goes with them.
    /// </summary>
    internal static void SetClusterInt(this ClusterableTextPinCollection collection, int markerId)
    {
        collection.ClusterLayer.Host.InvokeMember("lockTextMarker", new object[]
        {
            collection.ClusterLayer.Id,
            markerId
        });
    }

    /// <summary>
    /// The script function name comes from StringDecryptor, so its target can't be read from this
    /// call. The arguments follow the same pattern of layer id, marker id and flag.
    /// </summary>
    internal static void SetClusterPinEnabled(this ClusterableTextPinCollection collection, int markerId, bool value)
    {
        collection.ClusterLayer.Host.InvokeMember(StringDecryptor.DecryptString("", 58158), new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            value
        });
    }

    internal static void SetClusterPinValue(this ClusterableTextPinCollection collection, int markerId, int zIndex)
    {
        collection.ClusterLayer.Host.InvokeMember("setMarkerTextZIndexTo", new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            zIndex
        });
    }

    /// <summary>
    /// The isClusterable value is sent to setMarkerTextClusterableTo for the single pin.
    /// </summary>
    internal static void SetClusterPinFocus(this ClusterableTextPinCollection collection, int markerId, bool isClusterable)
    {
        collection.ClusterLayer.Host.InvokeMember("setMarkerTextClusterableTo", new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            isClusterable
        });
    }

    /// <summary>
    /// This also uses a function name from StringDecryptor, with the same argument pattern as
    /// SetClusterPinEnabled.
    /// </summary>
    internal static void SetClusterPinActive(this ClusterableTextPinCollection collection, int markerId, bool value)
    {
        collection.ClusterLayer.Host.InvokeMember(StringDecryptor.DecryptString("", 62357), new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            value
        });
    }

    /// <summary>
    /// After the two ids, lat and lng are passed on unchanged to
    /// scaleMarkerTextOnByHeadWidthDirectlyAt.
    /// </summary>
    internal static void SetClusterPinCoordinates(this ClusterableTextPinCollection collection, int markerId, double lat, double lng)
    {
        collection.ClusterLayer.Host.InvokeMember("scaleMarkerTextOnByHeadWidthDirectlyAt", new object[]
        {
            collection.ClusterLayer.Id,
            markerId,
            lat,
            lng
        });
    }

    internal static void SetClusterPinIndex(this ClusterableTextPinCollection collection, int markerId)
    {
        collection.ClusterLayer.Host.InvokeMember(StringDecryptor.DecryptString("", 61519), new object[]
        {
            collection.ClusterLayer.Id,
            markerId
        });
    }

    /// <summary>
    /// Only the layer id is sent, so the removal targets the layer as a whole, not a single marker.
    /// </summary>
    internal static void RefreshClusterPin(this ClusterableTextPinCollection collection)
    {
        collection.ClusterLayer.Host.InvokeMember("removeTextMarkerFromMap", new object[]
        {
            collection.ClusterLayer.Id
        });
    }
}
