/*
 * Extension helpers for WeightedLatLng: CopyFrom overwrites a target's latitude, longitude and
 * weight in place and ignores a null source, while CopyTo returns a new copy.
 */
namespace Calvobex.GoogleMap.GeoData.Extensions
{
    public static class WeightedLatLngExtensions
    {
        public static void CopyFrom(this WeightedLatLng weightedLatLng, WeightedLatLng other)
        {
            if (other == null) return;

            weightedLatLng.Lat = other.Lat;
            weightedLatLng.Lng = other.Lng;
            weightedLatLng.Weight = other.Weight;
        }

        public static WeightedLatLng CopyTo(this WeightedLatLng weightedLatLng)
        {
            return new WeightedLatLng(weightedLatLng);
        }
    }
}
