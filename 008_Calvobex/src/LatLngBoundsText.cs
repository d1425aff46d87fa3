using System;
using System.Linq;
using System.Text;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;

/// <summary>
/// Converts LatLngBounds to string and vice versa
/// </summary>
internal class LatLngBoundsText
{
    private enum ItemOption
    {
        Sw,
        Ne
    }

    private static readonly int s_items = Enum.GetValues(typeof(ItemOption)).Length;

    /// <summary>
    /// Converts an object to string
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="latLngBounds">An instance of LatLangBounds object</param>
    /// <returns>A string</returns>
    internal static string FormatBounds(int depth, LatLngBounds latLngBounds)
    {
        if (latLngBounds == null)
        {
            return "null";
        }
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(LatLngText.FormatLatLng(depth + 1, latLngBounds.SwLatLng));
        stringBuilder.Append(TokenHelper.GetToken(depth));
        stringBuilder.Append(LatLngText.FormatLatLng(depth + 1, latLngBounds.NeLatLng));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Converts a string to LatLngBounds object
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="value">The string to be converted</param>
    /// <returns>The converted LatLngBounds object</returns>
    internal static LatLngBounds ParseBounds(int depth, string value)
    {
        if (value.Equals("null"))
        {
            return null;
        }
        string[] values = TokenHelper.SplitByToken(depth, value);
        if (values == null || values.Length != s_items)
        {
            return null;
        }
        LatLngBounds latLngBounds = new LatLngBounds(0, 0, 0, 0);
        latLngBounds.SwLatLng.CopyFrom(LatLngText.ParseLatLng(depth + 1, values[(int)ItemOption.Sw]));
        latLngBounds.NeLatLng.CopyFrom(LatLngText.ParseLatLng(depth + 1, values[(int)ItemOption.Ne]));
        return latLngBounds;
    }
}
