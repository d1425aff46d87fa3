/*
 * Groups polygons into one geometry of the MultiPolygon kind, keeping the list given and exposing
 * it live through GetPolygons. Copying, clearing and equality walk the polygons in order, each
 * delegating to the polygon's own members. Serialization reaches through each polygon's rings to
 * their paths. It builds a three-level array of polygons, rings and coordinate pairs, closing
 * every ring by repeating its first point at the end.
 */
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    public class MultiPolygon : Geometry
    {
        private List<Polygon> polygons;

        internal List<Polygon> Polygons
        {
            get
            {
                return this.polygons;
            }
            private set
            {
                this.polygons= value;
            }
        }

        #region Constructors
        /// <summary>
        /// A null list is swapped for an empty one; otherwise the caller's list object is kept.
        /// </summary>
        public MultiPolygon(List<Polygon> polygons)
            : base(EGeometryType.MultiPolygon)
        {
            List<Polygon> items = polygons;
            if (polygons == null)
                items = new List<Polygon>();
            Polygons = items;
        }
        #endregion Constructors

        #region Public Methods

        public List<Polygon> GetPolygons()
        {
            return this.Polygons;
        }

        public MultiPolygon CopyTo()
        {
            return new MultiPolygon(GeometryListExtensions.DeepCopy(this.Polygons));
        }

        /// <summary>
        /// Each polygon clears itself before the list is emptied, so the polygon objects are left
        /// empty for any other holder as well.
        /// </summary>
        public override void Clear()
        {
            using (var enumerator = this.Polygons.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Polygon polygon = enumerator.Current;
                    polygon.Clear();
                }
            }
            this.Polygons.Clear();
        }

        public override Geometry CopyToGeometry()
        {
            return CopyTo();
        }

        /// <summary>
        /// Builds coordinates as polygons, then rings, then longitude-latitude pairs. Ring points
        /// are read directly from each ring's path rather than from the polygon's ToDictionary. The
        /// delegate is invoked immediately so the nested loops can fill the value inside the
        /// dictionary initializer.
        /// </summary>
        internal override object ToDictionary()
        {
            return new Dictionary<string, object>
            {
                    { "type", this.Type.ToString() },
                    { "coordinates", 
                        new Func<object[]>    // IIFE
                        (
                            delegate() 
                            {  
                                int i;
                                int j;
                                int k;

                                object[] coordinates = new object[this.Polygons.Count];
                                for (i = 0; i < Polygons.Count; i++)
                                {
                                    object[] rings = new object[Polygons[i].Rings.Count];
                                    for (j = 0; j < rings.Length; j++)
                                    {
                                        // Sizes each ring one larger than its point count to make
                                        // room for the closing point; a ring of 3 points A, B, C
                                        // yields 4 entries A, B, C, A. The loop stops one short,
                                        // leaving the final slot for that repeat.
                                        object[] ringCoordinates = new object[Polygons[i].Rings[j].RingPath.LatLngs.Count + 1];    // Closed LinearRing.
                                        for (k = 0; k < ringCoordinates.Length - 1; k++)
                                            ringCoordinates[k] = new double[2] { Polygons[i].Rings[j].RingPath.LatLngs[k].Lng, Polygons[i].Rings[j].RingPath.LatLngs[k].Lat };
                                        // Reads index 0 unconditionally, so every ring must hold
                                        // at least one point; a ring with an empty path cannot be
                                        // serialized here.
                                        ringCoordinates[ringCoordinates.Length - 1] = new double[2] { Polygons[i].Rings[j].RingPath.LatLngs[0].Lng, Polygons[i].Rings[j].RingPath.LatLngs[0].Lat };    // Closed LinearRing.

                                        rings[j] = ringCoordinates;
                                    }

                                    coordinates[i] = rings;
                                }

                                return coordinates;
                            }
                        )()    // IIFE
                    },
                };
        }

        public override bool Equals(object obj)
        {
            MultiPolygon other = obj as MultiPolygon;

            if (other == null) return false;
            if (!base.Equals(obj)) return false;
            
            return this.Polygons.SequenceEqual(other.Polygons);
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ this.Polygons.ContentHashCode());
        }
        
        #endregion Public Methods
    }    
}
