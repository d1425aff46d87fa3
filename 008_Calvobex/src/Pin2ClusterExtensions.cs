/*
 * Pushes cluster settings for a ClusterablePin2ClusterCollection to Layer.Host through
 * InvokeMember calls that begin with Layer.Id. The methods share nothing and carry no ordering
 * rule. RefreshPin2ClusterLabels builds an array of image paths from ClusterStyles, indexed by
 * EClusterSize. It then sends that array and ClusterSizeTable.SizeCodes as JSON, but only for a
 * collection that has items.
 */
using System;

using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections;

internal static class Pin2ClusterExtensions
{
    internal static EClusterSize GetPin2ClusterSize(this ClusterablePin2ClusterCollection collection, int clusterSize)
    {
        // Whatever the host returns is unboxed to EClusterSize, and a null return throws at this
        // cast.
        return (EClusterSize)collection.Layer.Host.InvokeMember(
            "__PerformCluster_ClusterablePin_2_SetClusterMaxZoom",
            new object[] { collection.Layer.Id, clusterSize });
    }
    internal static void SetPin2ClusterOption(this ClusterablePin2ClusterCollection collection, int clusterSize, string clusterRadius, int maxZoomLevel, int clusterRedrawVariable)
    {
        // One call carries every option, ordered Id, size, radius string, max zoom, redraw value.
        collection.Layer.Host.InvokeMember(
            "__PerformCluster_ClusterablePin_2_SetClusterRadiusAndMaxZoom",
            new object[]
            {
                collection.Layer.Id,
                clusterSize,
                clusterRadius,
                maxZoomLevel,
                clusterRedrawVariable
            });
    }
    internal static void SetPin2ShowLabels(this ClusterablePin2ClusterCollection collection, bool isEnabled)
    {
        // The value is forwarded as given, and nothing here records or checks it.
        collection.Layer.Host.InvokeMember(
            "__PerformCluster_ClusterablePin_2_SetClusteringEnabled",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void SetPin2ShowCounts(this ClusterablePin2ClusterCollection collection, bool isEnabled)
    {
        collection.Layer.Host.InvokeMember(
            "__PerformCluster_ClusterablePin_2_SetChunkClustering",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void RefreshPin2ClusterLabels(this ClusterablePin2ClusterCollection collection)
    {
        var clusterTypes = Enum.GetValues(typeof(EClusterSize));
        // Using each enum value as an index requires EClusterSize to be zero-based and contiguous,
        // and requires ClusterStyles to cover every value. With three members, the last slot holds
        // the path for ClusterStyles[2].
        var customClusterAttributes = new string[clusterTypes.Length];

        foreach (EClusterSize eClusterSize in clusterTypes)
        {
            customClusterAttributes[(int)eClusterSize] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.ClusterStyles[(int)eClusterSize]);
        }

        // Count at or below zero ends the method before any script call, after the styles were
        // already resolved.
        if (collection.Count <= 0)
            return;

        collection.Layer.Host.InvokeMember
            (
                "__PerformCluster_ClusterablePin_2_FormatClusters",
                new object[]
                {
                    collection.Layer.Id,
                    JsonHelper.Serialize(customClusterAttributes),
                    JsonHelper.Serialize(ClusterSizeTable.SizeCodes)
                }
            );
    }
}
