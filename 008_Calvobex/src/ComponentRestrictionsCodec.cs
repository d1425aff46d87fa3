/*
 * Turns GeocoderComponentRestrictions into a single string and back again. Format writes the five
 * fields in a fixed order, joined by the token for the given seed. Parse splits by the same seed's
 * token and reads each field by its ItemOption position. Both sides must use the same seed and the
 * same field order.
 */
using Calvobex.GoogleMap.Geocoding;
using System.Text;

internal static partial class ComponentRestrictionsCodec
{
    /// <summary>
    /// This sentinel text stands for no restrictions, and Parse returns null for it.
    /// </summary>
    private const string DefaultValue = TokenHelper.NotAvailable;

    /// <summary>
    /// The member order is the field order in the string. Format writes fields in the same order,
    /// so reordering either one breaks Parse.
    /// </summary>
    private enum ItemOption
    {
        AdministrativeArea,
        Country,
        Locality,
        PostalCode,
        Route,
    }

    /// <summary>
    /// Five, the exact number of fields Parse requires.
    /// </summary>
    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption)).Length;

    internal static string Format(int seed, GeocoderComponentRestrictions restrictions)
    {
        // Null restrictions give a null string here, not the sentinel text.
        if (restrictions is null) return default;

        var builder = new StringBuilder();
        // Four delimiters separate the five fields, with none at the end; for example, fields A to
        // E give A, token, B, token, C, token, D, token, E.
        var delimiter = TokenHelper.GetToken(seed);
        builder.Append(TokenHelper.FormatString(restrictions.AdministrativeArea));
        builder.Append(delimiter);
        builder.Append(TokenHelper.FormatString(restrictions.Country));
        builder.Append(delimiter);
        builder.Append(TokenHelper.FormatString(restrictions.Locality));
        builder.Append(delimiter);
        builder.Append(TokenHelper.FormatString(restrictions.PostalCode));
        builder.Append(delimiter);
        builder.Append(TokenHelper.FormatString(restrictions.Route));
        return builder.ToString();
    }

    internal static GeocoderComponentRestrictions Parse(int seed, string value)
    {
        // value must not be null, because Equals is called on it.
        if (value.Equals(DefaultValue)) return default;

        var items = TokenHelper.SplitByToken(seed, value);
        // Any field count other than five gives null rather than a partly filled object.
        if (items is null || items.Length != ItemCount) return default;

        return new GeocoderComponentRestrictions
        {
            AdministrativeArea = TokenHelper.NullIfSentinel(items[(int)ItemOption.AdministrativeArea]),
            Country = TokenHelper.NullIfSentinel(items[(int)ItemOption.Country]),
            Locality = TokenHelper.NullIfSentinel(items[(int)ItemOption.Locality]),
            PostalCode = TokenHelper.NullIfSentinel(items[(int)ItemOption.PostalCode]),
            Route = TokenHelper.NullIfSentinel(items[(int)ItemOption.Route]),
        };
    }
}
