/*
 * Draws a Hyperlink widget as text on a rounded background box, placed inside the viewport by the
 * widget's alignment and margins. Draw measures the text, adds padding to size the box, and
 * positions it with GetOffsetX and GetOffsetY. It then paints the box and the text over it. It
 * also writes the box back as the widget's Envelope, so the widget's area matches what was drawn.
 */
using Mapsui;
using Mapsui.Rendering.Skia;
using Mapsui.Rendering.Skia.SkiaWidgets;
using Mapsui.Widgets;
using SkiaSharp;
using iSiMAN5.App.Extensions;

namespace iSiMAN5.App.Controls.Map.Rendering {
    internal class HyperlinkRenderer : ISkiaWidgetRenderer {
        public void Draw(SKCanvas canvas, IReadOnlyViewport viewport, IWidget widget, float layerOpacity) {
            var hyperlink = (Hyperlink)widget;
            // Null or empty text draws nothing and leaves the previous Envelope unchanged.
            if (string.IsNullOrEmpty(hyperlink.Text)) return;
            var paint = new SKPaint {
                Color = hyperlink.TextColor.ToSkia(layerOpacity),
                IsAntialias = true,
                TextSize = 9
            };
            var backgroundPaint = new SKPaint {
                Color = hyperlink.BackColor.ToSkia(layerOpacity)
            };
            var textRect = new SKRect();
            paint.MeasureText(hyperlink.Text, ref textRect);
            var width = textRect.Width;
            // The height comes from the font size, not from the measured glyphs, so the box keeps
            // the same height whatever letters the text contains.
            var height = paint.TextSize;

            // Example: text 40 wide with PaddingX 4 and PaddingY 2 gives a 48×13 box.
            var box = new SKRect(0, 0, width + hyperlink.PaddingX * 2, height + hyperlink.PaddingY * 2);

            var offsetX = GetOffsetX(box.Width, hyperlink.MarginX, widget.HorizontalAlignment, viewport.Width);
            var offsetY = GetOffsetY(box.Height, hyperlink.MarginY, widget.VerticalAlignment, viewport.Height);

            box.Offset(offsetX, offsetY);

            canvas.DrawRoundRect(box, hyperlink.CornerRadius, hyperlink.CornerRadius, backgroundPaint);
            widget.Envelope = box.ToMapsui();
            // Subtracting textRect.Left and Top moves the measured glyph bounds to the padded
            // corner; Top is negative for glyphs above the baseline, so the baseline moves down.
            canvas.DrawText(hyperlink.Text, offsetX - textRect.Left + hyperlink.PaddingX, offsetY - textRect.Top + hyperlink.PaddingY, paint);
            paint.Dispose();
            backgroundPaint.Dispose();
        }
        private static float GetOffsetX(float width, float offsetX, HorizontalAlignment horizontalAlignment, double screenWidth) {
            if (horizontalAlignment == HorizontalAlignment.Left)
                return offsetX;
            // The margin is measured from the right edge; a viewport 800 wide, a box 48 wide and a
            // margin of 10 give x=742.
            if (horizontalAlignment == HorizontalAlignment.Right)
                return (float)(screenWidth - width - offsetX);
            // Centring ignores the margin.
            if (horizontalAlignment == HorizontalAlignment.Center)
                return (float)(screenWidth * 0.5 - width * 0.5);
            // Any other alignment value throws, which stops the draw before anything is painted.
            throw new System.Exception("Unknown HorizontalAlignment type");
        }
        private static float GetOffsetY(float height, float offsetY, VerticalAlignment verticalAlignment, double screenHeight) {
            if (verticalAlignment == VerticalAlignment.Top)
                return offsetY;
            if (verticalAlignment == VerticalAlignment.Bottom)
                return (float)(screenHeight - height - offsetY);
            if (verticalAlignment == VerticalAlignment.Center)
                return (float)(screenHeight * 0.5 - height * 0.5);
            throw new System.Exception("Unknown VerticalAlignment type");
        }
    }
}
