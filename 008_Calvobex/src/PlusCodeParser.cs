/*
 * Parses a two-field token-delimited record at the given level into a PlacePlusCode. It returns
 * null on empty text or when the split does not give exactly two fields, and a sentinel field
 * becomes null.
 */
using Calvobex.GoogleMap.Places;

internal class PlusCodeParser
{
    private enum ItemOption
    {
        CompoundCode = 0,
        GlobalCode = 1
    }

    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption))
        .Length;

    internal static PlacePlusCode ParsePlusCode(int level, string text)
    {
        if (text.Equals(string.Empty))
        {
            return (null);
        }

        var items = TokenHelper.SplitByToken(level, text);
        if (items == null || items.Length != ItemCount)
        {
            return (null);
        }

        return (new PlacePlusCode
        {
            CompoundCode = TokenHelper.NullIfSentinel(items[(int)ItemOption.CompoundCode]),
            GlobalCode = TokenHelper.NullIfSentinel(items[(int)ItemOption.GlobalCode])
        });
    }
}
