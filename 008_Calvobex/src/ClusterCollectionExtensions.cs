/*
 * Forwards cluster settings for a text pin layer to a script host. Each method calls
 * Host.InvokeMember with a named script function, passing the layer's Id first and then the
 * method's own values. ReadClusterSize casts the host's result to EClusterSize. The Write methods
 * send values and ignore any result, and PushClusterSizeNames sends two JSON arrays.
 */
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy;
using System;

internal static class ClusterCollectionExtensions
{
    internal static EClusterSize ReadClusterSize(this ClusterableTextPinClusterCollection clusteredTextPinCollection, int clusterFontSizeId)
    {
        return (EClusterSize)clusteredTextPinCollection.TextPinLayer.Host.InvokeMember("gdsmap_getClusterableTextPinClusteringFontSizeMinimumClusterSize_",
            new object[] { clusteredTextPinCollection.TextPinLayer.Id, clusterFontSizeId });
    }

    internal static void WriteClusterLabel(this ClusterableTextPinClusterCollection clusteredTextPinCollection, int clusterFontSizeId, string clusterFontWeight, int clusterFontSize, int minimumClusterSize)
    {
        clusteredTextPinCollection.TextPinLayer.Host.InvokeMember("gdsmap_setClusterableTextPinClusterFontWeightFontSizeMinimumClusterSize_",
            new object[]
            {
                clusteredTextPinCollection.TextPinLayer.Id,
                clusterFontSizeId,
                clusterFontWeight,
                clusterFontSize,
                minimumClusterSize
            });
    }

    internal static void WriteClusterFlag(this ClusterableTextPinClusterCollection clusteredTextPinCollection, bool topTextPinClusterIsLargeCluster)
    {
        clusteredTextPinCollection.TextPinLayer.Host.InvokeMember("gdsmap_setIsTopClusterClusterableTextPinClusters_",
            new object[] { clusteredTextPinCollection.TextPinLayer.Id, topTextPinClusterIsLargeCluster });
    }

    internal static void WriteClusterToggle(this ClusterableTextPinClusterCollection clusteredTextPinCollection, bool criticalTextPinIsTopCluster)
    {
        clusteredTextPinCollection.TextPinLayer.Host.InvokeMember("gdsmap_setIsTopClusterCriticalClusterableTextPinClusters_",
            new object[] { clusteredTextPinCollection.TextPinLayer.Id, criticalTextPinIsTopCluster });
    }

    internal static void PushClusterSizeNames(this ClusterableTextPinClusterCollection clusteredTextPinCollection)
    {
        var clusterSizes = Enum.GetValues(typeof(EClusterSize));
        var minimumClusterSizes = new string[clusterSizes.Length];
        // Each enum value is used as an array index, so the values must run from 0 up without
        // gaps. For values 0, 1 and 2 the array gets three entries, each the image path of the
        // cluster style at that index.
        foreach (EClusterSize size in clusterSizes)
        {
            minimumClusterSizes[(int)size] = BridgeBase.ScriptBridge.GetImagePath(clusteredTextPinCollection.TextPinLayer.ClusterStyles[(int)size]);
        }

        // The paths are built before this check, but an empty collection sends nothing to the
        // host.
        if (clusteredTextPinCollection.Count <= 0) return;
        clusteredTextPinCollection.TextPinLayer.Host.InvokeMember("gdsmap_setClusterableTextPinClusterActiveFontSizes",
            new object[]
            {
                clusteredTextPinCollection.TextPinLayer.Id,
                JsonHelper.Serialize<string[]>(minimumClusterSizes),
                JsonHelper.Serialize<int[]>(ClusterSizeTable.SizeCodes)
            });
    }
}
