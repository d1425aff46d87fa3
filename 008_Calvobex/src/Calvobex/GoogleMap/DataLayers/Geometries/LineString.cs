/*
 * Represents a single open line as one path of coordinates, tagged with the LineString kind. The
 * path is shared with callers through GetPath. Copying, clearing, equality and hashing all
 * delegate to the path object. Serialization writes the path's points as two-element
 * longitude-then-latitude arrays under a coordinates key.
 */
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    public class LineString : Geometry
    {
        private Path path;

        internal Path LinePath
        {
            get
            {
                return this.path;
            }
            private set
            {
                this.path= value;
            }
        }

        #region Constructors

        /// <summary>
        /// A null path is replaced by a new empty Path; a given path is stored by reference, not
        /// copied.
        /// </summary>
        public LineString(Path path)
            : base(EGeometryType.LineString)
        {
            Path linePath = path;
            if (path == null)
                linePath = new Path();
            LinePath = linePath;
        }

        #endregion Constructors

        #region Public Methods

        public Path GetPath()
        {
            return this.LinePath;
        }

        /// <summary>
        /// Wraps the result of Path.CopyTo in a new LineString; how deep the copy goes depends on
        /// Path.
        /// </summary>
        public LineString CopyTo()
        {
            return new LineString(LinePath.CopyTo());
        }

        public override void Clear()
        {
            this.LinePath.Clear();
        }

        public override Geometry CopyToGeometry()
        {
            return CopyTo();
        }

        /// <summary>
        /// Writes longitude before latitude for each point, the GeoJSON order, so a point at Lat
        /// 51.5, Lng -0.1 becomes [-0.1, 51.5]. Swapping the two would misplace every point for a
        /// reader of this output. An empty path yields an empty coordinates array.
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

                                object[] coordinates = new object[this.LinePath.LatLngs.Count];
                                for (i = 0; i < this.LinePath.LatLngs.Count; i++)
                                    coordinates[i] = new double[2] { this.LinePath.LatLngs[i].Lng, this.LinePath.LatLngs[i].Lat };

                                return coordinates;
                            }
                        )()    // IIFE
                    },
                };
        }

        public override bool Equals(object obj)
        {
            LineString other = obj as LineString;

            if (other == null) return false;
            if (!base.Equals(obj)) return false;

            return this.LinePath.Equals(other.LinePath);
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ this.LinePath.GetHashCode());
        }
        
        #endregion Public Methods
    }    
}
