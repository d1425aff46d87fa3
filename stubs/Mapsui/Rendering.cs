// Stand-in for package Mapsui.Rendering.Skia 2.x (and Mapsui.Rendering): the served Mapsui 5 has no net48 build.
// The renderer is plain: it hands features to the registered style renderers and draws vector styles as simple
// points, lines and polygons; labels are drawn as plain text. Conversions to SkiaSharp types are exact.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.Styles.Thematics;
using Mapsui.Widgets;
using SkiaSharp;

namespace Mapsui.Rendering
{
    public interface IStyleRenderer { }
    public interface IWidgetRenderer { }

    public interface ISymbolCache
    {
        Size GetSize(int bitmapId);
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }

    public interface IRenderer
    {
        void Render(object target, IReadOnlyViewport viewport, IEnumerable<ILayer> layers, IEnumerable<IWidget> widgets, Color background = null);
        MemoryStream RenderToBitmapStream(IReadOnlyViewport viewport, IEnumerable<ILayer> layers, Color background = null, float pixelDensity = 1);
        IDictionary<Type, IStyleRenderer> StyleRenderers { get; }
        IDictionary<Type, IWidgetRenderer> WidgetRenders { get; }
    }
}

namespace Mapsui.Rendering.Skia.SkiaStyles
{
    public interface ISkiaStyleRenderer : IStyleRenderer
    {
        bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache);
    }
}

namespace Mapsui.Rendering.Skia.SkiaWidgets
{
    public interface ISkiaWidgetRenderer : IWidgetRenderer
    {
        void Draw(SKCanvas canvas, IReadOnlyViewport viewport, IWidget widget, float layerOpacity);
    }
}

namespace Mapsui.Rendering.Skia
{
    using Mapsui.Rendering.Skia.SkiaStyles;
    using Mapsui.Rendering.Skia.SkiaWidgets;

    public class BitmapInfo
    {
        public SKImage Bitmap { get; set; }
        public SKPicture Picture { get; set; }
        public double Width => Bitmap?.Width ?? Picture?.CullRect.Width ?? 0;
        public double Height => Bitmap?.Height ?? Picture?.CullRect.Height ?? 0;
    }

    public static class BitmapHelper
    {
        /// <summary>Decodes an encoded image stream (PNG, JPEG, …).</summary>
        public static BitmapInfo LoadBitmap(object bitmapStream)
        {
            if (bitmapStream is Stream stream)
            {
                using (var data = SKData.Create(stream))
                    return new BitmapInfo { Bitmap = SKImage.FromEncodedData(data) };
            }
            if (bitmapStream is SKImage image) return new BitmapInfo { Bitmap = image };
            return null;
        }
    }

    public class SymbolCache : ISymbolCache
    {
        private readonly Dictionary<int, BitmapInfo> _cache = new Dictionary<int, BitmapInfo>();

        public BitmapInfo GetOrCreate(int bitmapId)
        {
            if (!_cache.TryGetValue(bitmapId, out var info))
                _cache[bitmapId] = info = BitmapHelper.LoadBitmap(BitmapRegistry.Instance.Get(bitmapId));
            return info;
        }

        public Size GetSize(int bitmapId)
        {
            var info = GetOrCreate(bitmapId);
            return info == null ? new Size(0, 0) : new Size(info.Width, info.Height);
        }
    }

    public static class ColorExtensions
    {
        /// <summary>The colour with its alpha multiplied by layerOpacity.</summary>
        public static SKColor ToSkia(this Color color, float layerOpacity = 1)
        {
            if (color == null) return new SKColor(128, 128, 128, 0);
            return new SKColor((byte)color.R, (byte)color.G, (byte)color.B, (byte)(color.A * layerOpacity));
        }
    }

    public static class BoundingBoxExtensions
    {
        public static SKRect ToSkia(this BoundingBox box) => new SKRect((float)box.MinX, (float)box.MinY, (float)box.MaxX, (float)box.MaxY);
    }

    public static class PolygonRenderer
    {
        /// <summary>The polygon's rings in screen coordinates as one path (even-odd filled).</summary>
        public static SKPath ToSkiaPath(this Polygon polygon, IReadOnlyViewport viewport, SKRect clipRect, float strokeWidth)
        {
            // The clipRect and strokeWidth arguments are ignored here, and every vertex goes into
            // the path. Mapsui's polygon renderer clips the vertices to clipRect.
            var path = new SKPath { FillType = SKPathFillType.EvenOdd };
            foreach (var ring in new[] { polygon.ExteriorRing }.Concat(polygon.InteriorRings))
            {
                var first = true;
                foreach (var vertex in ring.Vertices)
                {
                    var p = viewport.WorldToScreen(vertex);
                    if (first) path.MoveTo((float)p.X, (float)p.Y);
                    else path.LineTo((float)p.X, (float)p.Y);
                    first = false;
                }
                path.Close();
            }
            return path;
        }
    }

    public static class LineStringRenderer
    {
        /// <summary>
        /// The clipRect argument is ignored here, and every vertex goes into the path. Mapsui's
        /// line renderer reduces the points to those needed within clipRect.
        /// </summary>
        public static SKPath ToSkiaPath(this LineString lineString, IReadOnlyViewport viewport, SKRect clipRect)
        {
            var path = new SKPath();
            var first = true;
            foreach (var vertex in lineString.Vertices)
            {
                var p = viewport.WorldToScreen(vertex);
                if (first) path.MoveTo((float)p.X, (float)p.Y);
                else path.LineTo((float)p.X, (float)p.Y);
                first = false;
            }
            return path;
        }
    }

    public static class LabelRenderer
    {
        /// <summary>Draws the feature's label text centred (per the style's alignment) on the screen point.</summary>
        public static void Draw(SKCanvas canvas, LabelStyle style, IFeature feature, Point destination, float layerOpacity)
        {
            var text = style.GetLabelText(feature);
            if (string.IsNullOrEmpty(text)) return;
            // Only the font size, fore colour, back colour, offset and alignment of the style are
            // used. The style's halo is never drawn, unlike in Mapsui's label renderer.
            using (var paint = new SKPaint { IsAntialias = true, TextSize = (float)style.Font.Size, Color = style.ForeColor.ToSkia(layerOpacity) })
            {
                var width = paint.MeasureText(text);
                var x = (float)(destination.X + style.Offset.X);
                var y = (float)(destination.Y - style.Offset.Y);
                if (style.HorizontalAlignment == LabelStyle.HorizontalAlignmentEnum.Center) x -= width / 2;
                else if (style.HorizontalAlignment == LabelStyle.HorizontalAlignmentEnum.Right) x -= width;
                if (style.VerticalAlignment == LabelStyle.VerticalAlignmentEnum.Center) y += paint.TextSize / 2;
                else if (style.VerticalAlignment == LabelStyle.VerticalAlignmentEnum.Top) y += paint.TextSize;
                if (style.BackColor?.Color != null)
                    using (var back = new SKPaint { Color = style.BackColor.Color.ToSkia(layerOpacity) })
                        canvas.DrawRect(new SKRect(x - 2, y - paint.TextSize, x + width + 2, y + 4), back);
                canvas.DrawText(text, x, y, paint);
            }
        }
    }

    public class MapRenderer : IRenderer
    {
        private readonly SymbolCache _symbolCache = new SymbolCache();

        public IDictionary<Type, IStyleRenderer> StyleRenderers { get; } = new Dictionary<Type, IStyleRenderer>();
        public IDictionary<Type, IWidgetRenderer> WidgetRenders { get; } = new Dictionary<Type, IWidgetRenderer>();

        public void Render(object target, IReadOnlyViewport viewport, IEnumerable<ILayer> layers, IEnumerable<IWidget> widgets, Color background = null)
        {
            var canvas = (SKCanvas)target;
            if (background != null) canvas.Clear(background.ToSkia());
            foreach (var layer in layers.Where(l => l.Enabled && viewport.Resolution >= l.MinVisible && viewport.Resolution <= l.MaxVisible))
            {
                foreach (var feature in layer.GetFeaturesInView(viewport.Extent, viewport.Resolution).ToList())
                {
                    foreach (var style in Styles(layer.Style, feature).Concat(feature.Styles.SelectMany(s => Styles(s, feature))))
                    {
                        if (!style.Enabled || viewport.Resolution < style.MinVisible || viewport.Resolution > style.MaxVisible) continue;
                        if (StyleRenderers.TryGetValue(style.GetType(), out var renderer) && renderer is ISkiaStyleRenderer skia)
                            skia.Draw(canvas, viewport, layer, feature, style, _symbolCache);
                        else if (style is LabelStyle label && feature.Geometry?.BoundingBox != null)
                            LabelRenderer.Draw(canvas, label, feature, viewport.WorldToScreen(feature.Geometry.BoundingBox.Centroid), (float)layer.Opacity);
                        else if (style is VectorStyle vector)
                            DrawVector(canvas, viewport, feature.Geometry, vector, (float)(layer.Opacity * style.Opacity));
                    }
                }
            }
            foreach (var widget in widgets ?? Enumerable.Empty<IWidget>())
                if (widget.Enabled && WidgetRenders.TryGetValue(widget.GetType(), out var renderer) && renderer is ISkiaWidgetRenderer skia)
                    skia.Draw(canvas, viewport, widget, 1);
        }

        public MemoryStream RenderToBitmapStream(IReadOnlyViewport viewport, IEnumerable<ILayer> layers, Color background = null, float pixelDensity = 1)
        {
            using (var surface = SKSurface.Create(new SKImageInfo((int)(viewport.Width * pixelDensity), (int)(viewport.Height * pixelDensity))))
            {
                if (surface == null) return null;
                surface.Canvas.Scale(pixelDensity);
                Render(surface.Canvas, viewport, layers, new List<IWidget>(), background);
                using (var image = surface.Snapshot())
                using (var data = image.Encode())
                {
                    var stream = new MemoryStream();
                    data.SaveTo(stream);
                    return stream;
                }
            }
        }

        private static IEnumerable<IStyle> Styles(IStyle style, IFeature feature)
        {
            switch (style)
            {
                case null: return Enumerable.Empty<IStyle>();
                case IThemeStyle theme: return Styles(theme.GetStyle(feature), feature);
                case StyleCollection collection: return collection.Styles.SelectMany(s => Styles(s, feature));
                default: return new[] { style };
            }
        }

        private static void DrawVector(SKCanvas canvas, IReadOnlyViewport viewport, IGeometry geometry, VectorStyle style, float opacity)
        {
            switch (geometry)
            {
                case Point point:
                    var p = viewport.WorldToScreen(point);
                    // A point is drawn only as a filled circle, scaled by SymbolScale. No outline
                    // is drawn, and symbol type, offset and rotation are not used, unlike Mapsui's
                    // symbol style renderer, which also strokes the outline.
                    var radius = (float)(SymbolStyle.DefaultWidth / 2 * ((style as SymbolStyle)?.SymbolScale ?? 1));
                    using (var fill = new SKPaint { IsAntialias = true, Color = style.Fill?.Color.ToSkia(opacity) ?? SKColors.Transparent })
                        canvas.DrawCircle((float)p.X, (float)p.Y, radius, fill);
                    break;
                case Polygon polygon:
                    using (var path = polygon.ToSkiaPath(viewport, canvas.LocalClipBounds, 1))
                    {
                        if (style.Fill?.Color != null && style.Fill.FillStyle != FillStyle.Hollow)
                            using (var fill = new SKPaint { IsAntialias = true, Color = style.Fill.Color.ToSkia(opacity) })
                                canvas.DrawPath(path, fill);
                        if (style.Outline?.Color != null)
                            using (var stroke = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = (float)style.Outline.Width, Color = style.Outline.Color.ToSkia(opacity) })
                                canvas.DrawPath(path, stroke);
                    }
                    break;
                case LineString line:
                    if (style.Line?.Color != null)
                        using (var path = line.ToSkiaPath(viewport, canvas.LocalClipBounds))
                        using (var stroke = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = (float)style.Line.Width, Color = style.Line.Color.ToSkia(opacity) })
                            canvas.DrawPath(path, stroke);
                    break;
                case MultiPoint multiPoint:
                    foreach (var part in multiPoint.Points) DrawVector(canvas, viewport, part, style, opacity);
                    break;
                case MultiLineString multiLine:
                    foreach (var part in multiLine.LineStrings) DrawVector(canvas, viewport, part, style, opacity);
                    break;
                case MultiPolygon multiPolygon:
                    foreach (var part in multiPolygon.Polygons) DrawVector(canvas, viewport, part, style, opacity);
                    break;
            }
        }
    }
}

namespace Mapsui.Rendering.Skia.Extensions
{
    public static class SkiaExtensions
    {
        public static SKRect ToSKRect(this BoundingBox box) => new SKRect((float)box.MinX, (float)box.MinY, (float)box.MaxX, (float)box.MaxY);
        public static SKPoint ToSKPoint(this Point point) => new SKPoint((float)point.X, (float)point.Y);
    }
}
