/*
 * Groups several line strings into one geometry of the MultiLineString kind. The list is kept as
 * given and exposed live through GetLineStrings. Copying clones each line string through the list
 * extension, and Clear empties each line's path before emptying the list. Equality compares the
 * lines pairwise in order. Serialization nests arrays three deep: lines, then points, then
 * coordinate pairs.
 */
using Calvobex.GoogleMap.DataLayers.Geometries;
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    public partial class MultiLineString : Geometry
    {
        private List<LineString> lineStrings;

        internal List<LineString> LineStrings
        {
            get
            {
                return this.lineStrings;
            }
            private set
            {
                this.lineStrings= value;
            }
        }

        #region Constructors

        /// <summary>
        /// A null list is replaced with an empty one; a non-null list is stored by reference.
        /// </summary>
        public MultiLineString(List<LineString> lineStrings)
                        : base(EGeometryType.MultiLineString)
        {
            List<LineString> items = lineStrings;
            if (lineStrings == null)
                items = new List<LineString>();
            LineStrings = items;
        }

        #endregion Constructors

        #region Public Methods

        public List<LineString> GetLineStrings()
        {
            return this.LineStrings;
        }

        public MultiLineString CopyTo()
        {
            return new MultiLineString(GeometryListExtensions.DeepCopy(this.LineStrings));
        }

        public override void Clear()
        {
            using (var enumerator = this.LineStrings.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    LineString lineString = enumerator.Current;
                    lineString.Clear();
                }
            }
            this.LineStrings.Clear();
        }

        public override Geometry CopyToGeometry()
        {
            return CopyTo();
        }

        internal override object ToDictionary()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("type", this.Type.ToString());
            // Reads each line's points straight from its path instead of calling the child's
            // ToDictionary, so only coordinates are emitted, with no per-line type. Two lines of 2
            // and 3 points give [[[lng,lat],[lng,lat]],[[lng,lat],[lng,lat],[lng,lat]]], each pair
            // with longitude first.
            data.Add("coordinates", this.LineStrings.Select(l => l.LinePath.LatLngs.Select(x => new double[] { x.Lng, x.Lat }).ToArray()).ToArray());
            return data;
        }

        public override bool Equals(object obj)
        {
            MultiLineString other = obj as MultiLineString;

            if (other == null) return false;
            if (!base.Equals(obj)) return false;
            
            return this.LineStrings.SequenceEqual(other.LineStrings);
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ this.LineStrings.ContentHashCode());
        }
        
        #endregion Public Methods
    }
}
