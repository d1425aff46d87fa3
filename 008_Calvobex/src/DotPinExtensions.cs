/*
 * Extension methods that control dot pins on a map by invoking named script functions on the layer
 * host, always passing the collection's Layer.Id first. InitializeDotPin places a pin from a
 * display set with its position, info text, label settings and state flags, and ApplyDotPinStyle
 * restyles an existing pin by its marker id. The other methods change one property of one pin, or
 * remove through the layer id alone. The text colour is fixed to black here, not taken from the
 * mode settings.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

internal static class DotPinExtensions
{
    internal static void ApplyDotPinStyle(this DotPinCollection collection, int markerId, DotPinDisplaySet displaySet)
    {
        // Only the info text depends on the current mode's settings, because the colour is fixed,
        // so mode changes reach the map only through the text.
        var markerDisplaySetting = displaySet.GetModeSettings(displaySet.DisplayMode);
        var text = InfoWindowBuilder.DotPinUrl(displaySet.DotPinFeature, markerDisplaySetting);

        // The argument order must match the parameters of the AddMarkerToEventStack script
        // function. The layout is the same as the text-pin style update, except that black
        // replaces the mode colour.
        collection.Layer.Host.InvokeMember("AddMarkerToEventStack", new object[]
        {
            collection.Layer.Id,
            markerId,
            text,
            0,
            0,
            ColorConverter.ToHexString(Color.Black),
            MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(default(EMarkerSize)) + StringDecryptor.DecryptString("", 60327),
            StringDecryptor.DecryptString("", 61495),
            displaySet.DotPinFeature.Description
        });
    }

    /// <summary>
    /// The isVisible value for the pin is sent to setMarkerVisibleTo.
    /// </summary>
    internal static void SetDotPinVisibility(this DotPinCollection collection, int markerId, bool isVisible)
    {
        collection.Layer.Host.InvokeMember("setMarkerVisibleTo", new object[]
        {
            collection.Layer.Id,
            markerId,
            isVisible
        });
    }

    /// <summary>
    /// The isClickable value is sent to setMarkerClickableTo, so go by the parameter, not the
    /// method name.
    /// </summary>
    internal static void SetDotPinEnabled(this DotPinCollection collection, int markerId, bool isClickable)
    {
        collection.Layer.Host.InvokeMember("setMarkerClickableTo", new object[]
        {
            collection.Layer.Id,
            markerId,
            isClickable
        });
    }

    internal static void SetDotPinFlag(this DotPinCollection collection, int markerId, bool isDraggable)
    {
        collection.Layer.Host.InvokeMember("setMarkerDraggableTo", new object[]
        {
            collection.Layer.Id,
            markerId,
            isDraggable
        });
    }

    /// <summary>
    /// The script function name comes from StringDecryptor, so its target can't be read here. The
    /// arguments are layer id, marker id and flag.
    /// </summary>
    internal static void SetDotPinState(this DotPinCollection collection, int markerId, bool value)
    {
        collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 63565), new object[]
        {
            collection.Layer.Id,
            markerId,
            value
        });
    }

    internal static void SetDotPinValue(this DotPinCollection collection, int markerId, int zIndex)
    {
        collection.Layer.Host.InvokeMember("setMarkerZIndexTo", new object[]
        {
            collection.Layer.Id,
            markerId,
            zIndex
        });
    }

    /// <summary>
    /// The isClusterable value is sent to setMarkerClusterableTo for the single pin.
    /// </summary>
    internal static void SetDotPinSelected(this DotPinCollection collection, int markerId, bool isClusterable)
    {
        collection.Layer.Host.InvokeMember("setMarkerClusterableTo", new object[]
        {
            collection.Layer.Id,
            markerId,
            isClusterable
        });
    }

    /// <summary>
    /// This also uses a function name from StringDecryptor, with the same argument pattern as
    /// SetDotPinState.
    /// </summary>
    internal static void SetDotPinHighlighted(this DotPinCollection collection, int markerId, bool value)
    {
        collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 58125), new object[]
        {
            collection.Layer.Id,
            markerId,
            value
        });
    }

    /// <summary>
    /// After the two ids, lat and lng are passed on unchanged to
    /// scaleMarkerOnByHeadWidthDirectlyAt.
    /// </summary>
    internal static void SetDotPinCoordinates(this DotPinCollection collection, int markerId, double lat, double lng)
    {
        collection.Layer.Host.InvokeMember("scaleMarkerOnByHeadWidthDirectlyAt", new object[]
        {
            collection.Layer.Id,
            markerId,
            lat,
            lng
        });
    }

    /// <summary>
    /// Only the ids are sent, to a function named by StringDecryptor; no value goes with them.
    /// </summary>
    internal static void SetDotPinIndex(this DotPinCollection collection, int markerId)
    {
        collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 60369), new object[]
        {
            collection.Layer.Id,
            markerId
        });
    }

    /// <summary>
    /// Only the layer id is sent, so the removal targets the layer, not a single marker.
    /// </summary>
    internal static void RefreshDotPin(this DotPinCollection collection)
    {
        collection.Layer.Host.InvokeMember("removeMarkerFromMap", new object[]
        {
            collection.Layer.Id
        });
    }

    /// <summary>
    /// Places a new dot pin at the feature's position, using the current mode's settings for the
    /// info text.
    /// </summary>
    internal static void InitializeDotPin(this DotPinCollection collection, DotPinDisplaySet displaySet)
    {
        var settings = displaySet.GetModeSettings(displaySet.DisplayMode);
        // Because of nameof, the script function called here has the same name as this method, so
        // renaming the method also changes which function runs. Unlike ApplyDotPinStyle, the label
        // height goes in with nothing appended, and no extra StringDecryptor value comes before
        // the description.
        collection.Layer.Host.InvokeMember(nameof(InitializeDotPin), new object[]
        {
            collection.Layer.Id, displaySet.DotPinFeature.Lat, displaySet.DotPinFeature.Lng,
            InfoWindowBuilder.DotPinUrl(displaySet.DotPinFeature, settings), 0, 0,
            ColorConverter.ToHexString(Color.Black), MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(default(EMarkerSize)), displaySet.DotPinFeature.Description,
            displaySet.Active, displaySet.IsOutlined, displaySet.IsFilled, displaySet.IsClickable,
            displaySet.IsDraggable, displaySet.Opacity, displaySet.IsVisible
        });
    }
}
