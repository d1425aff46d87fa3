/*
 * Renders a marker size as its underlying integer in decimal text.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers;

internal static class MarkerSizeExtensions
{
    internal static string ToText (this EMarkerSize style)
    {
        return ((int)style).ToString();
    }
}
