/*
 * Passes cluster options for a ClusterablePin3ClusterCollection to Layer.Owner via InvokeMember,
 * each call starting with Layer.Id. No state is shared, and the calls work in any order.
 * RefreshPin3ClusterLabels turns ClusterColors into one image path per EClusterSize value. If the
 * collection has items, it hands the paths and ClusterSizeTable.SizeCodes to the owner as JSON
 * strings.
 */
using System;

using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections;

internal static class Pin3ClusterExtensions
{
    internal static EClusterSize GetPin3ClusterSize(this ClusterablePin3ClusterCollection collection, int clusterSize)
    {
        // The returned object is unboxed straight into EClusterSize, and the cast throws on null
        // or on a value of another type.
        return (EClusterSize)collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterablePin_3_SetClusterMaxZoom",
            new object[] { collection.Layer.Id, clusterSize });
    }
    internal static void SetPin3ClusterOption(this ClusterablePin3ClusterCollection collection, int clusterSize, string clusterRadius, int maxZoomLevel, int clusterRedrawVariable)
    {
        // Positional arguments are Id, size, radius string, max zoom and redraw value, all sent
        // together.
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterablePin_3_SetClusterRadiusAndMaxZoom",
            new object[]
            {
                collection.Layer.Id,
                clusterSize,
                clusterRadius,
                maxZoomLevel,
                clusterRedrawVariable
            });
    }
    internal static void SetPin3ShowLabels(this ClusterablePin3ClusterCollection collection, bool isEnabled)
    {
        // The flag is handed on without checks, and nothing here remembers it.
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterablePin_3_SetClusteringEnabled",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void SetPin3ShowCounts(this ClusterablePin3ClusterCollection collection, bool isEnabled)
    {
        collection.Layer.Owner.InvokeMember(
            "__PerformCluster_ClusterablePin_3_SetChunkClustering",
            new object[] { collection.Layer.Id, isEnabled });
    }
    internal static void RefreshPin3ClusterLabels(this ClusterablePin3ClusterCollection collection)
    {
        var clusterTypes = Enum.GetValues(typeof(EClusterSize));
        // Every EClusterSize value's integer is used as its slot, so the enum must run 0 to length
        // minus one without gaps. Given members 0, 1 and 2, slot 0 holds the path for
        // ClusterColors[0].
        var customClusterAttributes = new string[clusterTypes.Length];

        foreach (EClusterSize eClusterSize in clusterTypes)
        {
            customClusterAttributes[(int)eClusterSize] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.ClusterColors[(int)eClusterSize]);
        }

        // Nothing is sent for an empty collection, though the color lookups above already
        // happened.
        if (collection.Count <= 0)
            return;

        collection.Layer.Owner.InvokeMember
            (
                "__PerformCluster_ClusterablePin_3_FormatClusters",
                new object[]
                {
                    collection.Layer.Id,
                    JsonHelper.Serialize(customClusterAttributes),
                    JsonHelper.Serialize(ClusterSizeTable.SizeCodes)
                }
            );
    }
}
