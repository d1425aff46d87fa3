/*
 * Connects a print item to a WPF SKElement: Loaded stores the element and paints it, Redraw
 * invalidates it and does nothing before Loaded, and PaintSurface clears the surface and then
 * passes its canvas and pixel rectangle to Draw.
 */
using System.Windows.Controls;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;

namespace iSiMAN5.App.Controls.Map.PrintItems {
    internal abstract class SkElementItemBase : PrintItemBase {
        private SKElement _skElement;
        internal void Redraw() {
            _skElement?.InvalidateVisual();
        }

        public void PaintSurface(SKPaintSurfaceEventArgs e) {
            e.Surface.Canvas.Clear();
            Draw(e.Surface.Canvas, e.Info.Rect);
        }

        public void Loaded( SKElement skElement ) {
            _skElement = skElement;
            Redraw();
        }
    }
}
