/*
 * Builds the script commands that mirror a Pin3Collection on the map page. Each command is a
 * ^Pin.* template plus an argument array, passed to the collection's
 * MarkerLayer.Context.InvokeMember. UpdatePin3Marker and UpdatePin3MarkerAt look up the marker
 * state's display settings for its DisplayMode. They then work out the icon path, the label font
 * size and the label's pixel position, and escape the feature's text and description with
 * ToJsStringContent. The Notify methods push single changes keyed by layer id and pin index;
 * NotifyPin3Cleared takes only the layer id. Nothing is cached between calls, so each call reads
 * the marker state afresh.
 */
using System.Drawing;
using System.Text;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;

internal static class PinThreeExtensions
{
    /// <summary>
    /// Extra pixels added to the label height for text outside the pin, plus the offset given to
    /// ComputeLabelPosition; a height of 16 becomes an 18px font.
    /// </summary>
    private static readonly int LabelPadding = 2,
                                LabelOffset = 0;

    private static string ToJsStringContent(string value)
    {
        if (value == null)
            return null;
        // Initial capacity only; escapes make the result longer, up to six chars per input char.
        var sb = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            switch (c)
            {
                case '\\': sb.Append("\\\\"); break;
                case '\'': sb.Append("\\'"); break;
                case '"': sb.Append("\\\""); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '<': sb.Append("\\u003c"); break;
                case '>': sb.Append("\\u003e"); break;
                default:
                    if (c < 0x20 || c == '\u2028' || c == '\u2029')
                        sb.AppendFormat("\\u{0:x4}", (int)c);
                    else
                        sb.Append(c);
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Sends the full add command for one pin, built from the marker state and its feature:
    /// position, icon, label layout, and the state's flags and opacity.
    /// </summary>
    internal static void UpdatePin3Marker(this Pin3Collection collection, Pin3MarkerState marker)
    {
        string imagePath;
        int fontSize;
        Point position;
        // The display settings chosen by DisplayMode supply the size, text colour and text
        // position for everything computed below.
        var settings = marker.GetDisplaySettings(marker.DisplayMode);
        imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath(settings);
        // Font size in pixels for the pin size; it is later sent as argument 8 with a px suffix.
        fontSize = MarkerMetrics.GetLabelHeight(settings.Size);
        using (var font = new Font(MarkerDisplaySettings.KeyPrefix, fontSize))
            using (var bitmap = new Bitmap(2, 2))
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.MeasureString(marker.Feature.Text, font);
        // Inside text keeps the label height and uses the anchor point for the size. Any other
        // position pads the font by LabelPadding and places the label relative to the pin's
        // radius.
        if (settings.TextPosition == EMarkerTextPosition.Inside)
        {
            position = Pin1DisplaySettings.GetAnchorPoint(settings.Size);
        }
        else
        {
            fontSize += LabelPadding;
            // The radius is cast to int before the call, truncating a fractional radius such as
            // 8.9 to 8.
            position = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, fontSize, marker.Feature.Text,
                                                        (int)MarkerMetrics.GetRadius(settings.Size), LabelOffset);
        }
        // The text and description end up inside single quotes in the template, hence the
        // escaping; the feature's Lat and Lng fill the LatLng constructor.
        collection.MarkerLayer.Context.InvokeMember("^Pin.AddWithText({0}, new LatLng({1},{2}),'{3}',{4},{5},'{6}','{7}',{8},'{9}','{10}','{11}',{12},'{13}','{14}',{15},{16},{17},{18},{19})",
                                            new object[]
                                            {
                                                /*0*/collection.MarkerLayer.Id,
                                                /*1*/marker.Feature.Lat,
                                                /*2*/marker.Feature.Lng,
                                                /*3*/imagePath,
                                                /*4*/position.X,
                                                /*5*/position.Y,
                                                /*6*/ColorConverter.ToHexString(settings.TextColor),
                                                /*7*/MarkerDisplaySettings.KeyPrefix,
                                                /*8*/fontSize.ToString() + "px",
                                                /*9*/ToJsStringContent(marker.Feature.Text),
                                                /*10*/ToJsStringContent(marker.Feature.Description),
                                                /*11*/marker.Active,
                                                /*12*/marker.IsOutlined,
                                                /*13*/marker.IsFilled,
                                                /*14*/marker.IsClickable,
                                                /*15*/marker.IsDraggable,
                                                /*16*/marker.Opacity,
                                                /*17*/marker.IsVisible
                                            });
    }

    /// <summary>
    /// Variant for a pin at a given index. It uses the same settings lookup, measuring and label
    /// layout as UpdatePin3Marker. Its argument list holds the layer id, the index and eight
    /// further values, without coordinates or the state's flags.
    /// </summary>
    internal static void UpdatePin3MarkerAt(this Pin3Collection collection, int index, Pin3MarkerState marker)
    {
        string imagePath;
        int fontSize;
        Point position;
        Pin3DisplaySettings settings = marker.GetDisplaySettings(marker.DisplayMode);
        fontSize = MarkerMetrics.GetLabelHeight(settings.Size);
        imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath(settings);
        using (var font = new Font(MarkerDisplaySettings.KeyPrefix, fontSize))
        using (var bitmap = new Bitmap(2, 2))
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.MeasureString(marker.Feature.Text, font);
        }
        if (settings.TextPosition == EMarkerTextPosition.Inside)
        {
            position = Pin1DisplaySettings.GetAnchorPoint(settings.Size);
        }
        else
        {
            // Padding happens before ComputeLabelPosition, so the position is worked out for the
            // font size that is actually sent.
            fontSize += LabelPadding;
            position = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, fontSize, marker.Feature.Text,
                                                        (int)MarkerMetrics.GetRadius(settings.Size), LabelOffset);
        }
        collection.MarkerLayer.Context.InvokeMember("^Pin.AddWithText({0}, new LatLng({1},{2}),'{3}',{4},{5},'{6}','{7}',{8},'{9}','{10}')",
                                            new object[]
                                            {
                                                /*0*/collection.MarkerLayer.Id,
                                                /*1*/index,
                                                /*2*/imagePath,
                                                /*3*/position.X,
                                                /*4*/position.Y,
                                                /*5*/ColorConverter.ToHexString(settings.TextColor),
                                                /*6*/MarkerDisplaySettings.KeyPrefix,
                                                /*7*/fontSize + "px",
                                                /*8*/ToJsStringContent(marker.Feature.Text),
                                                /*9*/ToJsStringContent(marker.Feature.Description)
                                            });
    }

    /// <summary>
    /// Sends the visibility value for the pin at index to SetVisible.
    /// </summary>
    internal static void NotifyPin3Visibility(this Pin3Collection collection, int index, bool value) =>
            collection.MarkerLayer.Context.InvokeMember(
                                                "^Pin.SetVisible({0},{1},'{2}')",
                                                new object[]
                                                {
                                                    /*0*/collection.MarkerLayer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// Forwards the selection state of the pin at index to SetSelected.
    /// </summary>
    internal static void NotifyPin3Selection(this Pin3Collection collection, int index, bool value) =>
            collection.MarkerLayer.Context.InvokeMember(
                                                "^Pin.SetSelected({0},{1},{2})",
                                                new object[]
                                                {
                                                    /*0*/collection.MarkerLayer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// Forwards value to SetDraggable for the pin at index.
    /// </summary>
    internal static void NotifyPin3Focus(this Pin3Collection collection, int index, bool value) =>
            collection.MarkerLayer.Context.InvokeMember(
                                                "^Pin.SetDraggable({0},{1},{2})",
                                                new object[]
                                                {
                                                    /*0*/collection.MarkerLayer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// Forwards value to SetPinSelectable for the pin at index.
    /// </summary>
    internal static void NotifyPin3Highlight(this Pin3Collection collection, int index, bool value) =>
            collection.MarkerLayer.Context.InvokeMember(
                                                "^Pin.SetPinSelectable({0},{1},{2})",
                                                new object[]
                                                {
                                                    /*0*/collection.MarkerLayer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    internal static void NotifyPin3Count(this Pin3Collection collection, int index, int value) =>
            collection.MarkerLayer.Context.InvokeMember(
                                                "^Pin.SetIcon({0},{1},{2},{3})",
                                                new object[]
                                                {
                                                    /*0*/collection.MarkerLayer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// The template string comes from StringDecryptor.DecryptString at run time; its arguments are
    /// the layer id, the pin index and the flag.
    /// </summary>
    internal static void NotifyPin3Enabled(this Pin3Collection collection, int index, bool value) =>
            collection.MarkerLayer.Context.InvokeMember(
                                                StringDecryptor.DecryptString("", 62794),
                                                new object[]
                                                {
                                                    /*0*/collection.MarkerLayer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// The template is again produced by StringDecryptor.DecryptString, with the layer id, index
    /// and flag as arguments.
    /// </summary>
    internal static void NotifyPin3Draggable(this Pin3Collection collection, int index, bool value) =>
            collection.MarkerLayer.Context.InvokeMember(
                                                StringDecryptor.DecryptString("", 57403),
                                                new object[]
                                                {
                                                    /*0*/collection.MarkerLayer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// Run-time template with four arguments: the layer id, the index, then latitude and longitude.
    /// </summary>
    internal static void NotifyPin3Position(this Pin3Collection collection, int index, double lat, double lng) =>
            collection.MarkerLayer.Context.InvokeMember(
                                                StringDecryptor.DecryptString("", 58468),
                                                new object[]
                                                {
                                                    /*0*/collection.MarkerLayer.Id,
                                                    /*1*/index,
                                                    /*2*/lat,
                                                    /*3*/lng
                                                });

    /// <summary>
    /// Removes the pin at index from this layer on the page.
    /// </summary>
    internal static void NotifyPin3Removed(this Pin3Collection collection, int index) => collection.MarkerLayer.Context.InvokeMember(
                                                                                                  "^Pin.Remove({0},{1})",
                                                                                                  new object[]
                                                                                                  {
                                                                                                      /*0*/collection.MarkerLayer.Id,
                                                                                                      /*1*/index
                                                                                                  });

    /// <summary>
    /// Takes the layer id alone, and so addresses the layer as a whole at once.
    /// </summary>
    internal static void NotifyPin3Cleared(this Pin3Collection collection) => collection.MarkerLayer.Context.InvokeMember("^Pin.RemoveAll({0})", new object[] { collection.MarkerLayer.Id });
}
