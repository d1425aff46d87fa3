/*
 * Loads a raster image on demand from a stream factory and caches two views of it: one 512×512
 * thumbnail and a grid of 512-pixel tiles. Thumbnail and Tiles both read BitmapInfo, so the image
 * is decoded once after a successful load. If loading throws, the exception is swallowed and
 * BitmapInfo stays null, so the next access tries the stream again.
 */
using System;
using System.IO;
using Mapsui.Rendering.Skia;
using Mapsui.Styles;
using SkiaSharp;

namespace iSiMAN5.App.Controls.Map.Styles {
    internal class RasterStyle : IStyle {
        internal const int TILE_SIZE = 512;

        /// <summary>
        /// Called on every load attempt; the stream it returns is disposed as soon as loading ends.
        /// </summary>
        private readonly Func<Stream> _getStream;

        private BitmapInfo _bitmapInfo;
        private SKImage _thumbnail;
        private SKImage[,] _tiles;

        public bool Enabled { get; set; } = true;
        public double MinVisible { get; set; }
        public double MaxVisible { get; set; } = double.MaxValue;
        public float Opacity { get; set; }

        public BitmapInfo BitmapInfo {
            get {
                if (_bitmapInfo == null) {
                    try {
                        using (var stream = _getStream()) {
                            _bitmapInfo = BitmapHelper.LoadBitmap(stream);
                        }
                    }
                    catch (Exception) { }
                }
                return _bitmapInfo;
            }
        }
        public SKImage Thumbnail {
            get {
                if (_thumbnail == null && BitmapInfo != null) {
                    // Stretches the whole image into a square, whatever its aspect ratio.
                    _thumbnail = Resize(BitmapInfo.Bitmap, TILE_SIZE, TILE_SIZE);
                }
                return _thumbnail;
            }
        }
        public SKImage[,] Tiles {
            get {
                if (_tiles == null && BitmapInfo != null) {
                    _tiles = CreateTiles();
                }
                return _tiles;
            }
        }
        public RasterStyle(Func<Stream> getStream) {
            _getStream = getStream;
        }

        private SKImage Resize(SKImage image, int width, int height) {
            // Draws the source scaled into the destination rectangle with high filter quality and
            // no antialiasing.
            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul)))
            using (var surfacePaint = new SKPaint { IsAntialias = false, FilterQuality = SKFilterQuality.High }) {
                surface.Canvas.DrawImage(image, new SKRectI(0, 0, width, height), surfacePaint);
                surface.Canvas.Flush();
                return surface.Snapshot();
            }
        }
        private SKImage[,] CreateTiles() {
            // Counts round up so that partial edge tiles are kept; a 1300×700 image gives 3
            // columns and 2 rows.
            var tilesX = (int)Math.Ceiling(BitmapInfo.Width / (float)TILE_SIZE);
            var tilesY = (int)Math.Ceiling(BitmapInfo.Height / (float)TILE_SIZE);
            // Indexed as [row, column].
            var tiles = new SKImage[tilesY, tilesX];

            using (var surface = SKSurface.Create(new SKImageInfo(TILE_SIZE, TILE_SIZE, SKImageInfo.PlatformColorType, SKAlphaType.Premul)))
            using (var surfacePaint = new SKPaint { IsAntialias = false, FilterQuality = SKFilterQuality.High }) {
                for (var j = 0; j < tilesY; j++)
                    for (var i = 0; i < tilesX; i++) {
                        // One surface is reused for every tile, so clearing it keeps the previous
                        // tile's pixels out of an edge tile whose source rectangle runs past the
                        // image.
                        surface.Canvas.Clear();
                        var rectDest = new SKRect(0, 0, TILE_SIZE, TILE_SIZE);
                        var rectSource = new SKRect(i * TILE_SIZE, j * TILE_SIZE, (i + 1) * TILE_SIZE, (j + 1) * TILE_SIZE);
                        surface.Canvas.DrawImage(BitmapInfo.Bitmap, rectSource, rectDest, surfacePaint);
                        surface.Canvas.Flush();
                        // The snapshot captures the surface as it is now, so later drawing on the
                        // shared surface does not change tiles already stored.
                        tiles[j, i] = surface.Snapshot();
                    }
            }
            return tiles;
        }
    }
}
