/*
 * Turns the geometries of a set of features into point handles, one feature per main vertex, each
 * carrying its source feature under the FEATURE key so a handle can be traced back. CreateVertices
 * replaces the whole content and enables the layer; Hide disables and empties it.
 */
using System.Collections.Generic;
using System.Linq;
using iSiMAN5.App.Extensions;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Styles;

namespace iSiMAN5.App.Controls.Map.Layers
{
    internal class VertexLayer : WritableLayer
    {
        #region Statics

        internal const string FEATURE = "Feature";

        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur.
        /// </summary>
        public VertexLayer()
        {
            // Handles are drawn at 0.7 scale and 0.7 opacity, and only at resolutions up to 15.
            Style = new SymbolStyle
            {
                SymbolScale = 0.7,
                MaxVisible = 15,
                Opacity = 0.7f
            };
        }

        #endregion

        #region Methodes

        public void CreateVertices(IEnumerable<IFeature> features)
        {
            Clear();
            var newFeatures = new List<IFeature>();
            foreach (var feature in features)
            {
                // Null features and point geometries yield no handles.
                if (feature == null || feature.Geometry is Point || feature.Geometry is MultiPoint)
                {
                    continue;
                }

                List<Point> vertices;
                switch (feature.Geometry)
                {
                    case Geometries.Circle circle:
                        // A circle gets just two handles: its center and the first point of its
                        // ring.
                        vertices = new List<Point> { circle.Center, circle.ExteriorRing.StartPoint };
                        break;
                    case Polygon _:
                        feature.Geometry.FixPolygon();
                        // SkipLast drops the final main vertex, so a closed ring whose last point
                        // repeats its first gets one handle per corner.
                        vertices = feature.Geometry.MainVertices().SkipLast(1).ToList();
                        break;
                    default:
                        vertices = feature.Geometry.MainVertices().ToList();
                        break;
                }

                foreach (var vertex in vertices)
                {
                    var vertexFeature = new Feature { Geometry = vertex };
                    vertexFeature[FEATURE] = feature;
                    newFeatures.Add(vertexFeature);
                }
            }

            AddRange(newFeatures);
            DataHasChanged();
            Enabled = true;
        }

        public void Hide()
        {
            Enabled = false;
            Clear();
        }

        #endregion
    }
}
