namespace Calvobex.GoogleMap.Directions.Request
{
    /// <summary>
    /// A location of a directions request: an address or a LatLng.
    /// </summary>
    public interface ILocation
    {
    }
}
