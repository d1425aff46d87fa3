/*
 * Renders tree features with SkiaSharp through Mapsui: single trees as a conifer or broadleaf
 * vector symbol on a backing circle, and tree groups as filled and outlined polygons. Draw paints
 * only the shape on ordinary layers and only the text on a LabelLayer. Both passes work out the
 * same anchor point, scale and symbol bounds, so a label lines up with the symbol drawn on the
 * other layer. GetColor picks the colour for selection, legend, filter or group state. DrawLabel
 * places multi-line text around the anchor, and GetGroupArea works out the group's area text and
 * caches it on the feature.
 */
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Styles;
using iSiMAN5.App.Extensions;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;
using Mapsui.Styles;
using SkiaSharp;
using CalroNia.Wpf.Extensions;
using System;

namespace iSiMAN5.App.Controls.Map.Rendering
{
    internal class TreeMarkerRenderer : Mapsui.Rendering.Skia.SkiaStyles.ISkiaStyleRenderer
    {
        #region Constants
        /// <summary>
        /// Pixel gap between label lines. GetLinesSize and DrawLabel both add it, so the measured
        /// block height matches the drawn text.
        /// </summary>
        private const int LINE_SPACE = 4;
        #endregion Constants

        #region Static fields
        /// <summary>
        /// These paints are shared by every instance and every call. Colour, size, style and path
        /// effect are reassigned before each use, so nothing from an earlier feature is relied on.
        /// </summary>
        private static readonly SKPaint _circlePaint = new SKPaint()
        { Color = Mapsui.Rendering.Skia.ColorExtensions.ToSkia(new Mapsui.Styles.Color(255, 255, 255, 1), 1f), Style = SKPaintStyle.Fill };
        private static readonly SKPaint _labelPaint = new SKPaint()
        { IsAntialias = true, IsStroke = false, FakeBoldText = false, IsEmbeddedBitmapText = false, Typeface = SKTypeface.FromFamilyName("Arial") };
        private static readonly SKPaint _groupPaintFill = new SKPaint() { IsAntialias = true };
        private static readonly SKPaint _groupPaintStroke = new SKPaint() { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 2 };
        #endregion Stataic fields

        #region Public properties
        /// <summary>
        /// When true, selected features keep their legend, filter or default colour instead of
        /// SelectedColor.
        /// </summary>
        public bool IgnoreSelection
        {
            get;
            set;
        }
        #endregion Public properties

        #region Public methods
        /// <summary>
        /// Returns true only for a TreeFeature with a TreeMarkerStyle whose geometry is a Point for
        /// a single tree or a Polygon for a group. It returns false for every other combination.
        /// </summary>
        public bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache)
        {
            if (feature is TreeFeature treeFeature)
            {
                if (style is TreeMarkerStyle treeMarkerStyle)
                {
                    var isLabelLayer = layer is LabelLayer;

                    Point point;
                    // Groups keep these defaults: scale 1, empty bounds and zero offset. As a
                    // result, LabelDistanceEdge adds no extra distance for a group label.
                    float scale = 1;
                    SKRect imageBounds = new SKRect();
                    Offset labelOffset = new Offset();

                    if (treeFeature.IsSingle && treeFeature.Geometry is Point p)
                    {
                        var skColor = GetColor(treeFeature, treeMarkerStyle, treeFeature.IsSelected, treeFeature.IsFiltered, false, (float)layer.Opacity);
                        var screenPoint = viewport.WorldToScreen(p);

                        // The path is in its own coordinate space, so its tight bounds are needed
                        // for centring and scaling.
                        var skPath = treeFeature.IsConifer ? treeMarkerStyle.ConiferPath : treeMarkerStyle.BroadleafPath;
                        skPath.GetTightBounds(out var skRect);

                        Offset offset = new Offset();

                        // Without PointToCenter the symbol is raised by half its height, so its
                        // bottom edge stands on the tree point.
                        if (!treeMarkerStyle.PointToCenter)
                        {
                            offset = new Offset(0, skRect.Height / 2);
                        }

                        var calcScale = CalcScale(treeMarkerStyle, treeFeature, layer, viewport, p, skRect.Width, skRect.Height);

                        point = p;
                        scale = calcScale;
                        imageBounds = skRect;
                        labelOffset = offset;

                        // On a label layer only the anchor values above are needed, and the shape
                        // itself is skipped.
                        if (!isLabelLayer)
                        {
                            // The backing circle is centred on the symbol, including the raised
                            // offset. Its radius is 0.6 times the symbol's larger scaled side, so
                            // it reaches a little past the symbol.
                            canvas.DrawCircle(
                                    (float)screenPoint.X + (float)offset.X * calcScale,
                                    (float)screenPoint.Y - (float)offset.Y * calcScale,
                                    calcScale * Math.Max(skRect.Width, skRect.Height) * 1.2f * 0.5f,
                                    _circlePaint
                                    );

                            // The canvas transform runs in reverse order. The path is first moved
                            // so its centre, or its bottom centre when raised, sits at the origin.
                            // It is then scaled and finally moved to the screen point.
                            canvas.Save();
                            canvas.Translate((float)screenPoint.X, (float)screenPoint.Y);
                            canvas.Scale(calcScale);
                            canvas.Translate(-skRect.MidX + (float)offset.X, -skRect.MidY - (float)offset.Y);
                            using (var paint = new SKPaint()
                            {
                                Color = skColor,
                                Style = SKPaintStyle.Fill,
                                IsAntialias = true
                            })
                            {
                                canvas.DrawPath(skPath, paint);
                                canvas.Restore();
                            }
                        }
                        
                    }
                    else if (treeFeature.IsGroup && treeFeature.Geometry is Polygon geometry)
                    {
                        // Group labels are anchored at this interior point of the polygon, not at
                        // a vertex or the bounding box.
                        Point labelPoint = geometry.GetPolyLabelPoint();

                        point = labelPoint;

                        if (!isLabelLayer)
                        {
                            using SKPath skPath = geometry.ToSkiaPath(viewport, canvas.LocalClipBounds, _groupPaintStroke.StrokeWidth);

                            var skColor = GetColor(treeFeature, treeMarkerStyle, treeFeature.IsSelected, treeFeature.IsFiltered, true, (float)layer.Opacity);
                            // The outline is 20% more opaque than the fill, capped at 255. For
                            // example, alpha 100 gives 120 and alpha 250 gives 255.
                            var alpha = (byte)Math.Min(255, skColor.Alpha * 1.2);
                            var strokeColor = skColor.WithAlpha(alpha);
                            var fillColor = skColor;

                            // A non-zero GroupCorners rounds the polygon corners with that radius.
                            // Zero clears any effect left on the shared paints by an earlier
                            // group.
                            if (treeMarkerStyle.GroupCorners != 0)
                            {
                                _groupPaintStroke.PathEffect = _groupPaintFill.PathEffect = SKPathEffect.CreateCorner(treeMarkerStyle.GroupCorners);
                            }
                            else
                            {
                                _groupPaintStroke.PathEffect = _groupPaintFill.PathEffect = null;
                            }
                            _groupPaintFill.Color = fillColor;
                            canvas.DrawPath(skPath, _groupPaintFill);

                            _groupPaintStroke.Color = strokeColor;
                            canvas.DrawPath(skPath, _groupPaintStroke);
                        }
                    }
                    else
                    {
                        return false;
                    }

                    if (isLabelLayer)
                    {
                        // Labels are drawn only at resolution 15 or finer. At coarser zoom no text
                        // is drawn, but the method still returns true.
                        if (viewport.Resolution <= 15)
                        {
                            // Selected and Filtered visibility show the label only when the
                            // feature has that state. Visible shows it always.
                            if (treeMarkerStyle.LabelVisibility == TreeLabelVisibility.Visible ||
                                treeMarkerStyle.LabelVisibility == TreeLabelVisibility.Selected && treeFeature.IsSelected ||
                                treeMarkerStyle.LabelVisibility == TreeLabelVisibility.Filtered && treeFeature.IsFiltered)
                            {
                                var labelText = treeFeature.Label ?? "";

                                // The area text goes on its own line under the label, or stands
                                // alone when the label is empty.
                                if (treeMarkerStyle.LabelGroupArea)
                                {
                                    var area = GetGroupArea(treeFeature);
                                    if (!string.IsNullOrEmpty(area))
                                    {
                                        if (labelText.Length > 0)
                                        {
                                            labelText += Environment.NewLine;
                                        }
                                        labelText += area;
                                    }
                                }

                                // Whitespace-only text is skipped, so there is no empty label to
                                // measure or rotate.
                                if (!string.IsNullOrWhiteSpace(labelText))
                                {
                                    DrawLabel(canvas, labelText, treeMarkerStyle, viewport.WorldToScreen(point), scale, imageBounds, labelOffset, (float)layer.Opacity);
                                }
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion Public methods

        #region Methods
        /// <summary>
        /// By default the scale fits the symbol's larger side to Size. For example, Size 24 with a
        /// path 12 wide and 16 high gives min(2, 1.5) = 1.5.
        /// </summary>
        private float CalcScale(TreeMarkerStyle treeMarkerStyle, TreeFeature treeFeature, ILayer layer, IReadOnlyViewport viewport, Point point, float width, float height)
        {
            float calcScale = Math.Min(treeMarkerStyle.Size / width, treeMarkerStyle.Size / height);

            // Crown-diameter scaling only applies to centred symbols. A raised symbol always keeps
            // the fixed Size.
            if (treeMarkerStyle.PointToCenter && treeMarkerStyle.ScalingEnabled)
            {
                if (treeFeature.CrownDiam != null)
                {
                    // The point is converted to EPSG:4326 so its Y value is a latitude in degrees.
                    // A clone is passed so the feature's own geometry is not handed to the
                    // transform.
                    var center = (Point)layer.Transformation.Transform(layer.CRS, "EPSG:4326", point.Clone());

                    // The resolution is multiplied by the cosine of the latitude. For example,
                    // resolution 0.5 at 60° gives 0.25 m per pixel, so a 5 m crown is 20 px, and a
                    // 10 by 8 path scales by min(2, 2.5) = 2.
                    double metersPerPixel = viewport.Resolution * Math.Cos(center.Y / 180 * Math.PI);
                    var crownSizePixel = (double)treeFeature.CrownDiam / metersPerPixel;

                    calcScale = Math.Min((float)crownSizePixel / width, (float)crownSizePixel / height);
                }
            }

            return calcScale;
        }

        /// <summary>
        /// The point is in screen pixels. Scale, bounds and offset describe the symbol drawn there,
        /// so the label can keep clear of its edge.
        /// </summary>
        private void DrawLabel(SKCanvas canvas, string text, TreeMarkerStyle treeMarkerStyle, Point point, float scale, SKRect bounds, Offset offset, float layerOpacity)
        {
            _labelPaint.TextSize = treeMarkerStyle.LabelFontSize;
            var lines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var linesSize = GetLinesSize(lines, _labelPaint);

            float distanceToEdgeX = 0;
            float distanceToEdgeY = 0;
            // With LabelDistanceEdge, LabelDistance is measured from the symbol's scaled half
            // width or half height. For a raised symbol the vertical term is zero, because
            // offset.Y is half the height.
            if (treeMarkerStyle.LabelDistanceEdge)
            {
                distanceToEdgeX = (bounds.Width * scale) / 2;
                distanceToEdgeY = (bounds.Height * scale) / 2 - (float)offset.Y * scale;
            }

            float x;
            float y;

            // With LabelDistanceEdge the block's near edge sits LabelDistance beyond the symbol.
            // Without it, the block's centre sits LabelDistance from the point. Unknown positions
            // fall back to Bottom.
            switch(treeMarkerStyle.LabelPosition)
            {
                case TreeLabelPosition.Left:
                    float width = treeMarkerStyle.LabelDistanceEdge ? linesSize.Width : linesSize.Width * 0.5f;
                    x = (float)point.X - width - treeMarkerStyle.LabelDistance - distanceToEdgeX;
                    y = (float)point.Y - linesSize.Height * 0.5f;
                    break;
                case TreeLabelPosition.Top:
                    float height = treeMarkerStyle.LabelDistanceEdge ? linesSize.Height : linesSize.Height * 0.5f;
                    x = (float)point.X - linesSize.Width * 0.5f;
                    y = (float)point.Y - height - treeMarkerStyle.LabelDistance - distanceToEdgeY;
                    break;
                case TreeLabelPosition.Right:
                    float xOffset = treeMarkerStyle.LabelDistanceEdge ? 0 : -linesSize.Width * 0.5f;
                    x = (float)point.X + xOffset + treeMarkerStyle.LabelDistance + distanceToEdgeX;
                    y = (float)point.Y - linesSize.Height * 0.5f;
                    break;
                case TreeLabelPosition.Bottom:
                default:
                    float yOffset = treeMarkerStyle.LabelDistanceEdge ? 0 : -linesSize.Height * 0.5f;
                    x = (float)point.X - linesSize.Width * 0.5f;
                    y = (float)point.Y + yOffset + treeMarkerStyle.LabelDistance + distanceToEdgeY;
                    break;
            }

            // The block was measured at the origin, and this moves it to its screen position.
            linesSize.Offset(x, y);

            // Rotation pivots on the centre of the placed block, so all lines turn together.
            canvas.Save();
            canvas.RotateDegrees(treeMarkerStyle.LabelRotation, linesSize.MidX, linesSize.MidY);

            float posY = 0;
            foreach(var line in lines)
            {
                SKRect textBounds = new SKRect();
                _labelPaint.MeasureText(line, ref textBounds);
                float posX;
                // Lines are aligned toward the symbol: right-aligned when the label is on the
                // left, left-aligned when it is on the right, and centred above or below.
                switch(treeMarkerStyle.LabelPosition)
                {
                    case TreeLabelPosition.Left:
                        posX = linesSize.Right - textBounds.Width;
                        break;
                    case TreeLabelPosition.Right:
                        posX = linesSize.Left;
                        break;
                    default:
                        posX = linesSize.MidX - textBounds.Width / 2;
                        break;
                }
                // The baseline is the block top plus the earlier line heights plus this line's
                // glyph height. This matches the stacking in GetLinesSize.
                var posY2 = linesSize.Top + posY + textBounds.Height;

                // The text is drawn twice. A thicker outline in LabelBorderColor goes first, with
                // stroke width at one tenth of the font size (12 gives 1.2), and the fill in
                // LabelColor goes over it.
                _labelPaint.Color = treeMarkerStyle.LabelBorderColor.ToSkia(treeMarkerStyle.LabelOpacity * layerOpacity);
                _labelPaint.Style = SKPaintStyle.StrokeAndFill;
                _labelPaint.StrokeWidth = treeMarkerStyle.LabelFontSize / 10f;
                canvas.DrawText(line, posX, posY2, _labelPaint);

                _labelPaint.Color = treeMarkerStyle.LabelColor.ToSkia(treeMarkerStyle.LabelOpacity * layerOpacity);
                _labelPaint.Style = SKPaintStyle.Fill;
                _labelPaint.StrokeWidth = 0;
                canvas.DrawText(line, posX, posY2, _labelPaint);
                posY += textBounds.Height + LINE_SPACE;
            }
            canvas.Restore();
        }

        private SKRect GetLinesSize(string[] lines, SKPaint paint)
        {
            var result = new SKRect();
            float posY = 0;
            foreach (var line in lines)
            {
                SKRect bounds = new SKRect();
                paint.MeasureText(line, ref bounds);
                result.Union(SKRect.Create(0, posY, bounds.Width, bounds.Height));
                posY += bounds.Height + LINE_SPACE;
            }
            return result;
        }

        private string GetGroupArea(TreeFeature treeFeature)
        {
            string result = null;

            if (treeFeature.IsGroup)
            {
                if (treeFeature.Geometry is Polygon geometry)
                {
                    // A null GroupArea means not yet computed. The result is stored on the
                    // feature, so later frames reuse it. A zero or negative area stores null, so
                    // it is computed again on each call.
                    if (treeFeature.GroupArea is null)
                    {
                        var area = geometry.GetArea(CoordinateSystem.SPHERICAL_MERCATOR);
                        string areaStr = null;
                        if (area > 0)
                        {
                            areaStr = area.ToAreaString(2);
                        }
                        treeFeature.GroupArea = areaStr;
                    }
                    return treeFeature.GroupArea;
                }
            }

            // A non-group, or a group without polygon geometry, yields null, and the caller adds
            // no area line.
            return result;
        }

        /// <summary>
        /// The order of precedence is selection (unless IgnoreSelection), then legend colour, then
        /// filter, then group colour, then the default colour. Opacity is the style opacity times
        /// the layer opacity, for example 0.5 × 0.8 = 0.4.
        /// </summary>
        private SKColor GetColor(TreeFeature treeFeature, TreeMarkerStyle treeMarkerStyle, bool selected, bool filtered, bool group, float layerOpacity)
        {
            var legendColor = treeFeature.LegendColor;
            var opacity = (group ? treeMarkerStyle.GroupOpacity : treeMarkerStyle.Opacity) * layerOpacity;
            if (selected && !IgnoreSelection)
            {
                return treeMarkerStyle.SelectedColor.ToSkia(opacity);
            }
            if (legendColor.HasValue)
            {
                return legendColor.Value.ToMapsui().ToSkia(opacity);
            }
            if (filtered)
            {
                return treeMarkerStyle.FilteredColor.ToSkia(opacity);
            }
            if (group)
            {
                return treeMarkerStyle.GroupColor.ToSkia(opacity);
            }
            return treeMarkerStyle.Color.ToSkia(opacity);
        }
        #endregion Methods       
    }
}
