/*
 * Defines the base for every geometry shape. It fixes a kind at construction and requires each
 * subclass to supply clearing, copying and conversion to a tree of plain objects. Subclass
 * equality builds on the base check, which compares only the kind, so geometries of different
 * kinds never compare equal. The key constants match the literal keys that subclasses write.
 */
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using System;

namespace Calvobex.GoogleMap.DataLayers.Geometries
{
    public abstract class Geometry
    {
        #region Fields

        internal const string typeKey = "type";
        internal const string coordinatesKey = "coordinates";

        private EGeometryType type;

        #endregion Fields

        #region Public Methods
        
        public abstract void Clear();

        public abstract Geometry CopyToGeometry();

        /// <summary>
        /// Returns a tree of dictionaries, arrays and doubles; GeometryCollection calls it
        /// recursively on its children to nest their output.
        /// </summary>
        internal abstract object ToDictionary();

        #endregion Public Methods

        #region Public Properties

        public EGeometryType Type
        {
            get 
            {
                return this.type; 
            }
            private set
            {
                this.type= value;
            }
        }

        #endregion Public Properties

        #region Constructors

        protected Geometry(EGeometryType type)
        {
            this.Type = type;
        }
        
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Compares only Type; subclasses call this and then add their own content checks.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Geometry;

            if (other == null)
                return false;

            return (this.Type == other.Type);
        }

        public override int GetHashCode()
        {
            return this.Type.GetHashCode();
        }

        #endregion Public Methods
    }
}
