/*
 * Converts an optional UnitSystemOption into the string form that TokenHelper produces.
 */
using Calvobex.GoogleMap.Maps;

// ReSharper disable once CheckNamespace
internal class UnitSystemHelper
{
    #region UnitSystemOption convert to data string
    internal static string FormatUnitSystem(UnitSystemOption? option)
    {
        // A null option stays null; otherwise the enum's integer value is passed on.
        int? value = option.HasValue ? (int?)(int)option.Value : null;
        return TokenHelper.FormatNullableBool(value);
    }
    #endregion
}
