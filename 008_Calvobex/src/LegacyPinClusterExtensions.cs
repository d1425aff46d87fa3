/*
 * Sends cluster options for a ClusterableIconPinClusterCollection to IconPinLayer.Source by
 * invoking named members, each call led by IconPinLayer.Id. The calls are independent and keep no
 * state between them. RefreshLegacyClusterLabels first maps every EClusterSize value to an image
 * path taken from ClusterColors. Then, only if the collection holds items, it sends those paths
 * and ClusterSizeTable.SizeCodes as two JSON strings.
 */
using System;

using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy;

internal static class LegacyPinClusterExtensions
{
    internal static EClusterSize GetLegacyClusterSize(this ClusterableIconPinClusterCollection collection, int clusterSize)
    {
        // The object returned by InvokeMember is unboxed into EClusterSize, and a null result
        // throws here rather than yielding a default size.
        return (EClusterSize)collection.IconPinLayer.Source.InvokeMember(
            "__PerformCluster_ClusterableIconPin_SetClusterMaxZoom",
            new object[] { collection.IconPinLayer.Id, clusterSize });
    }
    internal static void SetLegacyClusterOption(this ClusterableIconPinClusterCollection collection, int clusterSize, string clusterRadius, int maxZoomLevel, int clusterRedrawVariable)
    {
        // All four options travel in a single call, in the fixed order Id, size, radius string,
        // max zoom, redraw value.
        collection.IconPinLayer.Source.InvokeMember(
            "__PerformCluster_ClusterableIconPin_SetClusterRadiusAndMaxZoom",
            new object[]
            {
                collection.IconPinLayer.Id,
                clusterSize,
                clusterRadius,
                maxZoomLevel,
                clusterRedrawVariable
            });
    }
    internal static void SetLegacyShowLabels(this ClusterableIconPinClusterCollection collection, bool isEnabled)
    {
        // The boolean is passed straight through, and this side does no validation.
        collection.IconPinLayer.Source.InvokeMember(
            "__PerformCluster_ClusterableIconPin_SetClusteringEnabled",
            new object[] { collection.IconPinLayer.Id, isEnabled });
    }
    internal static void SetLegacyShowCounts(this ClusterableIconPinClusterCollection collection, bool isEnabled)
    {
        collection.IconPinLayer.Source.InvokeMember(
            "__PerformCluster_ClusterableIconPin_SetChunkClustering",
            new object[] { collection.IconPinLayer.Id, isEnabled });
    }
    internal static void RefreshLegacyClusterLabels(this ClusterableIconPinClusterCollection collection)
    {
        var clusterTypes = Enum.GetValues(typeof(EClusterSize));
        // Each EClusterSize value doubles as an array index, so the enum must be zero-based and
        // gap-free. ClusterColors must also have an entry for every index. With three members,
        // slot 0 gets the path for ClusterColors[0].
        var customClusterAttributes = new string[clusterTypes.Length];

        foreach (EClusterSize eClusterSize in clusterTypes)
        {
            customClusterAttributes[(int)eClusterSize] = BridgeBase.ScriptBridge.GetImagePath(collection.IconPinLayer.ClusterColors[(int)eClusterSize]);
        }

        // A Count of zero or less skips the script call, after the paths have been computed.
        if (collection.Count <= 0)
            return;

        collection.IconPinLayer.Source.InvokeMember
            (
                "__PerformCluster_ClusterableIconPin_FormatClusters",
                new object[]
                {
                    collection.IconPinLayer.Id,
                    JsonHelper.Serialize(customClusterAttributes),
                    JsonHelper.Serialize(ClusterSizeTable.SizeCodes)
                }
            );
    }
}
