/*
 * Turns changes to a Pin4Collection's pins into script commands for the map page. Every method
 * fills a ^Pin.* command template with the layer id and further values, and passes both to the
 * layer's Context.InvokeMember. Nothing is returned, and no state is kept apart from two label
 * constants. The UpdatePin4Marker overloads first resolve the marker's display settings for its
 * current DisplayMode. From those they derive the icon path, label font size and label position,
 * then escape the pin's text and description with ToJsStringContent. The Notify methods forward
 * one value for the pin at an index, except NotifyPin4Cleared, which passes only the layer id.
 */
using System.Drawing;
using System.Text;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;

internal static class PinFourExtensions
{
    /// <summary>
    /// LabelPadding is added to the label height when the text sits outside the pin, and
    /// LabelOffset is the last argument of ComputeLabelPosition. For a label height of 12, the font
    /// sent is 14px.
    /// </summary>
    private static readonly int LabelPadding = 2,
                                LabelOffset = 0;

    private static string ToJsStringContent(string value)
    {
        if (value == null)
            return null;
        // Length is only an initial capacity; each escaped char adds between one and five more
        // chars.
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
    /// Sends the full add command for one pin: coordinates, icon, label layout, and the marker's
    /// style flags and opacity, all read from marker at call time.
    /// </summary>
    internal static void UpdatePin4Marker(this Pin4Collection collection, Pin4FeatureStyle marker)
    {
        string imagePath;
        int fontSize;
        Point position;
        // The settings for the current DisplayMode decide the icon, size, text colour and text
        // position, so every later value depends on this lookup.
        var settings = marker.GetPinSettings(marker.DisplayMode);
        imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath(settings);
        // The label height for the pin size is the font size in pixels, sent as argument 8 with a
        // px suffix.
        fontSize = MarkerMetrics.GetLabelHeight(settings.Size);
        using (var font = new Font(MarkerDisplaySettings.KeyPrefix, fontSize))
            using (var bitmap = new Bitmap(2, 2))
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.MeasureString(marker.Pin.Text, font);
        // With Inside, the text is anchored at the point Pin1DisplaySettings gives for the size,
        // and the font size is kept. Otherwise the label goes beside the pin, and its position is
        // computed from the enlarged font.
        if (settings.TextPosition == EMarkerTextPosition.Inside)
        {
            position = Pin1DisplaySettings.GetAnchorPoint(settings.Size);
        }
        else
        {
            fontSize += LabelPadding;
            // ComputeLabelPosition gets the font name, the padded size, the text, the pin radius
            // truncated to int, and LabelOffset; a radius of 10.7 is passed as 10.
            position = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, fontSize, marker.Pin.Text,
                                                        (int)MarkerMetrics.GetRadius(settings.Size), LabelOffset);
        }
        // Several arguments, among them the text (9) and description (10), sit inside single
        // quotes in the template, which is why they go through ToJsStringContent first. Lat and
        // Lng fill the LatLng constructor.
        collection.Layer.Context.InvokeMember("^Pin.AddWithText({0}, new LatLng({1},{2}),'{3}',{4},{5},'{6}','{7}',{8},'{9}','{10}','{11}',{12},'{13}','{14}',{15},{16},{17},{18},{19})",
                                            new object[]
                                            {
                                                /*0*/collection.Layer.Id,
                                                /*1*/marker.Pin.Lat,
                                                /*2*/marker.Pin.Lng,
                                                /*3*/imagePath,
                                                /*4*/position.X,
                                                /*5*/position.Y,
                                                /*6*/ColorConverter.ToHexString(settings.TextColor),
                                                /*7*/MarkerDisplaySettings.KeyPrefix,
                                                /*8*/fontSize.ToString() + "px",
                                                /*9*/ToJsStringContent(marker.Pin.Text),
                                                /*10*/ToJsStringContent(marker.Pin.Description),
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
    /// Shows or hides the pin at index of this layer through the page's SetVisible command.
    /// </summary>
    internal static void NotifyPin4Visibility(this Pin4Collection collection, int index, bool value) =>
            collection.Layer.Context.InvokeMember(
                                                "^Pin.SetVisible({0},{1},'{2}')",
                                                new object[]
                                                {
                                                    /*0*/collection.Layer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// Passes the selection flag for the pin at index to SetSelected.
    /// </summary>
    internal static void NotifyPin4Selection(this Pin4Collection collection, int index, bool value) =>
            collection.Layer.Context.InvokeMember(
                                                "^Pin.SetSelected({0},{1},{2})",
                                                new object[]
                                                {
                                                    /*0*/collection.Layer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// The value is sent to SetDraggable for the pin at index.
    /// </summary>
    internal static void NotifyPin4Focus(this Pin4Collection collection, int index, bool value) =>
            collection.Layer.Context.InvokeMember(
                                                "^Pin.SetDraggable({0},{1},{2})",
                                                new object[]
                                                {
                                                    /*0*/collection.Layer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// The value is sent to SetPinSelectable for the pin at index.
    /// </summary>
    internal static void NotifyPin4Highlight(this Pin4Collection collection, int index, bool value) =>
            collection.Layer.Context.InvokeMember(
                                                "^Pin.SetPinSelectable({0},{1},{2})",
                                                new object[]
                                                {
                                                    /*0*/collection.Layer.Id,
                                                    /*1*/index, /*2*/value
                                                });

    internal static void NotifyPin4Count(this Pin4Collection collection, int index, int value) =>
            collection.Layer.Context.InvokeMember(
                                                "^Pin.SetIcon({0},{1},{2},{3})",
                                                new object[]
                                                {
                                                    /*0*/collection.Layer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// The command template is produced at run time by StringDecryptor.DecryptString rather than
    /// written here; its arguments are the layer id, the index and the flag.
    /// </summary>
    internal static void NotifyPin4Enabled(this Pin4Collection collection, int index, bool value) =>
            collection.Layer.Context.InvokeMember(
                                                StringDecryptor.DecryptString("", 62979),
                                                new object[]
                                                {
                                                    /*0*/collection.Layer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// The template again comes from StringDecryptor.DecryptString at run time, with the layer id,
    /// index and flag as arguments.
    /// </summary>
    internal static void NotifyPin4Draggable(this Pin4Collection collection, int index, bool value) =>
            collection.Layer.Context.InvokeMember(
                                                StringDecryptor.DecryptString("", 57893),
                                                new object[]
                                                {
                                                    /*0*/collection.Layer.Id,
                                                    /*1*/index,
                                                    /*2*/value
                                                });

    /// <summary>
    /// Same run-time template source; lat and lng follow the index as arguments 2 and 3.
    /// </summary>
    internal static void NotifyPin4Position(this Pin4Collection collection, int index, double lat, double lng) =>
            collection.Layer.Context.InvokeMember(
                                                StringDecryptor.DecryptString("", 57886),
                                                new object[]
                                                {
                                                    /*0*/collection.Layer.Id,
                                                    /*1*/index,
                                                    /*2*/lat,
                                                    /*3*/lng
                                                });

    /// <summary>
    /// Asks the page to drop the pin at index from this layer.
    /// </summary>
    internal static void NotifyPin4Removed(this Pin4Collection collection, int index) => collection.Layer.Context.InvokeMember(
                                                                                                  "^Pin.Remove({0},{1})",
                                                                                                  new object[]
                                                                                                  {
                                                                                                      /*0*/collection.Layer.Id,
                                                                                                      /*1*/index
                                                                                                  });

    /// <summary>
    /// Only the layer id is passed, so the command targets the whole layer rather than one index.
    /// </summary>
    internal static void NotifyPin4Cleared(this Pin4Collection collection) => collection.Layer.Context.InvokeMember("^Pin.RemoveAll({0})", new object[] { collection.Layer.Id });

    /// <summary>
    /// Like the other overload, it re-derives the icon path, font size and label position from the
    /// marker's current settings. It skips the text measurement, and sends the layer id and index
    /// with eight further values, without coordinates or style flags.
    /// </summary>
    internal static void UpdatePin4Marker(this Pin4Collection collection, int index, Pin4FeatureStyle marker)
    {
        Point position;
        var settings = marker.GetPinSettings(marker.DisplayMode);
        string imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath(settings);
        int fontSize = MarkerMetrics.GetLabelHeight(settings.Size);
        if (settings.TextPosition == EMarkerTextPosition.Inside)
        {
            position = Pin1DisplaySettings.GetAnchorPoint(settings.Size);
        }
        else
        {
            // Same padding rule as the other overload, so both send the same font size for the
            // same settings.
            fontSize += LabelPadding;
            position = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, fontSize, marker.Pin.Text,
                                                        (int)MarkerMetrics.GetRadius(settings.Size), LabelOffset);
        }
        collection.Layer.Context.InvokeMember("^Pin.AddWithText({0}, new LatLng({1},{2}),'{3}',{4},{5},'{6}','{7}',{8},'{9}','{10}')",
                                            new object[]
                                            {
                                                /*0*/collection.Layer.Id,
                                                /*1*/index,
                                                /*2*/imagePath,
                                                /*3*/position.X,
                                                /*4*/position.Y,
                                                /*5*/ColorConverter.ToHexString(settings.TextColor),
                                                /*6*/MarkerDisplaySettings.KeyPrefix,
                                                /*7*/fontSize + "px",
                                                /*8*/ToJsStringContent(marker.Pin.Text),
                                                /*9*/ToJsStringContent(marker.Pin.Description)
                                            });
    }
}
