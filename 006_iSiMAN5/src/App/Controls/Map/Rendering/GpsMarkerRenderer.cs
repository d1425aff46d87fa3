/*
 * Draws a GPS marker style as its icon path, filled in the style's colour and opacity and centred
 * on the feature's point. The path is scaled so that its larger side equals Size. Other styles or
 * non-point geometries return false so other renderers can take them.
 */
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Rendering.Skia.SkiaStyles;
using Mapsui.Styles;
using iSiMAN5.App.Controls.Map.Styles;
using SkiaSharp;
using System;

namespace iSiMAN5.App.Controls.Map.Rendering {
    internal class GpsMarkerRenderer : ISkiaStyleRenderer {
        public bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache) {
            if (style is GpsMarkerStyle markerStyle) {
                if (feature.Geometry is Mapsui.Geometries.Point worldPoint) {
                    SKColor color = markerStyle.Color.ToSkia(markerStyle.Opacity);
                    Mapsui.Geometries.Point screenPoint = viewport.WorldToScreen(worldPoint);
                    SKPath path = markerStyle.IconPath;
                    path.GetTightBounds(out SKRect bounds);
                    // The smaller factor fits the icon into a Size by Size square without
                    // distortion; only the style opacity applies here, not the layer's.
                    float scale = Math.Min(markerStyle.Size / bounds.Width, markerStyle.Size / bounds.Height);
                    // Save and Restore keep the translation and scale from affecting features
                    // drawn later on the same canvas.
                    canvas.Save();
                    canvas.Translate((float)screenPoint.X, (float)screenPoint.Y);
                    canvas.Scale(scale);
                    canvas.Translate(-bounds.MidX, -bounds.MidY); // Center the path

                    using SKPaint markerPaint = new SKPaint {
                        Color = color,
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true,
                    };

                    canvas.DrawPath(path, markerPaint);
                    canvas.Restore();
                    return true;
                }
            }
            return false;
        }
    }
}
