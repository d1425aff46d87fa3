/*
 * Turns token-delimited text into PlacePhoto objects, either one photo from a fixed four-field
 * record or a list from a sequence of such records. The level picks the delimiter through
 * TokenHelper, and each nested part is parsed one level deeper, so a list at level n holds photos
 * split at n + 1 and their attributions at n + 2.
 */
using Calvobex.GoogleMap.Places;

internal class PhotoParser
{
    private enum ItemOption
    {
        Url = 0,
        Height,
        Width,
        HtmlAttributions
    }

    /// <summary>
    /// Counts the enum members, here four, and a record must split into exactly that many fields.
    /// </summary>
    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption)).Length;

    internal static PlacePhoto ParsePhoto(int level, string text)
    {
        // text must not be null, since Equals is called on it.
        if (text.Equals(string.Empty))
        {
            return (null);
        }

        var items = TokenHelper.SplitByToken(level, text);
        if (items == null || items.Length != ItemCount)
        {
            return (null);
        }

        return (new PlacePhoto
        {
            Url = TokenHelper.NullIfSentinel(items[(int)ItemOption.Url]),
            Height = TokenHelper.ParseNullableInt(items[(int)ItemOption.Height]),
            Width = TokenHelper.ParseNullableInt(items[(int)ItemOption.Width]),
            HtmlAttributions = TokenHelper.ParseStringList(level + 1, items[(int)ItemOption.HtmlAttributions])
        });
    }

    internal static System.Collections.Generic.List<PlacePhoto> ParsePhotos(int level, string text)
    {
        if (text.Equals(string.Empty))
        {
            return (null);
        }

        var items = TokenHelper.SplitByToken(level, text);
        if (items == null || items.Length == 0)
        {
            return (null);
        }

        System.Collections.Generic.List<PlacePhoto> photos = new System.Collections.Generic.List<PlacePhoto>(
        );
        for (int index = 0; index < items.Length; index++)
        {
            var photo = ParsePhoto(
                level + 1,
                items[index]
            );

            // Malformed records are dropped, so the result can be an empty list rather than null.
            if (photo != null)
            {
                photos.Add(photo);
            }
        }

        return (photos);
    }
}
