using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Calvobex.GoogleMap.GoogleData;

/// <summary>
/// Class ColorEncoder.
/// </summary>
internal class ColorEncoder
{
    /// <summary>
    /// String representation of the RGBA value.
    /// </summary>
    /// <param name="rgba">The RGBA.</param>
    /// <returns>String value representation of RGBA structure.</returns>
    internal static string FormatColor(Rgba rgba)
    {
        if (rgba == null)
        {
            return "";
        }
        var sb = new StringBuilder();

        sb.Append("{\"R\":");
        sb.Append(rgba.R);
        sb.Append(",\"G\":");
        sb.Append(rgba.G);
        sb.Append(",\"B\":");
        sb.Append(rgba.B);
        sb.Append(",\"A\":");
        sb.Append(rgba.A.ToString(CultureInfo.InvariantCulture));
        sb.Append("}");

        return sb.ToString();
    }

    /// <summary>
    /// Converts a collection of Rgba elements to a string representation
    /// </summary>
    /// <param name="separatorToken">The token of the separator placed between the elements.</param>
    /// <param name="rs">The RGBA collection.</param>
    /// <returns>The string representation of rgba structure.</returns>
    internal static string FormatColorList(int separatorToken, List<Rgba> rs)
    {
        if (rs == null || rs.Count <= 0)
        {
            return "";
        }
        var separator = TokenHelper.GetToken(separatorToken);
        var sb = new StringBuilder();
        for (var i = 0; i < rs.Count; i++)
        {
            sb.Append(FormatColor(rs[i]));
            if (i < rs.Count - 1)
            {
                sb.Append(separator);
            }
        }
        return sb.ToString();
    }
}
