/*
 * Turns a stored color field into a Color, treating the "N/A" marker and unparsable text alike as
 * Color.Transparent, while a null value throws NullReferenceException at Equals.
 */
using Calvobex.GoogleMap.DisplaySettings;

internal static class ColorParser
{
    internal static Color ParseColorOrTransparent(string value)
    {
        if (!value.Equals(TokenHelper.NotAvailable))
        {
            return ColorConverter.ParseHexColor(value);
        }

        return Color.Transparent;
    }
}
