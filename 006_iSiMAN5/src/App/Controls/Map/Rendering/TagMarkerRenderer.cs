/*
 * Draws work-tag features in two passes: on ordinary layers it draws the marker icon over a
 * backing circle, and on label layers only the multi-line label. The tag marker style supplies the
 * visibility and done-state filters and the label settings. The icon colour is the selection
 * colour, then the legend colour, then the style colour. Labels are measured, offset from the icon
 * by position and distance, rotated, and drawn line by line as an outlined fill.
 */
using System;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Controls.Map.Styles;
using iSiMAN5.App.Extensions;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Rendering.Skia.SkiaStyles;
using Mapsui.Styles;
using SkiaSharp;

namespace iSiMAN5.App.Controls.Map.Rendering {
    internal class TagMarkerRenderer : ISkiaStyleRenderer {
        /// <summary>
        /// Pixels between one label line and the next, used the same way in measuring and in
        /// drawing.
        /// </summary>
        const int LINE_SPACE = 4;
        private static readonly SKPaint _circlePaint = new SKPaint { Color = new Color(255, 255, 255, 1).ToSkia(1), Style = SKPaintStyle.Fill };
        /// <summary>
        /// A single paint is shared by all instances and restyled for every label and line, so
        /// labels are drawn one at a time.
        /// </summary>
        private static readonly SKPaint _labelPaint = new SKPaint {
            IsAntialias = true,
            IsStroke = false,
            FakeBoldText = false,
            IsEmbeddedBitmapText = false,
            Typeface = SKTypeface.FromFamilyName("Arial")
        };
        /// <summary>
        /// When set, selected tags keep their legend or style colour instead of the selection
        /// colour.
        /// </summary>
        public bool IgnoreSelection { get; set; }

        public bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache) {
            if (feature is TagFeature tagFeature) {
                if (style is TagMarkerStyle tagMarkerStyle) {
                    bool isLabelLayer = layer is LabelLayer;
                    // Filtered tags return true, so they count as handled and draw nothing.
                    // WorkState 1 hides done work, 2 hides open work, and other values show both.
                    // ShowSelected checks the tree feature's selection, while the colour uses the
                    // tag's own.
                    if (tagMarkerStyle.Visibility == TagVisibilityMode.Hide ||
                        (tagMarkerStyle.Visibility == TagVisibilityMode.ShowSelected && !tagFeature.TreeFeature.IsSelected) ||
                        (tagMarkerStyle.WorkState == 1 && tagFeature.Work.DoneDate.HasValue) ||
                        (tagMarkerStyle.WorkState == 2 && !tagFeature.Work.DoneDate.HasValue)) {
                        return true;
                    }
                    Mapsui.Geometries.Point worldPoint;
                    float scale;
                    SKRect bounds;
                    if (feature.Geometry is Mapsui.Geometries.Point point) {
                        SKColor color = GetColor(tagFeature, tagMarkerStyle, tagFeature.IsSelected, (float)layer.Opacity);
                        Mapsui.Geometries.Point screenPoint = viewport.WorldToScreen(point);
                        SKPath path = tagMarkerStyle.IconPath;
                        // Bounds and scale are computed on both passes because the label pass
                        // needs them to keep its text clear of the icon.
                        path.GetTightBounds(out SKRect _bounds);
                        float _scale = Math.Min(tagMarkerStyle.Size / _bounds.Width, tagMarkerStyle.Size / _bounds.Height);
                        worldPoint = point;
                        scale = _scale;
                        bounds = _bounds;
                        if (!isLabelLayer) {
                            // The circle radius is 0.6 times the scaled icon's larger side, which
                            // equals Size; a 20-pixel icon gets radius 12.
                            canvas.DrawCircle((float)screenPoint.X, (float)screenPoint.Y, _scale * Math.Max(_bounds.Width, _bounds.Height) * 1.2f * 0.5f, _circlePaint);
                            canvas.Save();
                            canvas.Translate((float)screenPoint.X, (float)screenPoint.Y);
                            canvas.Scale(_scale);
                            canvas.Translate(-_bounds.MidX, -_bounds.MidY); // Center the path
                            using SKPaint markerPaint = new SKPaint {
                                Color = color,
                                Style = SKPaintStyle.Fill,
                                IsAntialias = true,
                            };

                            canvas.DrawPath(path, markerPaint);
                            canvas.Restore();
                        }
                    }
                    else {
                        return false;
                    }
                    // Labels are drawn only on label layers at resolutions up to 15, and only when
                    // the style shows all labels or the tag is selected.
                    if (isLabelLayer && viewport.Resolution <= 15) {
                        if (tagMarkerStyle.LabelVisibility == TagLabelVisibilityFlag.Show ||
                            (tagMarkerStyle.LabelVisibility == TagLabelVisibilityFlag.ShowSelected && tagFeature.IsSelected)) {
                            string label = tagFeature.Label ?? "";
                            if (!string.IsNullOrWhiteSpace(label)) {
                                DrawLabel(canvas, label, tagMarkerStyle, viewport.WorldToScreen(worldPoint), scale, bounds, (float)layer.Opacity);
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        private void DrawLabel(SKCanvas canvas, string text, TagMarkerStyle tagMarkerStyle, Mapsui.Geometries.Point point, float scale, SKRect bounds, float layerOpacity) {
            _labelPaint.TextSize = tagMarkerStyle.LabelFontSize;
            _labelPaint.StrokeWidth = tagMarkerStyle.LabelFontSize / 10f;

            // Lines are split on the platform newline and empty entries are dropped, so blank
            // lines add no spacing.
            var lines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            SKRect lblBounds = GetLinesSize(lines, _labelPaint);

            // Get dimension of vector icon
            double offsetX = 0;
            double offsetY = 0;
            float radiusX = 0, radiusY = 0;
            // LabelDistanceEdge adds half the scaled icon size, so the distance is measured from
            // the icon's edge instead of its centre.
            if (tagMarkerStyle.LabelDistanceEdge) {
                radiusX = ((float)bounds.Width * scale) / 2;
                radiusY = ((float)bounds.Height * scale) / 2;
            }
            // The shift and the following switch together place the box's top-left. For example,
            // Left with edge distance, a 40 by 20 label and a 16-pixel icon gives X − 48 −
            // distance, Y − 10, so the label's right side ends at the distance from the icon edge.
            switch (tagMarkerStyle.LabelPosition) {
                case TagLabelPosition.Left:
                    offsetX = (tagMarkerStyle.LabelDistanceEdge ? lblBounds.Width : lblBounds.Width * 0.5f) + radiusX;
                    offsetY = 0;
                    break;
                case TagLabelPosition.Top:
                    offsetX = 0;
                    offsetY = (tagMarkerStyle.LabelDistanceEdge ? lblBounds.Height : lblBounds.Height * 0.5f) + radiusY;
                    break;
                case TagLabelPosition.Right:
                    offsetX = (tagMarkerStyle.LabelDistanceEdge ? 0 : lblBounds.Width * 0.5f) - radiusX;
                    offsetY = 0;
                    break;
                case TagLabelPosition.Bottom:
                default:
                    offsetX = 0;
                    offsetY = (tagMarkerStyle.LabelDistanceEdge ? 0 : lblBounds.Height * 0.5f) - radiusY;
                    break;
            }
            double x = point.X - offsetX;
            double y = point.Y - offsetY;

            // Get position of label area
            switch (tagMarkerStyle.LabelPosition) {
                case TagLabelPosition.Left:
                    x -= tagMarkerStyle.LabelDistance;
                    y -= lblBounds.Height * 0.5f;
                    break;
                case TagLabelPosition.Top:
                    x -= lblBounds.Width * 0.5f;
                    y -= tagMarkerStyle.LabelDistance;
                    break;
                case TagLabelPosition.Right:
                    x += tagMarkerStyle.LabelDistance;
                    y -= lblBounds.Height * 0.5f;
                    break;
                case TagLabelPosition.Bottom:
                default:
                    x -= lblBounds.Width * 0.5f;
                    y += tagMarkerStyle.LabelDistance;
                    break;
            }
            // GetLinesSize builds the box at the origin, so this offset moves it to its final
            // place.
            lblBounds.Offset((float)x, (float)y);
            // LabelRotation turns the canvas about the label box's centre before any line is
            // drawn.
            canvas.Save();
            canvas.RotateDegrees(tagMarkerStyle.LabelRotation, lblBounds.MidX, lblBounds.MidY);
            float drawY = 0;

            foreach (var line in lines) {
                SKRect lineBounds = new SKRect();
                _labelPaint.MeasureText(line, ref lineBounds);
                // Lines are right-aligned for Left labels, left-aligned for Right labels and
                // centred otherwise, so the text keeps to the icon side.
                float drawX = tagMarkerStyle.LabelPosition switch {
                    TagLabelPosition.Left => lblBounds.Right - lineBounds.Width,
                    TagLabelPosition.Right => lblBounds.Left,
                    _ => lblBounds.MidX - lineBounds.Width / 2,
                };

                // drawY sums earlier line heights plus spacing, and adding this line's height
                // gives the Y passed as its baseline.
                float drawYText = lblBounds.Top + drawY + lineBounds.Height;
                drawY += lineBounds.Height + LINE_SPACE;

                // Each line is drawn twice at the same spot: first a stroke-and-fill in the border
                // colour, widened by a stroke of a tenth of the font size (1.2 at size 12), then a
                // fill in the label colour on top.
                _labelPaint.Color = tagMarkerStyle.LabelBorderColor.ToSkia(tagMarkerStyle.LabelOpacity * layerOpacity);
                _labelPaint.Style = SKPaintStyle.StrokeAndFill;
                canvas.DrawText(line, drawX, drawYText, _labelPaint);

                _labelPaint.Color = tagMarkerStyle.LabelColor.ToSkia(tagMarkerStyle.LabelOpacity * layerOpacity);
                _labelPaint.Style = SKPaintStyle.Fill;
                canvas.DrawText(line, drawX, drawYText, _labelPaint);
            }
            canvas.Restore();

        }
        /// <summary>
        /// Stacks the measured lines from x 0 with LINE_SPACE between them and returns their union;
        /// two 10-high lines give a height of 24.
        /// </summary>
        private SKRect GetLinesSize(string[] lines, SKPaint paint) {
            SKRect lblBounds = new SKRect();
            float y = 0;
            foreach (var line in lines) {
                SKRect lineBounds = new SKRect();
                paint.MeasureText(line, ref lineBounds);
                lblBounds.Union(SKRect.Create(0, y, lineBounds.Width, lineBounds.Height));
                y += lineBounds.Height + LINE_SPACE;
            }
            return lblBounds;
        }
        /// <summary>
        /// Selection wins unless IgnoreSelection is set, then the legend colour, then the style
        /// colour. Each colour uses style opacity times layer opacity, so 0.8 and 0.5 give 0.4.
        /// </summary>
        private SKColor GetColor(TagFeature tagFeature, TagMarkerStyle tagMarkerStyle, bool selected, float layerOpacity) {
            var legendColor = tagFeature.LegendColor;
            if (selected && !IgnoreSelection) {
                return tagMarkerStyle.SelectedColor.ToSkia(tagMarkerStyle.Opacity * layerOpacity);
            }
            if (legendColor.HasValue) {
                return legendColor.Value.ToMapsui().ToSkia(tagMarkerStyle.Opacity * layerOpacity);
            }
            return tagMarkerStyle.Color.ToSkia(tagMarkerStyle.Opacity * layerOpacity);
        }
    }
}
