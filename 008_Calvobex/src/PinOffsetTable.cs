/*
 * Extension methods on EMarkerSize that read three values for each size from a two-dimensional
 * table whose row is the enum value cast to int.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers;

internal static class PinOffsetTable
{
    // ReSharper disable InconsistentNaming
    internal const int BORDER_WIDTH = 0;
    internal const int WIDTH = 1;
    internal const int HEIGHT = 2;
    private static readonly double[,] _parameters;

    private static int getIndex(this EMarkerSize t) {
        return (int) t;
    }

    /// <summary>
    /// X, Y and Z read columns 0, 1 and 2, which the constants here name BORDER_WIDTH, WIDTH and
    /// HEIGHT. A size beyond the table's rows throws IndexOutOfRangeException.
    /// </summary>
    internal static double GetOffsetX(this EMarkerSize t) {
        return PinOffsetTable._parameters[t.getIndex(), BORDER_WIDTH];
    }

    internal static double GetOffsetY(this EMarkerSize t) {
        return PinOffsetTable._parameters[t.getIndex(), WIDTH];
    }

    internal static double GetOffsetZ(this EMarkerSize t) {
        return PinOffsetTable._parameters[t.getIndex(), HEIGHT];
    }

    // ReSharper restore InconsistentNaming
}
