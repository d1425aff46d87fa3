/*
 * Drives the pins of a ClusterablePin3Collection on the map page. Each method invokes Layer.Owner
 * with a script template that has numbered placeholders, together with the layer Id, a pin index
 * and values. SendClusterLabel and SendClusterMarker first resolve the marker's display settings
 * for its current mode and work out where the text goes. The label version also sends the
 * position, cluster icons, size codes and all state flags, while the marker version sends only the
 * appearance for an existing index. Each remaining method sends one property change for a pin or
 * for the whole layer.
 */
using System;
using System.Drawing;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

internal static class ClusterablePin3CollectionExtensions
{
    internal static void SendClusterLabel(this ClusterablePin3Collection features, Pin3MarkerState marker)
    {
        var format = marker.GetDisplaySettings(marker.DisplayMode);
        var type = BridgeBase.ScriptBridge.GetMarkerImagePath(format);
        var sizePx = MarkerMetrics.GetLabelHeight(format.Size);
        Point textPoint;
        // Text outside the marker widens the label height by TextPadding and is placed by
        // LabelLayout from that height, the text and the marker radius. Text inside uses the fixed
        // anchor point for the size. For example, a label height of h becomes h + 2 before layout.
        if (format.TextPosition != EMarkerTextPosition.Inside)
        {
            sizePx = sizePx + TextPadding;
            textPoint = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, sizePx, marker.Feature.Text, (int)MarkerMetrics.GetRadius(format.Size), TextOffset);
        }
        else
        {
            textPoint = Pin1DisplaySettings.GetAnchorPoint(format.Size);
        }
        // Each cluster size gets one icon path stored at the index equal to its enum value. So
        // EClusterSize values must run from 0 without gaps, and ClusterColors must have an entry
        // for each.
        string[] sizes = new string[Enum.GetValues(typeof(EClusterSize)).Length];
        foreach (EClusterSize s in Enum.GetValues(typeof(EClusterSize)))
        {
            sizes[(int)s] = BridgeBase.ScriptBridge.GetImagePath(features.Layer.ClusterColors[(int)s]);
        }

        // The arguments are positional: layer Id, position, icon, text point, colour, key prefix,
        // height as a "px" string, text and description. These are followed by the cluster JSON, a
        // constant true, the cluster settings, and then the marker's state flags.
        features.Layer.Owner.InvokeMember("gmx.addPin{0!Id}", new object[]
        {
            features.Layer.Id,
            marker.Feature.Lat, 
            marker.Feature.Lng,
            type,
            textPoint.X, 
            textPoint.Y,
            ColorConverter.ToHexString(format.TextColor),
            MarkerDisplaySettings.KeyPrefix,
            sizePx + "px", 
            marker.Feature.Text, 
            marker.Feature.Description,
            JsonHelper.Serialize(sizes), 
            JsonHelper.Serialize(ClusterSizeTable.SizeCodes), 
            true, 
            features.Layer.ClusterInspectable,
            features.Layer.ClusterClickable,
            marker.Active,
            marker.IsOutlined,
            marker.IsFilled,
            marker.IsClickable,
            marker.IsDraggable,
            marker.Opacity,
            marker.IsVisible
        });
    }

    /// <summary>
    /// Addresses an existing pin by index i rather than by coordinates and sends only its
    /// appearance and text. Position and state flags are changed through the Set methods below.
    /// </summary>
    internal static void SendClusterMarker(this ClusterablePin3Collection features, int i, Pin3MarkerState marker)
    {
        var format = marker.GetDisplaySettings(marker.DisplayMode);
        var type = BridgeBase.ScriptBridge.GetMarkerImagePath(format);
        var sizePx = MarkerMetrics.GetLabelHeight(format.Size);
        Point textPoint;
        if (format.TextPosition != EMarkerTextPosition.Inside)
        {
            sizePx = sizePx + TextPadding;
            textPoint = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, sizePx, marker.Feature.Text, (int)MarkerMetrics.GetRadius(format.Size), TextOffset);
        }
        else
        {
            textPoint = Pin1DisplaySettings.GetAnchorPoint(format.Size);
        }
        features.Layer.Owner.InvokeMember(@"gmx.addPin{0!Id}", new object[]
        {
                features.Layer.Id,
                i,
                type,
                textPoint.X,
                textPoint.Y,
                ColorConverter.ToHexString(format.TextColor),
                MarkerDisplaySettings.KeyPrefix, 
                MarkerMetrics.GetLabelHeight(format.Size) + "px",
                marker.Feature.Text,
                marker.Feature.Description
        });
    }

    internal static void SetClusterVisible(this ClusterablePin3Collection features, int i, bool value)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].setVisibleProperty({1},{2})", new object[] { features.Layer.Id, i, value });
    }

    internal static void SetClusterEnabled(this ClusterablePin3Collection features, int i, bool value)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].setDisableAutoPan({1},{2})", new object[] { features.Layer.Id, i, value });
    }

    internal static void SetClusterDraggable(this ClusterablePin3Collection features, int i, bool value)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].setDraggableProperty({1},{2})", new object[] { features.Layer.Id, i, value });
    }

    /// <summary>
    /// Takes no index, so one call applies the visibility to the whole layer.
    /// </summary>
    internal static void SetAllClustersVisible(this ClusterablePin3Collection features, bool value)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].setIsVisible({1})", new object[] { features.Layer.Id, value });
    }

    internal static void SetClusterSize(this ClusterablePin3Collection features, int i)
    {
        features.Layer.Owner.InvokeMember("", new object[] { features.Layer.Id, i });
    }

    internal static void SetClusterClickable(this ClusterablePin3Collection features, int i, bool value)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].setTriggersMouseEventsProperty({1},{2})", new object[] { features.Layer.Id, i, value });
    }

    internal static void SetClusterZIndex(this ClusterablePin3Collection features, int i, int z)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].setZIndex({1},{2})", new object[] { features.Layer.Id, i, z });
    }

    internal static void SetClusterLabelVisible(this ClusterablePin3Collection features, int i, bool value)
    {
        features.Layer.Owner.InvokeMember("", new object[] { features.Layer.Id, i, value });
    }

    internal static void SetClusterOpacityEnabled(this ClusterablePin3Collection features, int i, bool value)
    {
        features.Layer.Owner.InvokeMember("", new object[] { features.Layer.Id, i, value });
    }

    /// <summary>
    /// Placeholders {1} to {3} take the index, latitude and longitude, in that order.
    /// </summary>
    internal static void SetClusterPosition(this ClusterablePin3Collection features, int i, double lat, double lng)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].setLatLng({1},{2},{3})", new object[] { features.Layer.Id, i, lat, lng });
    }

    internal static void RemoveCluster(this ClusterablePin3Collection features, int i)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].regenerate({1})", new object[] { features.Layer.Id, i });
    }

    internal static void ResetCluster(this ClusterablePin3Collection features)
    {
        features.Layer.Owner.InvokeMember("gmx.layers.pin['{0}'].remove()", new object[] { features.Layer.Id });
    }

    /// <summary>
    /// Added to the label height only when the text sits outside the marker, giving 2 extra pixels
    /// for each outside label.
    /// </summary>
    private static readonly int TextPadding = 2;
    /// <summary>
    /// Passed to LabelLayout.ComputeLabelPosition as the text offset in both send methods.
    /// </summary>
    private static readonly int TextOffset = 0;
}
