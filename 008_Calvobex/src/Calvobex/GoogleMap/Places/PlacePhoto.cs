/*
 * Describes one photo of a place by a URL string, pixel dimensions and a list of HTML attribution
 * snippets.
 */
namespace Calvobex.GoogleMap.Places
{
    using System.Collections.Generic;

    public class PlacePhoto
    {
        private string url;
        /// <summary>
        /// Both dimensions are nullable, so a missing size reads as null rather than zero.
        /// </summary>
        private int? height;
        private int? width;
        private List<string> htmlAttributions;

        public string Url { get { return url; } set { url = value; } }
        public int? Height { get { return height; } set { height = value; } }
        public int? Width { get { return width; } set { width = value; } }
        public List<string> HtmlAttributions { get { return htmlAttributions; } set { htmlAttributions = value; } }
    }
}
