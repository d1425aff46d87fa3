/*
 * Turns legacy pins and their display settings into chart request strings. Two lookup tables,
 * built once when the class is first used, map pin styles and icon types to code strings. Each URL
 * method appends fixed string pieces, the style code and the pin's values in a set order, with one
 * repeated separator piece between values. The methods are static and share only the read-only
 * tables, so they can be called in any order.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Markers.Legacy;
using System.Text;

/// <summary>
/// Builds chart request strings for legacy pins.
/// </summary>
internal class InfoWindowBuilder
{
    private const string ChartBaseUrl = "http://chart.apis.google.com/chart?";
    private const string LetterPinChartType = "d_map_xpin_letter";
    private const string DotPinChartType = "d_map_xpin_letter";
    private const string IconPinChartType = "d_map_xpin_icon";
    private const string SpinChartType = "d_map_spin";
    private const string ChartTypeParameter = "chst=";
    private const string ChartDataParameter = "chld=";
    private const string ParameterSeparator = "&";
    private const string ValueSeparator = "|";
    private const int DefaultPinStyleIndex = 0;
    private const int DefaultIconIndex = 0;

    /// <summary>
    /// Four pin styles are filled in; any other row of the table stays null.
    /// </summary>
    private static readonly object[,] _pinStyleCodes = BuildTable(6, new int[,]
    {
        { 0, 63526 }, { 1, 59215 }, { 3, 57469 }, { 2, 57345 }
    });

    /// <summary>
    /// Rows not listed stay null, so looking up such an icon type returns null, which
    /// StringBuilder.Append adds as nothing.
    /// </summary>
    private static readonly object[,] _iconPinTypeCodes = BuildTable(90, new int[,]
    {
        { 0, 59393 }, { 1, 62001 }, { 3, 61162 }, { 2, 60891 }, { 6, 57611 }, { 12, 57917 }, { 18, 62638 }, { 14, 60622 },
        { 19, 61923 }, { 31, 60027 }, { 20, 63164 }, { 34, 57755 }, { 17, 62192 }, { 15, 59334 }, { 35, 59702 }, { 36, 63203 },
        { 37, 59595 }, { 38, 59008 }, { 39, 60636 }, { 40, 59531 }, { 10, 63391 }, { 41, 62395 }, { 42, 59122 }, { 43, 61865 },
        { 23, 62783 }, { 44, 58123 }, { 45, 60744 }, { 46, 61454 }, { 47, 59468 }, { 48, 58727 }, { 16, 60506 }, { 49, 59409 },
        { 7, 61560 }, { 50, 57569 }, { 51, 62438 }, { 52, 60303 }, { 53, 62891 }, { 54, 63055 }, { 55, 62040 }, { 56, 60810 },
        { 57, 63293 }, { 58, 57494 }, { 59, 63162 }, { 60, 57397 }, { 61, 58557 }, { 62, 60938 }, { 8, 60388 }, { 63, 63503 },
        { 64, 58027 }, { 65, 58096 }, { 66, 60903 }, { 67, 63702 }, { 68, 63646 }, { 69, 61865 }, { 70, 60743 }, { 71, 58775 },
        { 72, 60605 }, { 73, 57617 }, { 74, 61066 }, { 75, 63687 }, { 24, 59117 }, { 76, 61283 }, { 77, 60743 }, { 78, 58338 },
        { 79, 63488 }, { 80, 63507 }, { 81, 57786 }, { 82, 58007 }, { 83, 58135 }, { 84, 58980 }, { 85, 60506 }, { 86, 63299 },
        { 87, 62655 }, { 88, 61442 }, { 89, 60047 }
    });

    /// <summary>
    /// Builds a table whose row count comes from the size key. Each entry pair gives a row key,
    /// resolved through ResourceTable.GetInt, and the key of the string stored in column GetInt(0)
    /// of that row. For example the pair {3, 57469} stores the string for key 57469 in the row that
    /// GetInt(3) returns. If two pairs resolve to the same row, the later one overwrites the
    /// earlier; a row outside the table throws IndexOutOfRangeException.
    /// </summary>
    private static object[,] BuildTable(int sizeKey, int[,] entries)
    {
        var table = new object[ResourceTable.GetInt(sizeKey), ResourceTable.GetInt(1)];
        for (int i = 0; i < entries.GetLength(0); i++)
        {
            table[ResourceTable.GetInt(entries[i, 0]), ResourceTable.GetInt(0)] = StringDecryptor.DecryptString("", entries[i, 1]);
        }
        return table;
    }

    /// <summary>
    /// Indexes the table by the enum's raw numeric value, while BuildTable placed entries at rows
    /// given by ResourceTable.GetInt, so a style finds its code only when the two agree; a value
    /// outside the row range throws IndexOutOfRangeException.
    /// </summary>
    internal static string PinStyleCode(EPinStyle style)
    {
        return (string)_pinStyleCodes[(int)style, ResourceTable.GetInt(0)];
    }
    /// <summary>
    /// Same lookup rule as PinStyleCode, applied to the icon table.
    /// </summary>
    internal static string IconPinTypeCode(EIconPinType iconType)
    {
        return (string)_iconPinTypeCodes[(int)iconType, ResourceTable.GetInt(0)];
    }

    /// <summary>
    /// Output order: five fixed pieces, the style code, then one fixed piece and the fill, dot and
    /// star fill colors, each preceded by the same separator piece.
    /// </summary>
    internal static string DotPinUrl(DotPin pin, DotPinDisplaySettings settings)
    {
        var builder = new StringBuilder();
        builder.Append(StringDecryptor.DecryptString("", 57532));
        builder.Append(StringDecryptor.DecryptString("", 57949));
        builder.Append(StringDecryptor.DecryptString("", 61903));
        builder.Append(StringDecryptor.DecryptString("", 60211));
        builder.Append(StringDecryptor.DecryptString("", 59421));
        builder.Append(PinStyleCode(settings.PinStyle));
        builder.Append(StringDecryptor.DecryptString("", 60081));
        builder.Append(StringDecryptor.DecryptString("", 61066));
        builder.Append(StringDecryptor.DecryptString("", 60081));
        builder.Append(ColorConverter.ToRgbString(settings.FillColor));
        builder.Append(StringDecryptor.DecryptString("", 60081));
        builder.Append(ColorConverter.ToRgbString(settings.DotColor));
        builder.Append(StringDecryptor.DecryptString("", 60081));
        builder.Append(ColorConverter.ToRgbString(settings.StarFillColor));
        return builder.ToString();
    }
    /// <summary>
    /// Same layout as DotPinUrl with different fixed pieces, except that the pin's Text takes the
    /// place of the fixed piece before the fill, text and star fill colors; Text is appended as it
    /// stands.
    /// </summary>
    internal static string CharPinUrl(CharPin pin, CharPinDisplaySettings settings)
    {
        var builder = new StringBuilder();
        builder.Append(StringDecryptor.DecryptString("", 63635));
        builder.Append(StringDecryptor.DecryptString("", 60391));
        builder.Append(StringDecryptor.DecryptString("", 62037));
        builder.Append(StringDecryptor.DecryptString("", 62001));
        builder.Append(StringDecryptor.DecryptString("", 61897));
        builder.Append(PinStyleCode(settings.PinStyle));
        builder.Append(StringDecryptor.DecryptString("", 59784));
        builder.Append(pin.Text);
        builder.Append(StringDecryptor.DecryptString("", 59784));
        builder.Append(ColorConverter.ToRgbString(settings.FillColor));
        builder.Append(StringDecryptor.DecryptString("", 59784));
        builder.Append(ColorConverter.ToRgbString(settings.TextColor));
        builder.Append(StringDecryptor.DecryptString("", 59784));
        builder.Append(ColorConverter.ToRgbString(settings.StarFillColor));
        return builder.ToString();
    }
    /// <summary>
    /// Puts the code for the pin's icon after the style code, followed only by the fill and star
    /// fill colors.
    /// </summary>
    internal static string IconPinUrl(IconPin pin, IconPinDisplaySettings settings)
    {
        var builder = new StringBuilder();
        builder.Append(StringDecryptor.DecryptString("", 58728));
        builder.Append(StringDecryptor.DecryptString("", 59514));
        builder.Append(StringDecryptor.DecryptString("", 60139));
        builder.Append(StringDecryptor.DecryptString("", 57403));
        builder.Append(StringDecryptor.DecryptString("", 57582));
        builder.Append(PinStyleCode(settings.PinStyle));
        builder.Append(StringDecryptor.DecryptString("", 61947));
        builder.Append(IconPinTypeCode(pin.Icon));
        builder.Append(StringDecryptor.DecryptString("", 61947));
        builder.Append(ColorConverter.ToRgbString(settings.FillColor));
        builder.Append(StringDecryptor.DecryptString("", 61947));
        builder.Append(ColorConverter.ToRgbString(settings.StarFillColor));
        return builder.ToString();
    }
    /// <summary>
    /// Unlike the other builders this uses no style code: scale factor, rotation, fill color, font
    /// size, a piece chosen by FontBold, and finally the pin's text, in that order.
    /// </summary>
    internal static string TextPinUrl(TextPin pin, TextPinDisplaySettings settings)
    {
        var builder = new StringBuilder();
        builder.Append(StringDecryptor.DecryptString("", 57789));
        builder.Append(StringDecryptor.DecryptString("", 60456));
        builder.Append(StringDecryptor.DecryptString("", 58690));
        builder.Append(StringDecryptor.DecryptString("", 58121));
        builder.Append(StringDecryptor.DecryptString("", 62773));
        builder.Append(settings.ScaleFactor);
        builder.Append(StringDecryptor.DecryptString("", 60271));
        builder.Append(settings.RotationDegree);
        builder.Append(StringDecryptor.DecryptString("", 60271));
        builder.Append(ColorConverter.ToRgbString(settings.FillColor));
        builder.Append(StringDecryptor.DecryptString("", 60271));
        builder.Append(settings.FontSize);
        builder.Append(StringDecryptor.DecryptString("", 60271));
        builder.Append(settings.FontBold ? StringDecryptor.DecryptString("", 63149) : StringDecryptor.DecryptString("", 58742));
        builder.Append(StringDecryptor.DecryptString("", 60271));
        builder.Append(pin.Text);
        return builder.ToString();
    }
}
