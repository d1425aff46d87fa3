using System;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Color = Calvobex.GoogleMap.DisplaySettings.Color;

/// <summary>
/// Maps each cluster size, by its raw enum value used as a row index, to a radius and a default
/// color.
/// </summary>
internal static class ClusterSizeTable
{
    private const int RADIUS_POSITION = 0;
    private const int COLOR_POSITION = 1;
    /// <summary>
    /// Holds the same numbers as the radius column of Records, as ints.
    /// </summary>
    internal static readonly int[] SizeCodes = { 10, 15, 20, 22, 25, 35, 45 };

    /// <summary>
    /// Seven rows: column 0 boxes a double radius and column 1 a Color. The casts in GetScale and
    /// GetColor must match these types.
    /// </summary>
    private static readonly Object[,] Records = {
                                                    { 10D, DisplayRGBColorsTable.Red },
                                                    { 15D, DisplayRGBColorsTable.Blue },
                                                    { 20D, DisplayRGBColorsTable.DarkOrange },
                                                    { 22D, DisplayRGBColorsTable.OrangeRed },
                                                    { 25D, DisplayRGBColorsTable.Orange },
                                                    { 35D, DisplayRGBColorsTable.Coral },
                                                    { 45D, DisplayRGBColorsTable.Tomato }
                                                };

    internal static Color DefaultColor;

    /// <summary>
    /// Enum values outside 0 to 6 make the lookups throw IndexOutOfRangeException. Value 2, for
    /// example, gives radius 20 and DarkOrange.
    /// </summary>
    private static int Ordinal(EClusterSize style)
    {
        return ((int)style);
    }

    internal static double GetScale (EClusterSize style)
    {
        return ((Double)Records[Ordinal(style), RADIUS_POSITION]);
    }

    internal static Color GetColor (EClusterSize style)
    {
        return ((Color)Records[Ordinal(style), COLOR_POSITION]);
    }
}
