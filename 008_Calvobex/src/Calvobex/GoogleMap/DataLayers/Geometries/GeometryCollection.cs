/*
 * Holds an ordered list of child geometries of any kind and treats them as one geometry. Copying,
 * clearing, serialization and equality each recurse into the children. A copy clones each child
 * through its own CopyToGeometry, and Clear empties each child before emptying the list. The
 * dictionary form nests each child's dictionary under a geometries key. GetGeometries hands out
 * the live list, so edits made through it change this collection.
 */
using Calvobex.GoogleMap.DataLayers.Geometries;
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.GeoData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    public class GeometryCollection : Geometry
    {
        private const string geometriesKey = "geometries";
        private List<Geometry> geometries;

        internal List<Geometry> Geometries
        {
            get
            {
                return this.geometries;
            }
            private set
            {
                this.geometries= value;
            }
        }

        #region Constructors

        /// <summary>
        /// A null list becomes an empty one, so later members can iterate without null checks. A
        /// non-null list is kept by reference, not copied, so the caller still shares it.
        /// </summary>
        public GeometryCollection(List<Geometry> geometries)
                        : base(EGeometryType.GeometryCollection)
        {
            List<Geometry> items = geometries;
            if (geometries == null)
                items = new List<Geometry>();
            Geometries = items;
        }

        #endregion Constructors
        #region Public Methods

        public List<Geometry> GetGeometries()
        {
            return this.Geometries;
        }

        public GeometryCollection CopyTo()
        {
            return new GeometryCollection(GeometryListExtensions.DeepCopy(this.Geometries));
        }

        /// <summary>
        /// Clears each child first, which also empties those child objects for anyone else holding
        /// them. It then drops all children from this collection.
        /// </summary>
        public override void Clear()
        {
            using (var enumerator = this.Geometries.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Geometry geometry = enumerator.Current;
                    geometry.Clear();
                }
            }
            this.Geometries.Clear();
        }

        public override Geometry CopyToGeometry()
        {
            return CopyTo();
        }

        /// <summary>
        /// Produces the type plus a geometries array whose entries are the children's own
        /// dictionaries in list order; an empty collection yields an empty array. The inline
        /// delegate is invoked immediately so the array can be built inside the initializer.
        /// </summary>
        internal override object ToDictionary()
        {
            return new Dictionary<string, object>
            {
                    { "type", this.Type.ToString() },
                    { "geometries", 
                        new Func<object[]>    // IIFE
                        (
                            delegate() 
                            {  
                                int i;

                                object[] geometries = new object[this.Geometries.Count];
                                for (i = 0; i < this.Geometries.Count; i++)
                                    geometries[i] = this.Geometries[i].ToDictionary();

                                return geometries;
                            }
                        )()    // IIFE
                    },
                };
        }

        public override bool Equals(object obj)
        {
            GeometryCollection other = obj as GeometryCollection;

            if (other == null) return false;
            if (!base.Equals(obj)) return false;
            
            // Children must match pairwise and in order via their own Equals, so the same children
            // in a different order compare unequal.
            return this.Geometries.SequenceEqual(other.Geometries);
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ this.Geometries.ContentHashCode());
        }
        
        #endregion Public Methods
    }    
}
