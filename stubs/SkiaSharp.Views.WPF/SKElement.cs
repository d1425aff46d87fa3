// Stand-in for the package SkiaSharp.Views.WPF, which is not served here: a WPF element that lets
// its PaintSurface handlers draw with SkiaSharp into a bitmap it then shows.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp.Views.Desktop;


namespace SkiaSharp.Views.Desktop
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }
}

namespace SkiaSharp.Views.WPF
{
    public class SKElement : FrameworkElement
    {
        private WriteableBitmap _bitmap;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>Whether the surface is sized in device pixels rather than device-independent units.</summary>
        public bool IgnorePixelScaling { get; set; }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        /// <summary>Sizes the bitmap to the element, lets the handlers paint it and draws it.</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Visibility != Visibility.Visible || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            var scale = IgnorePixelScaling ? new Size(1, 1) : GetScale();
            var width = (int)Math.Ceiling(ActualWidth * scale.Width);
            var height = (int)Math.Ceiling(ActualHeight * scale.Height);
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
                _bitmap = new WriteableBitmap(width, height, 96 * scale.Width, 96 * scale.Height, PixelFormats.Pbgra32, null);
            _bitmap.Lock();
            try
            {
                using (var surface = SKSurface.Create(info, _bitmap.BackBuffer, _bitmap.BackBufferStride))
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                _bitmap.Unlock();
            }
            drawingContext.DrawImage(_bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        private Size GetScale()
        {
            var source = PresentationSource.FromVisual(this);
            var m = source?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
            return new Size(m.M11, m.M22);
        }
    }
}
