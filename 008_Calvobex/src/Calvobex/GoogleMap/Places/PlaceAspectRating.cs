/*
 * Holds a nullable integer rating paired with a string type label.
 */
namespace Calvobex.GoogleMap.Places
{
    public class PlaceAspectRating
    {
        public int? Rating { get; set; }
        public string Type { get; set; }
    }
}
