/*
 * Delivers cluster settings for a ClusterablePin4ClusterCollection to Layer.Owner through
 * InvokeMember, each call led by Layer.Id. The methods keep no state and need no set order.
 * RefreshPin4ClusterLabels maps ClusterColorSettings to one image path per EClusterSize value. For
 * a non-empty collection, it sends those paths along with ClusterSizeTable.SizeCodes, each
 * serialized by JsonHelper.
 */
using System;

using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections;

internal static class Pin4ClusterExtensions
{
    internal static EClusterSize GetPin4ClusterSize(this ClusterablePin4ClusterCollection collection, int clusterSize)
    {
        // The owner's return value is unboxed to EClusterSize, so a null or mistyped result throws
        // at this line.
        return (EClusterSize)collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterablePin_4_SetClusterMaxZoom",
            new object[] { collection.Layer.Id, clusterSize });
    }
    internal static void SetPin4ClusterOption(this ClusterablePin4ClusterCollection collection, int clusterSize, string clusterRadius, int maxZoomLevel, int clusterRedrawVariable)
    {
        // Settings are sent together as Id, size, radius string, max zoom and redraw value, in
        // that order.
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterablePin_4_SetClusterRadiusAndMaxZoom",
            new object[]
            {
                collection.Layer.Id,
                clusterSize,
                clusterRadius,
                maxZoomLevel,
                clusterRedrawVariable
            });
    }
    internal static void SetPin4ShowLabels(this ClusterablePin4ClusterCollection collection, bool isEnabled)
    {
        // The flag reaches the owner as passed, and this side neither validates nor stores it.
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterablePin_4_SetClusteringEnabled",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void SetPin4ShowCounts(this ClusterablePin4ClusterCollection collection, bool isEnabled)
    {
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterablePin_4_SetChunkClustering",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void RefreshPin4ClusterLabels(this ClusterablePin4ClusterCollection collection)
    {
        var clusterTypes = Enum.GetValues(typeof(EClusterSize));
        // Indexing by each enum value's integer assumes EClusterSize values form 0 to length minus
        // one, and that ClusterColorSettings has a matching entry for each. With members 0, 1 and
        // 2, slot 1 gets ClusterColorSettings[1]'s path.
        var customClusterAttributes = new string[clusterTypes.Length];

        foreach (EClusterSize eClusterSize in clusterTypes)
        {
            customClusterAttributes[(int)eClusterSize] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.ClusterColorSettings[(int)eClusterSize]);
        }

        // An empty collection returns here without a script call, after the paths were built.
        if (collection.Count <= 0)
            return;

        collection.Layer.Owner.InvokeMember
            (
                "__PerformCluster_ClusterablePin_4_FormatClusters",
                new object[]
                {
                    collection.Layer.Id,
                    JsonHelper.Serialize(customClusterAttributes),
                    JsonHelper.Serialize(ClusterSizeTable.SizeCodes)
                }
            );
    }
}
