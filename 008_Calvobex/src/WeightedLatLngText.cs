using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calvobex.GoogleMap.GeoData;

/// <summary>
/// Converts WeightedLatLng and heat maps to string and vice versa
/// </summary>
internal class WeightedLatLngText
{
    private enum ItemOption
    {
        Lat,
        Lng,
        Weight
    }

    private static readonly int s_items = Enum.GetValues(typeof(ItemOption)).Length;

    /// <summary>
    /// Converts an object to string
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="weightedLatLng">An instance of WeightedLangLang object</param>
    /// <returns>A string</returns>
    internal static string FormatWeightedLatLng(int depth, WeightedLatLng weightedLatLng)
    {
        if (weightedLatLng == null)
        {
            return "null";
        }
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(TokenHelper.FormatNullableBool(weightedLatLng.Lat));
        stringBuilder.Append(TokenHelper.GetToken(depth));
        stringBuilder.Append(TokenHelper.FormatNullableBool(weightedLatLng.Lng));
        stringBuilder.Append(TokenHelper.GetToken(depth));
        stringBuilder.Append(TokenHelper.FormatNullableBool(weightedLatLng.Weight));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Converts a string to WeightedLatLng object
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="value">The string to be converted</param>
    /// <returns>The converted WeightedLatLng object</returns>
    internal static WeightedLatLng ParseWeightedLatLng(int depth, string value)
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
        double? weight = TokenHelper.ParseNullableDouble(values[(int)ItemOption.Weight]);
        if (!lat.HasValue || !lng.HasValue || !weight.HasValue)
        {
            return null;
        }
        return new WeightedLatLng((double)lat.Value, (double)lng.Value, (double)weight.Value);
    }

    /// <summary>
    /// Converts a heat map to string
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="weightedLatLngs">A list containing coordinates representing a heat map</param>
    /// <returns>The converted string</returns>
    internal static string FormatWeightedLatLngs(int depth, List<WeightedLatLng> weightedLatLngs)
    {
        if (weightedLatLngs == null)
        {
            return "null";
        }
        int count = weightedLatLngs.Count;
        if (count <= 0)
        {
            return "null";
        }
        StringBuilder stringBuilder = new StringBuilder();
        int index = 0;
        while (index < count)
        {
            stringBuilder.Append(FormatWeightedLatLng(depth + 1, weightedLatLngs[index]));
            if (index < weightedLatLngs.Count - 1)
            {
                stringBuilder.Append(TokenHelper.GetToken(depth));
            }
            index++;
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Converts a string to a heat map
    /// </summary>
    /// <param name="depth">Specifies the current object depth in a nested hierarchy</param>
    /// <param name="value">The string to be converted</param>
    /// <returns>The list containing coordinates representing a heat map if value is valid else returns null</returns>
    internal static List<WeightedLatLng> ParseWeightedLatLngs(int depth, string value)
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
        List<WeightedLatLng> weightedLatLngs = new List<WeightedLatLng>();
        for (int i = 0; i < values.Length; i++)
        {
            string item = values[i];
            WeightedLatLng weightedLatLng = ParseWeightedLatLng(depth + 1, item);
            if (weightedLatLng != null)
            {
                weightedLatLngs.Add(weightedLatLng);
            }
        }
        return weightedLatLngs;
    }
}
