namespace Calvobex.GoogleMap.GeoData.Extensions
{
    using System.Linq;

    /// <summary>
    /// Defines extension functions for LatLngBound
    /// </summary>
    public static class LatLngBoundsExtensions
    {
        /// <summary>
        /// Copy values from another LatLngBounds
        /// </summary>
        /// <param name="latLngBounds">The LantLngBounds to be updated</param>
        /// <param name="other">The other LatLngBounds to copy values from</param>
        public static void CopyFrom(this LatLngBounds latLngBounds, LatLngBounds other)
        {
            if (other == null)
            {
                return;
            }
            LatLngExtensions.CopyFrom(latLngBounds.SwLatLng, other.SwLatLng);
            LatLngExtensions.CopyFrom(latLngBounds.NeLatLng, other.NeLatLng);
        }

        /// <summary>
        /// Copy a LatLngBounds to new LatoLngBounds
        /// </summary>
        /// <param name="latLngBounds">The LatLngBounds to copy values from</param>
        /// <returns>The new LatLangBounds</returns>
        public static LatLngBounds CopyTo(this LatLngBounds latLngBounds)
        {
            return new LatLngBounds(latLngBounds);
        }
    }
}
