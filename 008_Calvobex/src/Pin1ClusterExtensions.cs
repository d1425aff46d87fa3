/*
 * Routes cluster configuration for a ClusterablePin1ClusterCollection to Layer.Host with
 * InvokeMember, with Layer.Id as the leading argument of every call. The methods hold no state and
 * can be called in any order. RefreshPin1ClusterLabels collects an image path per EClusterSize
 * value from ClusterColors. When the collection is non-empty, it forwards those paths together
 * with ClusterSizeTable.SizeCodes as JSON.
 */
using System;

using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections;

internal static class Pin1ClusterExtensions
{
    internal static EClusterSize GetPin1ClusterSize(this ClusterablePin1ClusterCollection collection, int clusterSize)
    {
        // The cast unboxes the value returned from the host, so it throws if that value is null or
        // of another type.
        return (EClusterSize)collection.Layer.Host.InvokeMember(
            "__PerformCluster_ClusterablePin_1_SetClusterMaxZoom",
            new object[] { collection.Layer.Id, clusterSize });
    }
    internal static void SetPin1ClusterOption(this ClusterablePin1ClusterCollection collection, int clusterSize, string clusterRadius, int maxZoomLevel, int clusterRedrawVariable)
    {
        // The radius stays a string while the other settings are ints, and the order is Id, size,
        // radius, max zoom, redraw value.
        collection.Layer.Host.InvokeMember(
            "__PerformCluster_ClusterablePin_1_SetClusterRadiusAndMaxZoom",
            new object[]
            {
                collection.Layer.Id,
                clusterSize,
                clusterRadius,
                maxZoomLevel,
                clusterRedrawVariable
            });
    }
    internal static void SetPin1ShowLabels(this ClusterablePin1ClusterCollection collection, bool isEnabled)
    {
        // The enabled flag goes through untouched, and no local copy of it is kept.
        collection.Layer.Host.InvokeMember(
            "__PerformCluster_ClusterablePin_1_SetClusteringEnabled",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void SetPin1ShowCounts(this ClusterablePin1ClusterCollection collection, bool isEnabled)
    {
        collection.Layer.Host.InvokeMember(
            "__PerformCluster_ClusterablePin_1_SetChunkClustering",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void RefreshPin1ClusterLabels(this ClusterablePin1ClusterCollection collection)
    {
        var clusterTypes = Enum.GetValues(typeof(EClusterSize));
        // The loop writes to the slot at each enum value's integer, which assumes EClusterSize
        // values are 0 to length minus one. For members 0, 1 and 2, slot 1 receives the path for
        // ClusterColors[1].
        var customClusterAttributes = new string[clusterTypes.Length];

        foreach (EClusterSize eClusterSize in clusterTypes)
        {
            customClusterAttributes[(int)eClusterSize] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.ClusterColors[(int)eClusterSize]);
        }

        // The script call is skipped when the collection is empty, though the path lookups above
        // still ran.
        if (collection.Count <= 0)
            return;

        collection.Layer.Host.InvokeMember
            (
                "__PerformCluster_ClusterablePin_1_FormatClusters",
                new object[]
                {
                    collection.Layer.Id,
                    JsonHelper.Serialize(customClusterAttributes),
                    JsonHelper.Serialize(ClusterSizeTable.SizeCodes)
                }
            );
    }
}
