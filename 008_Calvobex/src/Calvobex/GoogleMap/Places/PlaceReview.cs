/*
 * Holds one review of a place: the author's name and link, the language, the text and a list of
 * per-aspect ratings.
 */
namespace Calvobex.GoogleMap.Places
{
    using System.Collections.Generic;

    public class PlaceReview
    {
        /// <summary>
        /// This list is null until it is assigned, because the class never creates it, so callers
        /// must check it before iterating.
        /// </summary>
        private List<PlaceAspectRating> aspects;
        private string authorName;
        private string authorUrl;
        private string language;
        private string text;

        public List<PlaceAspectRating> Aspects { get { return aspects; } set { aspects = value; } }
        public string AuthorName { get { return authorName; } set { authorName = value; } }
        public string AuthorUrl { get { return authorUrl; } set { authorUrl = value; } }
        public string Language { get { return language; } set { language = value; } }
        public string Text { get { return text; } set { text = value; } }
    }
}
