/*
 * Pin shapes numbered 0 to 3, with Default as the zero value.
 */
namespace Calvobex.GoogleMap.Features.Markers.Legacy
{
    public enum EPinStyle
    {
        Default,
        Star,
        SlantLeft,
        SlantRight
    }
}
