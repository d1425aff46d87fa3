/*
 * Formats transit mode options as nullable integers through TokenHelper.FormatNullableBool, either
 * singly or as a list joined by the level's separator. A null list gives an empty string.
 */
using System.Text;
using System.Collections.Generic;
using Calvobex.GoogleMap.Directions.Request;

internal class TransitModeFormatter
{
    internal static string FormatTransitMode(TransitModeOption? transitModeOption)
    {
        // Null stays null instead of being cast to 0.
        var val = transitModeOption == null ? (int?)null : (int?)transitModeOption;

        return TokenHelper.FormatNullableBool(val);
    }

    internal static string FormatTransitModes(int level, List<TransitModeOption> modeCollection)
    {
        if (modeCollection == null)
            return string.Empty;

        var seperator = TokenHelper.GetToken(level);
        var sb = new StringBuilder();

        for (var i = 0; i < modeCollection.Count; i++)
        {
            sb.Append(FormatTransitMode(modeCollection[i]));

            // No trailing separator is added: three modes give mode, separator, mode, separator,
            // mode.
            if (i < modeCollection.Count - 1)
                sb.Append(seperator);
        }

        return sb.ToString();
    }
}
