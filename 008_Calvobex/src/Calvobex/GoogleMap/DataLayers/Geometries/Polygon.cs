/*
 * Polygon geometry built from linear rings. It serializes to a GeoJSON-style dictionary whose
 * coordinates hold one closed ring of [lng, lat] pairs per entry, and it supports deep copying,
 * clearing and value equality over its rings.
 */
namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    using System.Collections.Generic;
    using System.Linq;

    public class Polygon : Geometry
    {
        #region Props

        internal List<LinearRing> Rings { get; private set; }

        #endregion

        #region Constructor

        public Polygon(List<LinearRing> linearRings) : base(EGeometryType.Polygon)
        {
            // The list is kept by reference, so later changes by the caller show up here.
            Rings = linearRings;
        }

        #endregion

        public List<LinearRing> GetLinearRings()
        {
            // Returns the same list instance, not a copy.
            return Rings;
        }

        public Polygon CopyTo()
        {
            return new Polygon(GeometryListExtensions.DeepCopy(Rings));
        }

        /// <summary>
        /// Clear Geometry
        /// </summary>
        public override void Clear()
        {
            // Clears each ring and then empties the list, which is also the caller's list given to
            // the constructor.
            foreach (var item in Rings)
            {
                item.Clear();
            }

            Rings.Clear();
        }

        /// <inheritdoc />
        public override Geometry CopyToGeometry()
        {
            return CopyTo();
        }

        internal override object ToDictionary()
        {
            object[] coord;
            Dictionary<string, object> data;
            int i;

            data = new Dictionary<string, object>();
            data.Add("type", this.Type.ToString());

            coord = new object[Rings.Count];

            for (i = 0; i < Rings.Count; i++)
            {
                // One extra slot per ring repeats the first point to close it, so a ring of three
                // points A, B, C becomes A, B, C, A.
                object[] temp = new object[Rings[i].RingPath.LatLngs.Count + 1];

                for (int k = 0; k < Rings[i].RingPath.LatLngs.Count; k++)
                {
                    temp[k] = new double[] { Rings[i].RingPath.LatLngs[k].Lng, Rings[i].RingPath.LatLngs[k].Lat };
                }

                // A ring with no points fails here, as index 0 does not exist.
                temp[temp.Length - 1] = new double[] { Rings[i].RingPath.LatLngs[0].Lng, Rings[i].RingPath.LatLngs[0].Lat };
                coord[i] = temp;
            }

            data.Add("coordinates", coord);

            return data;
        }

        /// <summary>
        ///  Equality test
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Polygon other = obj as Polygon;
            if (other == null)
                return false;

            if (!base.Equals(obj))
                return false;

            // Rings are compared pairwise in order, so the same rings in another order are not
            // equal.
            return Rings.SequenceEqual(other.Rings);
        }

        /// <summary>
        /// Return hashcode of object
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Rings.ContentHashCode();
        }
    }
}
