/*
 * Sends changes of a ClusterablePin2Collection to its layer's Host. Each method calls
 * Host.InvokeMember with a member name and an argument array that begins with Layer.Id. The short
 * notifiers take their member name from StringDecryptor.DecryptString with a numeric key on every
 * call. They differ only in that key and in what follows the layer id: an index, a flag, a second
 * int, two coordinates, or nothing. PublishItem alone uses its own name and sends label display
 * data built from the state's settings for its current DisplayMode.
 */
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Newtonsoft.Json;

internal static class CollectionNotifier
{
    #region Manager

    #region SetOption

    internal static void PublishIntAndFlag(this ClusterablePin2Collection @this, int index, bool selected)
    {
        // The member name is looked up from the key on each call; the arguments follow as layer
        // id, index, flag.
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 62954), new object[] { @this.Layer.Id, index, selected });
    }

    internal static void DispatchIntAndFlag(this ClusterablePin2Collection @this, int index, bool visible)
    {
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 63625), new object[] { @this.Layer.Id, index, visible });
    }

    internal static void RelayIntAndFlag(this ClusterablePin2Collection @this, int index, bool focused)
    {
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 59612), new object[] { @this.Layer.Id, index, focused });
    }

    internal static void PublishFlag(this ClusterablePin2Collection @this, bool selected)
    {
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 61581), new object[] { @this.Layer.Id, selected });
    }

    internal static void PublishInt(this ClusterablePin2Collection @this, int index)
    {
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 58239), new object[] { @this.Layer.Id, index });
    }

    internal static void ForwardIntAndFlag(this ClusterablePin2Collection @this, int index, bool selected)
    {
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 61980), new object[] { @this.Layer.Id, index, selected });
    }

    internal static void PublishTwoInts(this ClusterablePin2Collection @this, int index, int select)
    {
        // Both ints follow the layer id in the order given, index first.
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 61521), new object[] { @this.Layer.Id, index, select });
    }

    internal static void EmitIntAndFlag(this ClusterablePin2Collection @this, int index, bool visible)
    {
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 60736), new object[] { @this.Layer.Id, index, visible });
    }

    internal static void PostIntAndFlag(this ClusterablePin2Collection @this, int index, bool focused)
    {
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 62805), new object[] { @this.Layer.Id, index, focused });
    }

    internal static void PublishIntAndTwoDoubles(this ClusterablePin2Collection @this, int index, double latitude, double longitude)
    {
        // Latitude comes before longitude in the argument array, so the script must read them in
        // that order.
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 61540), new object[] { @this.Layer.Id, index, latitude, longitude });
    }

    internal static void DispatchInt(this ClusterablePin2Collection @this, int index)
    {
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 62738), new object[] { @this.Layer.Id, index });
    }

    internal static void PublishNoArgs(this ClusterablePin2Collection @this)
    {
        // Only the layer id is sent.
        @this.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 60062), new object[] { @this.Layer.Id });
    }

    #endregion

    #endregion

    internal static void PublishItem(this ClusterablePin2Collection @this, int index, Pin2MarkerState state)
    {
        // The settings follow the state's current DisplayMode, as in the Pin4 notifier.
        var settings = state.GetDisplaySettings(state.DisplayMode);
        // Sends eight items: layer id, index, image path, hex text colour, key prefix, label
        // height, text and description. Unlike RenderPinLabel, the height gets no added increment
        // and no margin is sent.
        @this.Layer.Host.InvokeMember(nameof(PublishItem), new object[]
        {
            @this.Layer.Id, index, BridgeBase.ScriptBridge.GetMarkerImagePath(settings),
            ColorConverter.ToHexString(settings.TextColor), Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(settings.Size), state.Feature.Text, state.Feature.Description
        });
    }
}
