/*
 * Joins place type names into one string, separated by the token for the given level.
 */
using System.Text;

using Calvobex.GoogleMap.Places;

internal class TypeListFormatter
{
    internal static string FormatTypes(
        int level,
        System.Collections.Generic.List<PlaceTypeOption> types
    )
    {
        // Null or empty input gives an empty string.
        if (types == null || types.Count <= 0)
        {
            return (string.Empty);
        }

        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        int index = 0;
        while (index < types.Count)
        {
            builder.Append(
                PlaceTypeNames.GetPlaceTypeName(
                    types[index]
                )
            );
            // The separator goes only between names: three types give name, token, name, token,
            // name, with no trailing token.
            if (index < types.Count - 1)
            {
                builder.Append(
                    TokenHelper.GetToken(level)
                );
            }
            index++;
        }

        return (builder.ToString());
    }
}
