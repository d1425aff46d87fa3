/*
 * Translates operations on a ClusterableCharPinCollection into calls on the map page's script
 * functions. It works like the plain char pin extensions, but goes through collection.Layer.Source
 * instead of Layer.Owner. Each call passes the layer Id first and, for single pins, the pin index.
 * AddClusterablePin sends the full pin together with the cluster icons and size codes,
 * UpdateClusterablePin resends only the appearance, and the other methods each change one pin or
 * the whole layer. Several methods share script function names with CharPinCollectionExtensions
 * and differ only in the target and, in places, the function chosen.
 */
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

/// <summary>
/// ClusterableCharPinCollection: Native Invokers
/// </summary>
internal static class ClusterableCharPinCollectionExtensions
{
    #region Native Invokers

    /// <summary>
    /// Builds the same appearance arguments as AddCharPin, then adds the cluster data: one icon
    /// path per EClusterSize value and the size code table, both as JSON. These are followed by a
    /// constant true, the layer's inspect and click settings for clusters, and then the pin's own
    /// state flags. The argument order is positional and must match the script function.
    /// </summary>
    internal static void AddClusterablePin(this ClusterableCharPinCollection collection, CharPinDisplaySet pin)
    {
        CharPinDisplaySettings settings = pin.GetModeSettings(pin.DisplayMode);

        string url = InfoWindowBuilder.CharPinUrl(pin.CharPinFeature, settings);

        // One icon slot is made per enum value, and each path is stored at the index equal to that
        // value. So EClusterSize must run from 0 upward without gaps, and ClusterStyles needs an
        // entry at each such index; otherwise the array write fails. For example, three sizes 0, 1
        // and 2 give a three-element array filled in order.
        System.Array clusterSizes = System.Enum.GetValues(typeof(EClusterSize));
        string[] iconPaths = new string[clusterSizes.Length];
        foreach (EClusterSize size in clusterSizes)
        {
            iconPaths[(int)size] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.ClusterStyles[(int)size]);
        }
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_add_clusterable_pin_char, new object[] {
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
            JsonHelper.Serialize(iconPaths),
            JsonHelper.Serialize(ClusterSizeTable.SizeCodes),
            true,
            collection.Layer.ClusterInspectable,
            collection.Layer.ClusterClickable,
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
    /// Uses the same script function as SetPinState, while SetClusterablePinEnabled below uses the
    /// clusterable-specific method_enable_clusterable_char_marker.
    /// </summary>
    internal static void SetClusterablePinState(this ClusterableCharPinCollection collection, int index, bool value)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_enable_char_marker_cinfow, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetClusterablePinEnabled(this ClusterableCharPinCollection collection, int index, bool value)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_enable_clusterable_char_marker, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetClusterablePinDraggable(this ClusterableCharPinCollection collection, int index, bool value)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_make_draggable_char, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    /// <summary>
    /// Acts on the whole layer rather than on one pin, so no index is passed.
    /// </summary>
    internal static void SetClusterEnabled(this ClusterableCharPinCollection collection, bool value)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_show_clusterable_char_markers, new object[] {
            collection.Layer.Id,
            value,
        });
    }

    /// <summary>
    /// Sends method_char_marker_hop, whereas RemoveClusterablePinById further down sends
    /// method_bounce_char_marker. Both pass the same layer Id and index arguments.
    /// </summary>
    internal static void RemoveClusterablePin(this ClusterableCharPinCollection collection, int index)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_char_marker_hop, new object[] {
            collection.Layer.Id,
            index,
        });
    }

    internal static void SetClusterablePinVisible(this ClusterableCharPinCollection collection, int index, bool value)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_show_char_marker, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetClusterablePinZIndex(this ClusterableCharPinCollection collection, int index, int zIndex)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_zindex_char_marker, new object[] {
            collection.Layer.Id,
            index,
            zIndex,
        });
    }

    internal static void SetClusterablePinSelected(this ClusterableCharPinCollection collection, int index, bool value)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_make_flat_char_marker, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetClusterablePinClickable(this ClusterableCharPinCollection collection, int index, bool value)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_make_float_char_marker, new object[] {
            collection.Layer.Id,
            index,
            value,
        });
    }

    internal static void SetClusterablePinPosition(this ClusterableCharPinCollection collection, int index, double lat, double lng)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_position_set_char_marker, new object[] {
            collection.Layer.Id,
            index,
            lat,
            lng,
        });
    }

    internal static void RemoveClusterablePinById(this ClusterableCharPinCollection collection, int index)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_bounce_char_marker, new object[] {
            collection.Layer.Id,
            index,
        });
    }

    internal static void ClearClusterablePins(this ClusterableCharPinCollection collection)
    {
        collection.Layer.Source.InvokeMember(CalvobexConstants.method_clear_char_markers, new object[] {
            collection.Layer.Id,
        });
    }

    #endregion

    /// <summary>
    /// Sends method_insert_clusterable_pin_char with the same ten appearance arguments as
    /// UpdateCharPin. No cluster icons or size codes are part of this call.
    /// </summary>
    internal static void UpdateClusterablePin(this ClusterableCharPinCollection collection, int index, CharPinDisplaySet pin)
    {
        CharPinDisplaySettings settings = pin.GetModeSettings(pin.DisplayMode);

        string url = InfoWindowBuilder.CharPinUrl(pin.CharPinFeature, settings);

        collection.Layer.Source.InvokeMember(CalvobexConstants.method_insert_clusterable_pin_char, new object[] {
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
}
