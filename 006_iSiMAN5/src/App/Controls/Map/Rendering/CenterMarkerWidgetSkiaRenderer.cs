/*
 * Fills the centre marker widget's SVG path at the middle of the viewport, scaled uniformly so
 * that its larger side equals the widget's Size. The canvas is saved and restored around the draw,
 * so later drawing keeps the original transform. The colour takes the widget's own opacity, not
 * the layer's.
 */
using Mapsui;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Rendering.Skia.SkiaWidgets;
using Mapsui.Styles;
using Mapsui.Widgets;
using SkiaSharp;
using System;

namespace iSiMAN5.App.Controls.Map.Rendering {
    internal class CenterMarkerWidgetSkiaRenderer : ISkiaWidgetRenderer {
        public void Draw(SKCanvas canvas, IReadOnlyViewport viewport, IWidget widget, float layerOpacity) {
            if (widget is CenterMarkerWidget markerWidget) {
                using (SKPath path = SKPath.ParseSvgPathData(markerWidget.SvgPath))
                using (SKPaint paint = new SKPaint {
                    Color = markerWidget.Color.ToSkia(markerWidget.Opacity),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true
                }) {
                    path.GetTightBounds(out SKRect bounds);
                    canvas.Save();
                    canvas.Translate((float)viewport.Width / 2f, (float)viewport.Height / 2f);

                    // The smaller factor keeps the aspect ratio; for example, Size 24 on a 12 by 6
                    // path gives 2, drawing 24 by 12.
                    var scaleX = markerWidget.Size / bounds.Width;
                    var scaleY = markerWidget.Size / bounds.Height;
                    canvas.Scale(Math.Min(scaleX, scaleY));

                    // This is applied after scaling in path units, so the path's centre lands on
                    // the viewport centre.
                    canvas.Translate(-bounds.MidX, -bounds.MidY); // Center the path
                    canvas.DrawPath(path, paint);
                    canvas.Restore();
                }
            }
        }
    }

}
