/*
 * Draws a raster style onto a polygon feature. The polygon is taken to screen space, the canvas is
 * turned by the angle of the polygon's first edge, and the image is laid into the turned polygon's
 * axis-aligned box. Small footprints use the single thumbnail, and larger ones use the grid of
 * tiles, each scaled to fit. Layer opacity reaches the image through the paint's alpha.
 */
using System;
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
using iSiMAN5.App.Extensions;

namespace iSiMAN5.App.Controls.Map.Rendering {
    internal class RasterRenderer : ISkiaStyleRenderer {
        private static readonly SKPaint DefaultPaint = new SKPaint { FilterQuality = SKFilterQuality.Low };

        /// <summary>
        /// Returns true once the raster is drawn, and false when the style is not a RasterStyle or
        /// the geometry is not a polygon, so other renderers can handle it.
        /// </summary>
        public bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache) {
            if (style is RasterStyle rasterStyle) {
                if (feature.Geometry is Polygon polygon) {
                    // An image that failed to load leaves nothing to draw.
                    if (rasterStyle.BitmapInfo?.Bitmap == null)
                        return true;
                    Polygon wPolygon = polygon.WorldToScreen(viewport);
                    var points = wPolygon.MainVertices();
                    // The polygon is rotated by the first-edge angle about its box centre to give
                    // the box the image is drawn into, and the canvas is turned by the same angle
                    // about the same centre.
                    double rotDegrees = points[0].GetAngle(points[1]);
                    Polygon rotPolygon = wPolygon.Rotate(rotDegrees, wPolygon.BoundingBox.Centroid);

                    canvas.RotateDegrees((float)rotDegrees, (float)wPolygon.BoundingBox.Centroid.X, (float)wPolygon.BoundingBox.Centroid.Y);
                    SKPaint paint = GetPaint((float)layer.Opacity);

                    // Up to 512 by 512 screen pixels, the whole thumbnail is drawn antialiased
                    // into the box instead of the tiles.
                    if (rotPolygon.BoundingBox.Width <= 512 && rotPolygon.BoundingBox.Height <= 512) {
                        paint.IsAntialias = true;
                        canvas.DrawImage(rasterStyle.Thumbnail, rotPolygon.BoundingBox.ToSkia(), paint);
                    } else {
                        SKImage[,] tiles = rasterStyle.Tiles;
                        int rowCount = tiles.GetLength(0);
                        int colCount = tiles.GetLength(1);
                        // Each tile covers 512 source pixels, scaled by box size over bitmap size;
                        // for example, a 2048-pixel-wide bitmap shown 1024 pixels wide gives
                        // 256-pixel tiles, with four across.
                        double tileWidth = 512d * rotPolygon.BoundingBox.Width / rasterStyle.BitmapInfo.Width;
                        double tileHeight = 512d * rotPolygon.BoundingBox.Height / rasterStyle.BitmapInfo.Height;

                        for (int i = 0; i < rowCount; i++) {
                            for (int j = 0; j < colCount; j++) {
                                var destination = new SKRect((float)(rotPolygon.BoundingBox.MinX + j * tileWidth),
                                    (float)(rotPolygon.BoundingBox.MinY + i * tileHeight),
                                    (float)(rotPolygon.BoundingBox.MinX + (j + 1) * tileWidth),
                                    (float)(rotPolygon.BoundingBox.MinY + (i + 1) * tileHeight));
                                paint.IsAntialias = false;
                                canvas.DrawImage(tiles[i, j], destination, paint);
                            }
                        }
                    }
                    if (paint != DefaultPaint)
                        paint.Dispose();
                    return true;
                }
            }
            return false;
        }
        private static SKPaint GetPaint(float layerOpacity) {
            // At full opacity the shared paint is reused; otherwise a new paint carries the
            // opacity as alpha, so 0.5 gives 255 × 0.5 = 127.5, cast to 127.
            if (Math.Abs(layerOpacity - 1f) > 1.11022302462516e-16) {
                return new SKPaint() {
                    FilterQuality = SKFilterQuality.Low,
                    Color = new SKColor(255, 255, 255, (byte)(255f * layerOpacity))
                };
            } else
                return DefaultPaint;
        }
    }
}
