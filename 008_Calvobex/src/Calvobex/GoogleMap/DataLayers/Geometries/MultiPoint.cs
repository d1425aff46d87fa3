/*
 * Groups a list of points into one geometry of the MultiPoint kind. The list passed in is stored
 * as is and handed out live by GetPoints. Copying clones each point through the list extension,
 * and Clear clears each point and then empties the list. Equality requires the same points in the
 * same order. The dictionary form flattens the points into longitude-latitude pairs.
 */
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    public partial class MultiPoint : Geometry
    {
        private List<Point> points;

        internal List<Point> Points
        {
            get
            {
                return this.points;
            }
            private set
            {
                this.points= value;
            }
        }

        #region Constructors
        /// <summary>
        /// A null argument yields an empty list, so the other members never see null; a non-null
        /// list is shared with the caller.
        /// </summary>
        public MultiPoint(List<Point> points)
                        : base(EGeometryType.MultiPoint)
        {
            List<Point> items = points;
            if (points == null)
                items = new List<Point>();
            Points = items;
        }
        #endregion Constructors

        #region Public Methods

        public List<Point> GetPoints()
        {
            return this.Points;
        }

        public MultiPoint CopyTo()
        {
            return new MultiPoint(GeometryListExtensions.DeepCopy(this.Points));
        }

        public override void Clear()
        {
            using (var enumerator = this.Points.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Point point = enumerator.Current;
                    point.Clear();
                }
            }
            this.Points.Clear();
        }

        public override Geometry CopyToGeometry()
        {
            return CopyTo();
        }

        internal override object ToDictionary()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("type", this.Type.ToString());
            // Emits one [Lng, Lat] pair per point, longitude first. Points at (Lat 10, Lng 20) and
            // (Lat 11, Lng 21) give [[20,10],[21,11]]. Zero points give an empty array.
            data.Add("coordinates", this.Points.Select(p => new double[] { p.Lng, p.Lat }).ToArray());
            return data;
        }

        public override bool Equals(object obj)
        {
            MultiPoint other = obj as MultiPoint;

            if (other == null) return false;
            if (!base.Equals(obj)) return false;
            
            return this.Points.SequenceEqual(other.Points);
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ this.Points.ContentHashCode());
        }

        #endregion Public Methods
    }
}
