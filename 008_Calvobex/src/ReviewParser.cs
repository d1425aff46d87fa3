/*
 * Parses token-delimited text into PlaceReview objects, either one five-field record or a sequence
 * of records. The level selects the delimiter through TokenHelper. Fields nested inside a record,
 * such as aspect ratings, are split one level deeper, as are the records inside a list.
 */
using Calvobex.GoogleMap.Places;

internal class ReviewParser
{
    private enum ItemOption
    {
        Aspects = 0,
        AuthorName,
        AuthorUrl,
        Language,
        Text
    }

    /// <summary>
    /// There are five enum members, so a record that splits into four or six fields yields null.
    /// </summary>
    private static readonly int ItemCount = System.Enum.GetValues(typeof(ItemOption))
        .Length;

    internal static PlaceReview ParseReview(int level, string text)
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

        return (new PlaceReview
        {
            Aspects = PlaceAspectRatingParser.ParseAspectRatings(
                level + 1, items[(int)
                ItemOption.Aspects]
            ),
            AuthorName = TokenHelper.NullIfSentinel(
                items[(int)
                ItemOption.AuthorName]
            ),
            AuthorUrl = TokenHelper.NullIfSentinel(
                items[(int)
                ItemOption.AuthorUrl]
            ),
            Language = TokenHelper.NullIfSentinel(
                items[(int)
                ItemOption.Language]
            ),
            Text = TokenHelper.NullIfSentinel(
                items[(int)
                ItemOption.Text]
            )
        });
    }

    internal static System.Collections.Generic.List<PlaceReview> ParseReviews(int level, string text)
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

        System.Collections.Generic.List<PlaceReview> reviews = new System.Collections.Generic.List<PlaceReview>(
        );
        for (int index = 0; index < items.Length; index++)
        {
            var review = ParseReview(
                level + 1,
                items[index]
            );

            // Records that fail to parse are skipped, and if all of them fail an empty list is
            // returned, not null.
            if (review != null)
            {
                reviews.Add(review);
            }
        }

        return (reviews);
    }
}
