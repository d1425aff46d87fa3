/*
 * Draws a "1 : n" scale text for a scale widget whose map can be transformed, as a halo stroke
 * under a filled text. The two paints and a number format with a space as the group separator are
 * created once, shared by all instances, and restyled from the widget on every draw. The scale is
 * computed from the map and viewport and rounded at the largest power of ten not above it. The
 * text is then placed by the widget's alignment and margins.
 */
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Rendering.Skia.SkiaWidgets;
using Mapsui.Styles;
using Mapsui.Widgets;
using SkiaSharp;
using CalroNia.Wpf.Extensions;
using System.Collections.Generic;
using System.Globalization;

namespace iSiMAN5.App.Controls.Map.Rendering {
    internal class ScaleWidgetSkiaRenderer : ISkiaWidgetRenderer {
        private static SKPaint _paintScaleText;
        private static SKPaint _paintScaleTextStroke;
        private static NumberFormatInfo _numberFormatInfo;

        /// <summary>
        /// Powers of ten are ordered from largest to smallest; RoundScale uses the first one that
        /// is not above the scale.
        /// </summary>
        private static readonly List<int> _roundingSteps = new() { 100000000, 10000000, 1000000, 100000, 10000, 1000, 100, 10 };


        public void Draw(SKCanvas canvas, IReadOnlyViewport viewport, IWidget widget, float layerOpacity) {
            if (widget is ScaleWidget scaleWidget && scaleWidget.CanTransform()) {
                // All three shared objects are created together, so checking the text paint alone
                // decides whether setup is still needed.
                if (_paintScaleText == null) {
                    _paintScaleText = new SKPaint {
                        LcdRenderText = true,
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true,
                    };

                    _paintScaleTextStroke = new SKPaint {
                        LcdRenderText = true,
                        Style = SKPaintStyle.Stroke,
                        IsAntialias = true,
                    };

                    // The invariant format is cloned so its separator can be changed; with "#,0",
                    // 25000 then prints as "25 000".
                    _numberFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                    _numberFormatInfo.NumberGroupSeparator = " ";
                }

                _paintScaleText.Color = scaleWidget.Color.ToSkia(layerOpacity);
                _paintScaleText.StrokeWidth = scaleWidget.StrokeWidth;
                _paintScaleText.Typeface = SKTypeface.FromFamilyName(
                    scaleWidget.Font.FontFamily,
                    SKFontStyleWeight.Bold,
                    SKFontStyleWidth.Normal,
                    SKFontStyleSlant.Upright);

                _paintScaleText.TextSize = (float)scaleWidget.Font.Size;

                _paintScaleTextStroke.Color = scaleWidget.HaloColor.ToSkia(layerOpacity);
                // Half of StrokeWidthHalo is used, so the default of 4 gives a stroke of width 2.
                _paintScaleTextStroke.StrokeWidth = scaleWidget.StrokeWidthHalo / 2f;
                _paintScaleTextStroke.Typeface = SKTypeface.FromFamilyName(
                    scaleWidget.Font.FontFamily,
                    SKFontStyleWeight.Bold,
                    SKFontStyleWidth.Normal,
                    SKFontStyleSlant.Upright);

                _paintScaleTextStroke.TextSize = (float)scaleWidget.Font.Size;

                int scale = GlobalSphericalMercator.ResolutionToScale(scaleWidget.Map, viewport, 96);
                string text = "1 : " + RoundScale(scale).ToString("#,0", _numberFormatInfo);
                (float x, float y) = GetTextPosition(scaleWidget, viewport, text);

                // The stroke is drawn first so the fill lies on top and the halo shows only around
                // the glyph edges.
                canvas.DrawText(text, x, y, _paintScaleTextStroke);
                canvas.DrawText(text, x, y, _paintScaleText);
            }
        }
        /// <summary>
        /// Returns the text's start X and baseline Y. Only Right uses the measured width, so Center
        /// puts the start of the text at the viewport's middle.
        /// </summary>
        private (float x, float y) GetTextPosition(ScaleWidget scaleWidget, IReadOnlyViewport viewport, string text) {
            var size = SKRect.Empty;
            _paintScaleTextStroke.MeasureText(text, ref size);

            var x = scaleWidget.HorizontalAlignment switch {
                HorizontalAlignment.Center => (int)viewport.Width / 2,
                HorizontalAlignment.Right => (int)viewport.Width - size.Width - scaleWidget.MarginX,
                _ => scaleWidget.MarginX,
            };

            var y = scaleWidget.VerticalAlignment switch {
                VerticalAlignment.Center => (int)viewport.Height / 2,
                VerticalAlignment.Bottom => (int)viewport.Height - scaleWidget.MarginY,
                _ => scaleWidget.MarginY,
            };

            return (x, y);
        }
        /// <summary>
        /// Uses the first step not above the scale; for example, 23456 picks 10000 and 450 picks
        /// 100. Scales below 10, including zero and negatives, are returned unchanged.
        /// </summary>
        internal static int RoundScale(int scale) {
            foreach (int r in _roundingSteps) {
                if (scale >= r) {
                    return scale.Round(r);                    
                }
            }
            return scale;
        }
    }
}
