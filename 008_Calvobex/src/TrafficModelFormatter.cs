/*
 * Formats traffic model options as nullable integers through TokenHelper.FormatNullableBool,
 * either one at a time or as a list joined by the separator for the given level.
 */
using System.Text;
using System.Collections.Generic;
using Calvobex.GoogleMap.Directions.Request;

internal class TrafficModelFormatter
{
    internal static string FormatTrafficModel(TrafficModelOption? trafficModel)
    {
        // A null option stays null instead of being cast to 0, which keeps an unset value distinct
        // from zero.
        var val = trafficModel == null ? (int?)null : (int?)trafficModel;

        return TokenHelper.FormatNullableBool(val);
    }

    internal static string FormatTrafficModels(int level, List<TrafficModelOption> trafficModelCollection)
    {
        if (trafficModelCollection == null)
            return string.Empty;

        var seperator = TokenHelper.GetToken(level);
        var sb = new StringBuilder();

        for (var i = 0; i < trafficModelCollection.Count; i++)
        {
            sb.Append(FormatTrafficModel(trafficModelCollection[i]));

            // The separator goes only between items: two models give item, separator, item. Both
            // an empty list and null give an empty string.
            if (i < trafficModelCollection.Count - 1)
                sb.Append(seperator);
        }

        return sb.ToString();
    }
}
