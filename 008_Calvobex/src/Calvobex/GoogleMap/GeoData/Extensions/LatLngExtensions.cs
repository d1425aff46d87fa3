namespace Calvobex.GoogleMap.GeoData.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Defines extension functions for LatLng
    /// </summary>
    public static class LatLngExtensions
    {
        /// <summary>
        /// Convert LatLng to string
        /// </summary>
        /// <param name="latLng">The LatLng to convert</param>
        /// <returns>The converted string</returns>
        internal static string ToJson(this LatLng latLng)
        {
            return JsonHelper.Serialize<LatLng>(latLng);
        }

        /// <summary>
        /// Convert LatLng list to string
        /// </summary>
        /// <param name="latLnglist">The LatLng list to convert</param>
        /// <returns>The converted string</returns>
        internal static string ToJson(this List<LatLng> latLnglist)
        {
            return JsonHelper.Serialize<List<LatLng>>(latLnglist);
        }

        /// <summary>
        /// Convert LatLng list list to string
        /// </summary>
        /// <param name="latLnglistlist">The LatLng list to convert</param>
        /// <returns>The converted string</returns>
        internal static string ToJson(this List<List<LatLng>> latLnglistlist)
        {
            return JsonHelper.Serialize<List<List<LatLng>>>(latLnglistlist);
        }

        /// <summary>
        /// Convert string to LatLng
        /// </summary>
        /// <param name="value">The string to convert</param>
        /// <returns>The converted LatLng</returns>
        internal static LatLng FromJsonLatLng(this string value)
        {
            return JsonHelper.Deserialize<LatLng>(value);
        }

        /// <summary>
        /// Convert string to LatLng list
        /// </summary>
        /// <param name="value">The string to convert</param>
        /// <returns>The converted LatLng list</returns>
        internal static List<LatLng> FromJsonLatLngs(this string value)
        {
            return JsonHelper.Deserialize<List<LatLng>>(value);
        }

        /// <summary>
        /// Convert string to LatLng list list
        /// </summary>
        /// <param name="value">The string to convert</param>
        /// <returns>The converted LatLng list</returns>
        internal static List<List<LatLng>> FromJsonLatLngGroups(this string value)
        {
            return JsonHelper.Deserialize<List<List<LatLng>>>(value);
        }

        /// <summary>
        /// Copy values from another LatLng
        /// </summary>
        /// <param name="latLng">The LatLng to copy values to</param>
        /// <param name="other">The object LatLng to copy values from</param>
        public static void CopyFrom(this LatLng latLng, LatLng other)
        {
            if (other == null)
            {
                return;
            }
            latLng.Lat = other.Lat;
            latLng.Lng = other.Lng;
        }

        /// <summary>
        /// Copy a LatLng to new LantLng
        /// </summary>
        /// <param name="latLng">The LatLng to copy values from</param>
        /// <returns>The new LantLng</returns>
        public static LatLng CopyTo(this LatLng latLng)
        {
            return new LatLng(latLng);
        }

        /// <summary>
        /// Copy values from another LatLng list
        /// </summary>
        /// <param name="latLngs">The LantLng list to copy values to</param>
        /// <param name="other">The other LantLng list to copy values from</param>
        public static void CopyFrom(this List<LatLng> latLngs, List<LatLng> other)
        {
            if (other == null)
            {
                return;
            }
            latLngs.Clear();
            int index = 0;
            while (index < other.Count)
            {
                latLngs.Add(CopyTo(other[index]));
                index++;
            }
        }

        /// <summary>
        /// Copy a LatLng list to new LantLng list
        /// </summary>
        /// <param name="latLngs">The LatLng to copy values from</param>
        /// <returns>The new LantLng list</returns>
        public static List<LatLng> CopyTo(this List<LatLng> latLngs)
        {
            List<LatLng> latLngCopy = new List<LatLng>();
            int index = 0;
            while (index < latLngs.Count)
            {
                latLngCopy.Add(CopyTo(latLngs[index]));
                index++;
            }
            return latLngCopy;
        }
    }
}
