/*
 * Sends the pin markers of a collection to a map script held by the layer's owner, by calling
 * named script functions through InvokeMember with the layer id as the first argument. The full
 * sends take the pin's display settings for its current mode and turn them into an image path, a
 * label font size and a label anchor. They then either add a new marker at the feature's
 * coordinates or restyle the marker at an index. The smaller calls change one attribute of the
 * marker at an index, move it, hide it, or hide all markers of the layer. The only state kept here
 * is two layout constants.
 */
using System.Drawing;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

static class PinCollectionExtensions
{

    #region Pin1

    /// <summary>
    /// Pixels added to the label font size when the text is not drawn inside the pin.
    /// </summary>
    private static readonly int LabelSpacing = 2;
    /// <summary>
    /// Passed as the last argument to LabelLayout.ComputeLabelPosition.
    /// </summary>
    private static readonly int LabelOffset = 0;

    /// <summary>
    /// Adds a new marker at the feature's latitude and longitude. The argument order must match the
    /// parameters of the script function. The font name comes from KeyPrefix, and the size is sent
    /// as a pixel string such as "12px".
    /// </summary>
    internal static void SendPinDisplay(this Pin1Collection self, Pin1MarkerState p)
    {
        Pin1DisplaySettings q = p.GetDisplaySettings(p.DisplayMode);
        string imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath(q);
        int fontSize = MarkerMetrics.GetLabelHeight(q.Size);

        using (Font font = new Font(MarkerDisplaySettings.KeyPrefix, fontSize))
        {
            using (Bitmap bitmap = new Bitmap(2, 2))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.MeasureString(p.Feature.Text, font);
                }
            }
        }

        Point anchor;
        // For inside text, the anchor is fixed by the pin size. For any other position, it is
        // computed from the label text, the font and the pin radius.
        if (q.TextPosition == EMarkerTextPosition.Inside)
        {
            anchor = Pin1DisplaySettings.GetAnchorPoint(q.Size);
        }
        else
        {
            // For example, a label height of 12 becomes 14 here. Both the anchor layout and the
            // "14px" size sent below use that enlarged value.
            fontSize += LabelSpacing;
            anchor = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, fontSize, p.Feature.Text, (int)MarkerMetrics.GetRadius(q.Size), LabelOffset);
        }

        // The text color is sent as a hex string. The six flags and the opacity that follow come
        // straight from the marker state.
        self.Layer.Owner.InvokeMember("AddCalvobexGmap1MarkerPin1", new object[]
        {
            self.Layer.Id,
            p.Feature.Lat,
            p.Feature.Lng,
            imagePath,
            anchor.X,
            anchor.Y,
            ColorConverter.ToHexString(q.TextColor),
            MarkerDisplaySettings.KeyPrefix,
            fontSize + "px",
            p.Feature.Text,
            p.Feature.Description,
            p.Active,
            p.IsOutlined,
            p.IsFilled,
            p.IsClickable,
            p.IsDraggable,
            p.Opacity,
            p.IsVisible
        });
    }

    /// <summary>
    /// Restyles the marker that already exists at index in the layer. Unlike SendPinDisplay, it
    /// sends no coordinates, state flags or opacity, only the image, anchor, label style and text.
    /// </summary>
    internal static void SendPinDisplayById(this Pin1Collection self, int index, Pin1MarkerState p)
    {
        Pin1DisplaySettings q = p.GetDisplaySettings(p.DisplayMode);
        string imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath(q);
        int fontSize = MarkerMetrics.GetLabelHeight(q.Size);

        using (Font font = new Font(MarkerDisplaySettings.KeyPrefix, fontSize))
        {
            using (Bitmap bitmap = new Bitmap(2, 2))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.MeasureString(p.Feature.Text, font);
                }
            }
        }

        Point anchor;
        if (q.TextPosition == EMarkerTextPosition.Inside)
        {
            anchor = Pin1DisplaySettings.GetAnchorPoint(q.Size);
        }
        else
        {
            fontSize += LabelSpacing;
            anchor = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, fontSize, p.Feature.Text, (int)MarkerMetrics.GetRadius(q.Size), LabelOffset);
        }

        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1", new object[]
        {
            self.Layer.Id,
            index,
            imagePath,
            anchor.X,
            anchor.Y,
            ColorConverter.ToHexString(q.TextColor),
            MarkerDisplaySettings.KeyPrefix,
            MarkerMetrics.GetLabelHeight(q.Size) + "px",
            p.Feature.Text,
            p.Feature.Description
        });
    }

    #endregion

    #region Pin1Attribute

    /// <summary>
    /// Each setter in this region forwards one value for the marker at index to its own script
    /// function, in the order layer id, index, value.
    /// </summary>
    internal static void NotifyPinState(this Pin1Collection self, int index, bool value)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1Pp", new object[] { self.Layer.Id, index, value });
    }

    internal static void NotifyPinStateTwo(this Pin1Collection self, int index, bool value)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1Opacity", new object[] { self.Layer.Id, index, value });
    }

    internal static void NotifyPinStateThree(this Pin1Collection self, int index, bool value)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1PpsView", new object[] { self.Layer.Id, index, value });
    }

    internal static void NotifyPinStateFour(this Pin1Collection self, int index, bool value)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1PpsDrag", new object[] { self.Layer.Id, index, value });
    }

    internal static void NotifyPinIntValue(this Pin1Collection self, int index, int value)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1Info", new object[] { self.Layer.Id, index, value });
    }

    internal static void NotifyPinStateFive(this Pin1Collection self, int index, bool value)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1Reduce", new object[] { self.Layer.Id, index, value });
    }

    internal static void NotifyPinStateSix(this Pin1Collection self, int index, bool value)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1Back", new object[] { self.Layer.Id, index, value });
    }

    /// <summary>
    /// a and b are passed as two separate arguments after the index, in that order.
    /// </summary>
    internal static void NotifyPinCoordinates(this Pin1Collection self, int index, double a, double b)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1PpsLat", new object[] { self.Layer.Id, index, a, b });
    }

    /// <summary>
    /// Sends only the layer id and index; the script function does the hiding.
    /// </summary>
    internal static void NotifyPinRemoved(this Pin1Collection self, int index)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1PpsHide", new object[] { self.Layer.Id, index });
    }

    /// <summary>
    /// Acts on the whole layer, so no index is passed.
    /// </summary>
    internal static void NotifyPinCleared(this Pin1Collection self)
    {
        self.Layer.Owner.InvokeMember("SetCalvobexGmap1MarkerPin1HideAll", new object[] { self.Layer.Id });
    }

    #endregion

}
