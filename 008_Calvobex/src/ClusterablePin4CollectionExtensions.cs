/*
 * Pushes changes of a ClusterablePin4Collection to the page script. Every method calls
 * InvokeMember on the collection's Layer.Owner with a member name and an argument array whose
 * first item is Layer.Id, so the script side can tell which layer is meant. Most methods then pass
 * a pin id and one value. NotifyPinAdded and RenderPinLabel send full display data instead: they
 * take the state's settings for its current DisplayMode and turn them into an image path, a hex
 * text colour and a label height. The class keeps no state of its own, and each call relies on
 * Layer and Owner being set.
 */
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

internal static class ClusterablePin4CollectionExtensions
{
    internal static void NotifyPinStateChanged(this ClusterablePin4Collection collection, int pinId, bool value)
    {
        // The arguments are positional, so the script member receives layer id, pin id, then the
        // flag; changing this order changes what the page reads.
        collection.Layer.Owner.InvokeMember("AddPin", new object[] { collection.Layer.Id, pinId, value });
    }

    internal static void NotifyPinVisibilityChanged(this ClusterablePin4Collection collection, int pinId, bool value)
    {
        collection.Layer.Owner.InvokeMember("RemovePin", new object[] { collection.Layer.Id, pinId, value });
    }

    internal static void NotifyPinSelectionChanged(this ClusterablePin4Collection collection, int pinId, bool value)
    {
        collection.Layer.Owner.InvokeMember("UpdatePin", new object[] { collection.Layer.Id, pinId, value });
    }

    internal static void NotifyCollectionToggled(this ClusterablePin4Collection collection, bool value)
    {
        collection.Layer.Owner.InvokeMember("ShowClusterPin", new object[] { collection.Layer.Id, value });
    }

    internal static void NotifyPinIndexChanged(this ClusterablePin4Collection collection, int pinId)
    {
        collection.Layer.Owner.InvokeMember("UpdateClusterPin", new object[] { collection.Layer.Id, pinId });
    }

    internal static void NotifyPinEnabledChanged(this ClusterablePin4Collection collection, int pinId, bool value)
    {
        collection.Layer.Owner.InvokeMember("RemovePins", new object[] { collection.Layer.Id, pinId, value });
    }

    internal static void NotifyPinValueChanged(this ClusterablePin4Collection collection, int pinId, int value)
    {
        // Unlike the flag notifiers, this one sends an int after the pin id.
        collection.Layer.Owner.InvokeMember("DragPin", new object[] { collection.Layer.Id, pinId, value });
    }

    internal static void NotifyPinDraggableChanged(this ClusterablePin4Collection collection, int pinId, bool value)
    {
        collection.Layer.Owner.InvokeMember("UpdatePinText", new object[] { collection.Layer.Id, pinId, value });
    }

    internal static void NotifyPinClickableChanged(this ClusterablePin4Collection collection, int pinId, bool value)
    {
        collection.Layer.Owner.InvokeMember("UpdatePinTooltip", new object[] { collection.Layer.Id, pinId, value });
    }

    internal static void NotifyPinPositionChanged(this ClusterablePin4Collection collection, int pinId, double first, double second)
    {
        // first and second go through unchanged after the pin id, so the script member receives
        // four arguments in this order.
        collection.Layer.Owner.InvokeMember("UpdatePinLocation", new object[] { collection.Layer.Id, pinId, first, second });
    }

    internal static void NotifyPinRemoved(this ClusterablePin4Collection collection, int pinId)
    {
        // Only the layer id and the pin id are sent, with no value.
        collection.Layer.Owner.InvokeMember("Cluster", new object[] { collection.Layer.Id, pinId });
    }


    internal static void NotifyCollectionCleared(this ClusterablePin4Collection collection)
    {
        // Only the layer id is sent, so the call names the layer as a whole and no single pin.
        collection.Layer.Owner.InvokeMember("ShowPath", new object[] { collection.Layer.Id });
    }

    /// <summary>
    /// Read once, when the class is first used. It is added to every label height that
    /// NotifyPinAdded and RenderPinLabel send.
    /// </summary>
    private static readonly int LabelSizeIncrement = ResourceTable.GetInt(3);

    /// <summary>
    /// Also read once, and passed unchanged as the margin argument after the label height.
    /// </summary>
    private static readonly int LabelMargin = ResourceTable.GetInt(0);


    internal static void NotifyPinAdded(this ClusterablePin4Collection collection, Pin4FeatureStyle state)
    {
        // The settings are chosen by the state's current DisplayMode, so the image, the text
        // colour and the label size all follow that mode.
        var settings = state.GetPinSettings(state.DisplayMode);
        // Uses the method's own name as the script member. The array holds seventeen items in this
        // order: layer id, latitude, longitude, image path, hex colour, key prefix, label height
        // plus LabelSizeIncrement, margin, text, description, then Active, IsOutlined, IsFilled,
        // IsClickable, IsDraggable, Opacity and IsVisible.
        collection.Layer.Owner.InvokeMember(nameof(NotifyPinAdded), new object[]
        {
            collection.Layer.Id, state.Pin.Lat, state.Pin.Lng, BridgeBase.ScriptBridge.GetMarkerImagePath(settings),
            ColorConverter.ToHexString(settings.TextColor), Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(settings.Size) + LabelSizeIncrement, LabelMargin, state.Pin.Text, state.Pin.Description,
            state.Active, state.IsOutlined, state.IsFilled, state.IsClickable, state.IsDraggable, state.Opacity, state.IsVisible
        });
    }

    internal static void RenderPinLabel(this ClusterablePin4Collection collection, int index, Pin4FeatureStyle state)
    {
        var settings = state.GetPinSettings(state.DisplayMode);
        // Sends nine items. It carries the same label data as NotifyPinAdded but addresses the pin
        // by index, and it sends no position and no state flags.
        collection.Layer.Owner.InvokeMember(nameof(RenderPinLabel), new object[]
        {
            collection.Layer.Id, index, BridgeBase.ScriptBridge.GetMarkerImagePath(settings),
            ColorConverter.ToHexString(settings.TextColor), Calvobex.GoogleMap.DisplaySettings.Markers.MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(settings.Size) + LabelSizeIncrement, LabelMargin, state.Pin.Text, state.Pin.Description
        });
    }
}
