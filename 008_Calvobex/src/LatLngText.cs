using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calvobex.GoogleMap.GeoData;

/// <summary>
/// Converts LatLng and paths to string and vice versa
/// </summary>
internal class LatLngText
{
    private enum ItemOption
    {
        Lat,
        Lng
    }

    private static readonly int s_items = Enum.GetValues(typeof(ItemOption)).Length;

    /// <summary>
    /// Converts an object to string
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="latLng">An instance of LatLang object</param>
    /// <returns>A string</returns>
    internal static string FormatLatLng(int depth, LatLng latLng)
    {
        if (latLng == null)
        {
            return "null";
        }
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(TokenHelper.FormatNullableBool(latLng.Lat));
        stringBuilder.Append(TokenHelper.GetToken(depth));
        stringBuilder.Append(TokenHelper.FormatNullableBool(latLng.Lng));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Converts a string to LatLng object
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="value">The string to be converted</param>
    /// <returns>The converted LatLng object</returns>
    internal static LatLng ParseLatLng(int depth, string value)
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
        double? lat = TokenHelper.ParseNullableDouble(values[(int)ItemOption.Lat]);
        double? lng = TokenHelper.ParseNullableDouble(values[(int)ItemOption.Lng]);
        if (!lat.HasValue || !lng.HasValue)
        {
            return null;
        }
        return new LatLng((double)lat.Value, (double)lng.Value);
    }

    /// <summary>
    /// Converts a path to string
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="latLngs">A list containing coordinates representing a path</param>
    /// <returns>The converted string</returns>
    internal static string FormatLatLngs(int depth, List<LatLng> latLngs)
    {
        if (latLngs == null)
        {
            return "null";
        }
        int count = latLngs.Count;
        if (count <= 0)
        {
            return "null";
        }
        StringBuilder stringBuilder = new StringBuilder();
        int index = 0;
        while (index < count)
        {
            stringBuilder.Append(FormatLatLng(depth + 1, latLngs[index]));
            if (index < latLngs.Count - 1)
            {
                stringBuilder.Append(TokenHelper.GetToken(depth));
            }
            index++;
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Converts a string to a path
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="value">The string to be converted</param>
    /// <returns>The list containing coordinates representing a path if value is valid else returns null</returns>
    internal static List<LatLng> ParseLatLngs(int depth, string value)
    {
        if (value.Equals("null"))
        {
            return null;
        }
        string[] values = TokenHelper.SplitByToken(depth, value);
        if (values == null || values.Length == 0)
        {
            return null;
        }
        List<LatLng> latLngs = new List<LatLng>();
        for (int i = 0; i < values.Length; i++)
        {
            string item = values[i];
            LatLng latLng = ParseLatLng(depth + 1, item);
            if (latLng != null)
            {
                latLngs.Add(latLng);
            }
        }
        return latLngs.Count > 0 ? latLngs : null;
    }
}
