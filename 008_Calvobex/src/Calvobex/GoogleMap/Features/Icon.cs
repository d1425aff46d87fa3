/*
 * Builds a Marker from latitude, longitude, text and description, passing default for the base
 * constructor's first argument.
 */
using Calvobex.GoogleMap.Features.Markers;

namespace Calvobex.GoogleMap.Features
{
    public class Icon : Marker
    {
        public Icon(double lat, double lng, string text, string description)
        : base(
            default,
            lat,
            lng,
            text,
            description
        )
        {
        }
    }
}
