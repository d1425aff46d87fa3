/*
 * Returns per-size marker dimensions from a two-dimensional table. Each EMarkerSize picks a row by
 * its integer value and each method reads a fixed or ResourceTable-chosen column.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers;

internal static class MarkerMetrics
{
    private const int SIZE_COL = 0;

    private const int HEIGHT_COL = 1;

    private const int CIRCLE_RADIUS_COL = 2;

    private static readonly double[,] _readOnlyMarkerSizes;

    /// <summary>
    /// Each row corresponds to one enum value, so the table needs a row for every size.
    /// </summary>
    private static int GetIndex(EMarkerSize size)
    {
        return (int)size;
    }

    internal static double GetRadius(EMarkerSize size)
    {
        return _readOnlyMarkerSizes[GetIndex(size), SIZE_COL];
    }

    internal static double GetOffset(EMarkerSize size)
    {
        return _readOnlyMarkerSizes[GetIndex(size), HEIGHT_COL];
    }

    internal static int GetLabelHeight(EMarkerSize size)
    {
        // The cast truncates the stored value, so 12.7 becomes 12. The column index comes from
        // ResourceTable.
        return (int)_readOnlyMarkerSizes[GetIndex(size), ResourceTable.GetInt(3)];
    }
}
