/*
 * Forwards cluster settings for a character-pin cluster collection to script members invoked
 * through CharPinLayer.Source, always passing the layer Id first. Sizes are read back as
 * EClusterSize values, and PushCharClusterSizes sends every size's image path in one call.
 */
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy;
using System;

internal static class ClusterableCharPinExtensions {

    /// <summary>
    /// The member name comes from StringDecryptor.DecryptString. The result is unboxed straight to
    /// EClusterSize, so it must be a boxed enum or underlying-type value, and null throws at the
    /// cast.
    /// </summary>
    internal static EClusterSize GetCharClusterSize(this ClusterableCharPinClusterCollection collection, int index) => (EClusterSize)collection.CharPinLayer.Source.InvokeMember(StringDecryptor.DecryptString("", 59105), new object[]
    {
        collection.CharPinLayer.Id,
        index
    });
    internal static void SetCharClusterStyle(this ClusterableCharPinClusterCollection collection, int index, string symbol, int size, int defaultValue) => collection.CharPinLayer.Source.InvokeMember(StringDecryptor.DecryptString("", 62869), new object[]
    {
        collection.CharPinLayer.Id,
        index,//index
        symbol,
        size,
        defaultValue
    });
    internal static void SetCharClusterFlag(this ClusterableCharPinClusterCollection collection, bool value) => collection.CharPinLayer.Source.InvokeMember(StringDecryptor.DecryptString("", 62390), new object[]
    {
        collection.CharPinLayer.Id,
        value//value
    });
    internal static void SetCharClusterVisible(this ClusterableCharPinClusterCollection collection, bool value) => collection.CharPinLayer.Source.InvokeMember(StringDecryptor.DecryptString("", 62169), new object[]
    {
        collection.CharPinLayer.Id,
        value//value
    });
    internal static void PushCharClusterSizes(this ClusterableCharPinClusterCollection collection)
    {
        // Each path is stored at its size's integer value, so the enum values must run from 0 to
        // Length - 1. With values 0, 1 and 2, ClusterStyles[2] goes to array[2].
        Array CSU = Enum.GetValues(typeof(EClusterSize));

        string[] array = new string[CSU.Length];

        foreach (EClusterSize item in CSU)
        {
            array[(int)item] = BridgeBase.ScriptBridge.GetImagePath(collection.CharPinLayer.ClusterStyles[(int)item]);
        }

        // With no items, nothing is sent.
        if (collection.Count <= 0)
        {
            return;
        }

        // Both arrays go as JSON strings, with the paths in enum order next to
        // ClusterSizeTable.SizeCodes.
        collection.CharPinLayer.Source.InvokeMember(StringDecryptor.DecryptString("", 60176), new object[]
        {
            collection.CharPinLayer.Id,
            JsonHelper.Serialize<string[]>(array),
            JsonHelper.Serialize<int[]>(ClusterSizeTable.SizeCodes)
        });
    }
}
