/*
 * Extension methods on EMarkerSize that read a width and a height for each size from a two-column
 * table indexed by the enum value cast to int; Pin3DisplaySettings uses the width as its border
 * thickness.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers;

internal static class PinSizeTable
{
    // ReSharper disable InconsistentNaming
    internal const int BORDER_WIDTH = 0;
    internal const int HEIGHT = 1;
    private static readonly double[,] _parameters;

    private static int getIndex(this EMarkerSize t) {
        return (int) t;
    }

    /// <summary>
    /// GetWidth reads the column named BORDER_WIDTH, which is column 0; GetHeight reads column 1.
    /// </summary>
    internal static double GetWidth(this EMarkerSize t) {
        return PinSizeTable._parameters[t.getIndex(), BORDER_WIDTH];
    }

    internal static double GetHeight(this EMarkerSize t) {
        return PinSizeTable._parameters[t.getIndex(), HEIGHT];
    }

    // ReSharper restore InconsistentNaming
}
