/*
 * Holds fixed colours that are converted once from System.Drawing named colours into the library's
 * Color type.
 */
using Color = Calvobex.GoogleMap.DisplaySettings.Color;

/// <summary>
/// Named colours of the cluster size table (ClusterSizeTable).
/// </summary>
internal static class DisplayRGBColorsTable
{
    /// <summary>
    /// Being static readonly, each conversion runs once, when the type is initialised.
    /// </summary>
    internal static readonly Color Red = Color.ConvertFrom(System.Drawing.Color.Red);
    internal static readonly Color Blue = Color.ConvertFrom(System.Drawing.Color.Blue);
    internal static readonly Color DarkOrange = Color.ConvertFrom(System.Drawing.Color.DarkOrange);
    internal static readonly Color OrangeRed = Color.ConvertFrom(System.Drawing.Color.OrangeRed);
    internal static readonly Color Orange = Color.ConvertFrom(System.Drawing.Color.Orange);
    internal static readonly Color Coral = Color.ConvertFrom(System.Drawing.Color.Coral);
    internal static readonly Color Tomato = Color.ConvertFrom(System.Drawing.Color.Tomato);
}
