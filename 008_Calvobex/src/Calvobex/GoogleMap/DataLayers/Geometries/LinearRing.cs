/*
 * Wraps one path as a ring that serves as a building block rather than a geometry: it does not
 * derive from Geometry and has no kind or dictionary form of its own. Equality and hashing depend
 * only on the path. The stored points are not closed here; MultiPolygon adds the closing point
 * when it serializes rings.
 */
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using System;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    public class LinearRing
    {
        private Path path;

        internal Path RingPath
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
        /// A null path becomes an empty Path; otherwise the caller's Path object is kept and
        /// shared.
        /// </summary>
        public LinearRing(Path path)
        {
            Path ringPath = path;
            if (path == null)
                ringPath = new Path();
            RingPath = ringPath;
        }

        #endregion Constructors

        #region Public Methods

        public Path GetPath()
        {
            return this.RingPath;
        }

        public LinearRing CopyTo()
        {
            return new LinearRing(this.RingPath.CopyTo());
        }

        /// <summary>
        /// Empties the shared path in place, so anyone holding it through GetPath sees it cleared.
        /// </summary>
        public void Clear()
        {
            this.RingPath.Clear();
        }

        public override bool Equals(object obj)
        {
            LinearRing other = obj as LinearRing;

            if (other == null)
                return false;

            return (this.RingPath.Equals(other.RingPath));
            
        }

        public override int GetHashCode()
        {
            return (this.RingPath.GetHashCode());
        }
        #endregion Public Methods
    }
}
