/*
 * Hands cluster settings for a ClusterableIconClusterCollection to its layer's Owner through
 * InvokeMember, always with the layer Id as the first argument. The methods share no state and
 * need no particular call order. Only RefreshClusterLabels builds data of its own: one image path
 * per EClusterSize value and the size code table, both serialized with JsonHelper.
 */
using System;

using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections;

internal static class IconClusterExtensions
{
    internal static EClusterSize GetClusterSize(this ClusterableIconClusterCollection collection, int clusterSize)
    {
        // The invoked member's result is unboxed to EClusterSize, so a null or differently typed
        // result makes this cast throw.
        return (EClusterSize)collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterableIcon_SetClusterMaxZoom",
            new object[] { collection.Layer.Id, clusterSize });
    }
    internal static void SetClusterOption(this ClusterableIconClusterCollection collection, int clusterSize, string clusterRadius, int maxZoomLevel, int clusterRedrawVariable)
    {
        // Arguments go out positionally as Id, size, radius, max zoom and redraw value, and the
        // radius is passed through as the string it arrived as.
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterableIcon_SetClusterRadiusAndMaxZoom",
            new object[]
            {
                collection.Layer.Id,
                clusterSize,
                clusterRadius,
                maxZoomLevel,
                clusterRedrawVariable
            });
    }
    internal static void SetShowLabels(this ClusterableIconClusterCollection collection, bool isEnabled)
    {
        // The flag is forwarded unchanged, and nothing is checked or cached on this side.
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterableIcon_SetClusteringEnabled",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void SetShowCounts(this ClusterableIconClusterCollection collection, bool isEnabled)
    {
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterableIcon_SetChunkClustering",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void RefreshClusterLabels(this ClusterableIconClusterCollection collection)
    {
        var clusterTypes = Enum.GetValues(typeof(EClusterSize));
        // Slots are filled by casting each enum value to int, so EClusterSize values must run from
        // 0 to length minus one. With members 0, 1 and 2 the array has three slots, and slot 2
        // holds the path for SizeStyles[2].
        var customClusterAttributes = new string[clusterTypes.Length];

        foreach (EClusterSize eClusterSize in clusterTypes)
        {
            customClusterAttributes[(int)eClusterSize] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.SizeStyles[(int)eClusterSize]);
        }

        // An empty collection sends nothing, but the style lookups above have already run.
        if (collection.Count <= 0)
            return;

        collection.Layer.Owner.InvokeMember
            (
                "__PerformCluster_ClusterableIcon_FormatClusters",
                new object[]
                {
                    collection.Layer.Id,
                    JsonHelper.Serialize(customClusterAttributes),
                    JsonHelper.Serialize(ClusterSizeTable.SizeCodes)
                }
            );
    }
}
