/*
 * Draws label styles, turning the text of a rotating label along a two-point line so that it never
 * reads upside down. Any other label style, or a geometry that is not a two-point line, is drawn
 * unrotated at the geometry's bounding-box centre. The text itself is drawn by the library's
 * LabelRenderer with the layer opacity.
 */
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.Styles;
using Mapsui.Rendering.Skia.SkiaStyles;
using iSiMAN5.App.Extensions;
using SkiaSharp;
using Mapsui.Rendering.Skia;

namespace iSiMAN5.App.Controls.Map.Rendering {
    internal class RotatingLabelRenderer : ISkiaStyleRenderer {
        public bool Draw(SKCanvas canvas, IReadOnlyViewport viewport, ILayer layer, IFeature feature, IStyle style, ISymbolCache symbolCache) {
            if (style is LabelStyle labelStyle) {
                if (style is Styles.RotatingLabelStyle && feature != null && feature.Geometry != null) {
                    if (feature.Geometry is LineString lineString && lineString.NumPoints == 2) {
                        Point start = viewport.WorldToScreen(lineString.StartPoint);
                        Point end = viewport.WorldToScreen(lineString.EndPoint);
                        // The anchor follows horizontal alignment: Left takes the endpoint with
                        // the smaller screen X, Right takes the larger one, and any other value
                        // takes the line's bounding-box centre.
                        Point _centerPoint = labelStyle.HorizontalAlignment switch {
                            LabelStyle.HorizontalAlignmentEnum.Left => start.X < end.X ? start : end,
                            LabelStyle.HorizontalAlignmentEnum.Right => start.X < end.X ? end : start,
                            _ => viewport.WorldToScreen(feature.Geometry.BoundingBox.Centroid)
                        };
                        var centerPoint = _centerPoint;
                        double angle = start.GetAngle(end);
                        // A half turn brings the angle into the range −90 to 90, so 135 becomes
                        // −45 and −120 becomes 60, keeping the text upright.
                        if (angle > 90)
                            angle -= 180;
                        if (angle < -90)
                            angle += 180;
                        // The canvas is turned about the anchor, so the label is laid out
                        // horizontally at that point and ends up running along the line.
                        canvas.RotateDegrees((float)angle, (float)centerPoint.X, (float)centerPoint.Y);
                        LabelRenderer.Draw(canvas, labelStyle, feature, centerPoint, (float)layer.Opacity);
                        return true;
                    }
                }
                if (feature?.Geometry == null)
                    return false;
                Point point = viewport.WorldToScreen(feature.Geometry.BoundingBox.Centroid);                
                LabelRenderer.Draw(canvas, labelStyle, feature, point, (float)layer.Opacity);
                return true;                
            }
            return false;
        }
    }
}
