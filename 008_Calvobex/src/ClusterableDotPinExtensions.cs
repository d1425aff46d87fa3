/*
 * Forwards cluster settings for a dot-pin cluster collection to script members invoked through
 * DotPinLayer.Host, always passing the layer Id first. Sizes are read back as EClusterSize values,
 * and PushDotClusterSizes sends every size's colour image path in one call.
 */
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy;
using System;

internal static class ClusterableDotPinExtensions {

    /// <summary>
    /// The member name comes from StringDecryptor.DecryptString. The result is unboxed straight to
    /// EClusterSize, so it must be a boxed enum or underlying-type value, and null throws at the
    /// cast.
    /// </summary>
    internal static EClusterSize GetDotClusterSize(this ClusterableDotPinClusterCollection collection, int index) => (EClusterSize)collection.DotPinLayer.Host.InvokeMember(StringDecryptor.DecryptString("", 63325), new object[]
    {
        collection.DotPinLayer.Id,
        index
    });
    internal static void SetDotClusterStyle(this ClusterableDotPinClusterCollection collection, int index, string symbol, int size, int defaultValue) => collection.DotPinLayer.Host.InvokeMember(StringDecryptor.DecryptString("", 58557), new object[]
    {
        collection.DotPinLayer.Id,
        index,//index
        symbol,
        size,
        defaultValue
    });
    internal static void SetDotClusterFlag(this ClusterableDotPinClusterCollection collection, bool value) => collection.DotPinLayer.Host.InvokeMember(StringDecryptor.DecryptString("", 59168), new object[]
    {
        collection.DotPinLayer.Id,
        value//value
    });
    internal static void SetDotClusterVisible(this ClusterableDotPinClusterCollection collection, bool value) => collection.DotPinLayer.Host.InvokeMember(StringDecryptor.DecryptString("", 61643), new object[]
    {
        collection.DotPinLayer.Id,
        value//value
    });
    internal static void PushDotClusterSizes(this ClusterableDotPinClusterCollection collection)
    {
        // Each path is stored at its size's integer value, so the enum values must run from 0 to
        // Length - 1. With values 0, 1 and 2, ClusterColors[1] goes to array[1].
        Array CSU = Enum.GetValues(typeof(EClusterSize));

        string[] array = new string[CSU.Length];

        foreach (EClusterSize item in CSU)
        {
            array[(int)item] = BridgeBase.ScriptBridge.GetImagePath(collection.DotPinLayer.ClusterColors[(int)item]);
        }

        // With no items, nothing is sent.
        if (collection.Count <= 0)
        {
            return;
        }

        // Both arrays go as JSON strings, with the paths in enum order next to
        // ClusterSizeTable.SizeCodes.
        collection.DotPinLayer.Host.InvokeMember(StringDecryptor.DecryptString("", 59871), new object[]
        {
            collection.DotPinLayer.Id,
            JsonHelper.Serialize<string[]>(array),
            JsonHelper.Serialize<int[]>(ClusterSizeTable.SizeCodes)
        });
    }
}
