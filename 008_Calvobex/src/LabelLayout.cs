using System.Drawing;

internal static class LabelLayout
{
    private static readonly Graphics _graphics;

    private static readonly double _vdiff;

    /// <summary>
    /// Calculated pixel location for the the text
    /// </summary>
    /// <param name="fontName"></param>
    /// <param name="fontSize"></param>
    /// <param name="text"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    internal static Point ComputeLabelPosition(string fontName, int fontSize,
        string text, int width, int height)
    {
        Point textlocation = new Point();
        using (Font drawingFont = new Font(fontName, fontSize))
        {
            SizeF textSize = _graphics.MeasureString(text, drawingFont);
            textlocation.X = (int)(width / 2.0d);
            textlocation.Y = (int)(-textSize.Height / _vdiff / 2.0d) + height;
        }

        return textlocation;
    }
}
