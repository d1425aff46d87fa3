namespace Calvobex.GoogleMap.GeoData.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Defines extension functions for Path
    /// </summary>
    public static class PathExtensions
    {
        /// <summary>
        /// Convert Path to string
        /// </summary>
        /// <param name="binding">The Path to convert</param>
        /// <returns>The converted string</returns>
        internal static string ToJson(this Path binding)
        {
            return LatLngExtensions.ToJson(binding.LatLngs);
        }

        /// <summary>
        /// Convert Path list to string
        /// </summary>
        /// <param name="bindings">The Path list to convert</param>
        /// <returns>The converted string</returns>
        internal static string ToJsonList(this List<Path> bindings)
        {
            List<List<LatLng>> latLngList = new List<List<LatLng>>();
            int index = 0;
            while (index < bindings.Count)
            {
                latLngList.Add(bindings[index].LatLngs);
                index++;
            }
            return LatLngExtensions.ToJson(latLngList);
        }

        /// <summary>
        /// Convert string to Path
        /// </summary>
        /// <param name="value">The string to convert</param>
        /// <returns>The converted Path</returns>
        internal static Path FromJson(this string value)
        {
            return new Path(LatLngExtensions.FromJsonLatLngs(value));
        }

        /// <summary>
        /// Convert string to Path list
        /// </summary>
        /// <param name="value">The string to convert</param>
        /// <returns>The converted Path list</returns>
        internal static List<Path> FromJsonList(this string value)
        {
            return LatLngExtensions.FromJsonLatLngGroups(value).Select(latLngs => new Path(latLngs)).ToList();
        }

        /// <summary>
        /// Copy values from another Path
        /// </summary>
        /// <param name="path">The Path to copy values to</param>
        /// <param name="other">The other Path having values to copy</param>
        public static void CopyFrom(this Path path, Path other)
        {
            if (other == null)
            {
                return;
            }
            path.LatLngs.CopyFrom(other.LatLngs);
        }

        /// <summary>
        /// Copy a Path to new Path
        /// </summary>
        /// <param name="path">The Path to copy values from</param>
        /// <returns>The new Path</returns>
        public static Path CopyTo(this Path path)
        {
            return new Path(path.LatLngs.CopyTo());
        }

        /// <summary>
        /// Copy values from another Path list
        /// </summary>
        /// <param name="paths">The Path list to copy values to</param>
        /// <param name="other">The other Path list to copy values from</param>
        public static void CopyFrom(this List<Path> paths, List<Path> other)
        {
            if (other == null)
            {
                return;
            }
            paths.Clear();
            int index = 0;
            while (index < other.Count)
            {
                paths.Add(CopyTo(other[index]));
                index++;
            }
        }

        /// <summary>
        /// Copy a Path list to new Path list
        /// </summary>
        /// <param name="paths">The Path list to copy values from</param>
        /// <returns>The new Path list</returns>
        public static List<Path> CopyTo(this List<Path> paths)
        {
            List<Path> pathsCopy = new List<Path>();
            int index = 0;
            while (index < paths.Count)
            {
                pathsCopy.Add(CopyTo(paths[index]));
                index++;
            }
            return pathsCopy;
        }
    }
}
