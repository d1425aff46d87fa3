/*
 * Turns a drawing file into map features and answers map queries from an in-memory spatial index.
 * Every public query first checks whether the file has been loaded and, if not, loads it. Loading
 * reads the document, converts each visible entity into one or more features and inserts each one
 * into the tree under its bounding box. While inserting, it also joins those boxes into the
 * drawing's extent. View queries and the distinct-value listing both read from that tree. Block
 * inserts are expanded by converting the block's own entities recursively and then moving their
 * vertices into place.
 */

using iSiMAN5.App.Extensions;
using log4net;

using Mapsui.Geometries;
using Mapsui.Providers;
using Mapsui.Utilities;

using NetTopologySuite.Index.HPRtree;

using netDxf;

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace melreRex.App.Controls.Map.Providers.Dxf
{
    internal class DxfProvider : IProvider
    {
        private readonly string _path;

        private const string FIELD_TEXT = "Text";

        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set only after an existing file has been read and the tree built; while it stays false,
        /// every public call tries to load again.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Keyed by each feature's bounding box; it is filled first and built once at the end of
        /// loading, so inserts must all happen before the build.
        /// </summary>
        private HPRtree<IFeature> _features;

        /// <summary>
        /// Union of all feature bounding boxes; null until the first feature is joined, and it
        /// stays null for a drawing with no usable entities.
        /// </summary>
        private BoundingBox _extent;

        /// <summary>
        /// The only attribute every feature sets: the text for text entities and an empty string
        /// for all others.
        /// </summary>
        public List<string> DataColumns { get; } = new List<string> { FIELD_TEXT };

        public DxfProvider(string path)
        {
            _path = path;
        }

        public string CRS { get; set; }

        public BoundingBox GetExtents()
        {
            if (!_loaded)
                LoadFeatures();

            return _extent;
        }

        public IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution)
        {
            if (!_loaded)
                LoadFeatures();

            // The tree compares bounding boxes only, so a line whose box touches the view is
            // returned even if its geometry lies outside it.
            return _features.Query(box.ToEnvelope());
        }

        public List<string> GetUniqueFieldValues(string field)
        {
            if (!_loaded)
                LoadFeatures();

            // Queries the tree with the whole extent to reach every feature, then keeps each
            // distinct value once, in order of first appearance.
            var returnValue = new List<string>();
            if (_extent == null)
                return returnValue;
            foreach (var item in _features.Query(_extent.ToEnvelope()))
            {
                // A missing or null attribute counts as an empty string, so features without the
                // field collapse into a single "" entry.
                var value = item[field]?.ToString() ?? "";

                // Example: values "A", null, "A", "B" give the list ["A", "", "B"].
                if (!returnValue.Contains(value))
                    returnValue.Add(value);
            }

            return returnValue;
        }

        private void LoadFeatures()
        {
            // A fresh tree and a cleared extent mean a repeated load never mixes in features from
            // an earlier attempt.
            this._features = new NetTopologySuite.Index.HPRtree.HPRtree<IFeature>();
            _extent = null;

            if (File.Exists(_path))
            {
                var dxf = netDxf.DxfDocument.Load(_path);

                if (dxf != null)
                {
                    foreach (var item in GetFeatures(dxf))
                    {
                        // Example: a first box (0,0)-(1,1) joined with (2,-1)-(3,0) gives an
                        // extent of (0,-1)-(3,1).
                        if (_extent == null)
                            _extent = item.Geometry.BoundingBox;
                        else
                            _extent = _extent.Join(item.Geometry.BoundingBox);

                        _features.Insert(item.Geometry.BoundingBox.ToEnvelope(), item);
                    }
                }
                else
                    _log.Error("DXF file could not be loaded");

                // Runs even when the document is null, leaving a built but empty tree.
                this._features.Build();

                this._loaded = true;
            }
        }

        /// <summary>
        /// Gathers each entity collection in a fixed order; that order becomes the insertion order
        /// into the tree.
        /// </summary>
        private List<IFeature> GetFeatures(DxfDocument dxf)
        {
            var features = new List<IFeature>();

            features.AddRange(GetFeatures(dxf.MTexts));

            features.AddRange(GetFeatures(dxf.Texts));

            features.AddRange(GetFeatures(dxf.Points));

            features.AddRange(GetFeatures(dxf.Polylines));

            features.AddRange(GetFeatures(dxf.MLines));

            features.AddRange(GetFeatures(dxf.Lines));

            features.AddRange(GetFeatures(dxf.LwPolylines));

            features.AddRange(GetFeatures(dxf.PolyfaceMeshes));

            features.AddRange(GetFeatures(dxf.Meshes));

            features.AddRange(GetFeatures(dxf.Hatches));

            features.AddRange(GetFeatures(dxf.Circles));

            features.AddRange(GetFeatures(dxf.Arcs));

            features.AddRange(GetFeatures(dxf.Ellipses));

            features.AddRange(GetFeatures(dxf.Inserts));

            features.AddRange(GetFeatures(dxf.Solids));

            return features;
        }

        /// <summary>
        /// Picks a conversion by entity type, keeps only X and Y, and always sets the text field so
        /// every feature has the same column.
        /// </summary>
        private List<IFeature> GetFeatures(IEnumerable<netDxf.Entities.EntityObject> entities)
        {
            var ret = new List<IFeature>();

            foreach (var item in entities)
            {
                // Skips hidden entities, entities on hidden layers and entities on layers whose
                // transparency value is 100.
                if (item.IsVisible && item.Layer.IsVisible && item.Layer.Transparency.Value != 100)
                {
                    // Text entities become points at their insertion position and carry their
                    // string; these are the only features with a non-empty text value.
                    if (item is netDxf.Entities.MText mText && mText.Position is object)
                    {
                        var feature = new Feature
                        {
                            Geometry = new Point(mText.Position.X, mText.Position.Y)
                        };
                        feature[FIELD_TEXT] = mText.Value;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Text text && text.Position is object)
                    {
                        var feature = new Feature
                        {
                            Geometry = new Point(text.Position.X, text.Position.Y)
                        };
                        feature[FIELD_TEXT] = text.Value;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Point point && point.Position is object)
                    {
                        var feature = new Feature
                        {
                            Geometry = new Point(point.Position.X, point.Position.Y)
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Polyline polyline && polyline.Vertexes is object)
                    {
                        Geometry geometry = null;
                        // For closed polylines, the first vertex is appended if the last one
                        // differs, so the line ends where it starts.
                        if (polyline.IsClosed)
                        {
                            // Example: a closed square stored as 4 vertices becomes a 5-point line
                            // whose last point repeats the first.
                            var flat = new LineString(polyline.Vertexes.Select(x => new double[] { x.Position.X, x.Position.Y }));
                            if (!flat.IsClosed)
                                flat.Vertices.Add(new Point(flat.StartPoint.X, flat.StartPoint.Y));

                            geometry = flat;
                        }
                        else
                        {
                            // Open polylines keep their vertices as stored, with no closing
                            // segment.
                            geometry = new LineString(polyline.Vertexes.Select(x => new double[] { x.Position.X, x.Position.Y }));
                        }

                        var feature = new Feature
                        {
                            Geometry = geometry
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.MLine mLine && mLine.Vertexes is object)
                    {
                        // The vertices are joined in their stored order into a single line; the
                        // widths and styles of the multiline are not used.
                        var feature = new Feature
                        {
                            Geometry = new LineString(mLine.Vertexes.Select(x => new double[] { x.Position.X, x.Position.Y })),
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Line line && line.StartPoint is object && line.EndPoint is object)
                    {
                        var feature = new Feature
                        {
                            Geometry = new LineString(new double[][]
                            {
                                new double[] { line.StartPoint.X,  line.StartPoint.Y },
                                new double[] { line.EndPoint.X,  line.EndPoint.Y}
                            }),
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.LwPolyline lwPolyline && lwPolyline.Vertexes is object)
                    {
                        var feature = new Feature
                        {
                            Geometry = new LineString(lwPolyline.Vertexes.Select(x => new double[] { x.Position.X, x.Position.Y }))
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.PolyfaceMesh polyfaceMesh && polyfaceMesh.Vertexes is object)
                    {
                        // Polyface and mesh vertices are joined into one line in stored order, and
                        // the face lists are not consulted.
                        var feature = new Feature
                        {
                            Geometry = new LineString(polyfaceMesh.Vertexes.Select(x => new double[] { x.Position.X, x.Position.Y }))
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Mesh mesh && mesh.Vertexes is object)
                    {
                        var feature = new Feature
                        {
                            Geometry = new LineString(mesh.Vertexes.Select(x => new double[] { x.X, x.Y }))
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Hatch hatch && hatch.BoundaryPaths is object)
                    {
                        // Each boundary edge becomes a separate geometry; edge types other than
                        // polyline and line produce nothing.
                        var polylines = new List<Geometry>();
                        foreach (var boundaryPath in hatch.BoundaryPaths.SelectMany(x => x.Edges))
                        {
                            if (boundaryPath is netDxf.Entities.HatchBoundaryPath.Polyline boundaryPolyline)
                            {
                                if (boundaryPolyline.IsClosed)
                                {
                                    // A closed boundary polyline becomes a filled polygon, while
                                    // an open one becomes a line.
                                    polylines.Add(new Polygon(new LinearRing(boundaryPolyline.Vertexes.Select(x => new double[] { x.X, x.Y }))));
                                }
                                else
                                {
                                    polylines.Add(new LineString(boundaryPolyline.Vertexes.Select(x => new double[] { x.X, x.Y })));
                                }
                            }
                            else if (boundaryPath is netDxf.Entities.HatchBoundaryPath.Line boundaryLine)
                            {
                                polylines.Add(new LineString(new double[][] {
                                    new double[] { boundaryLine.Start.X, boundaryLine.Start.Y },
                                    new double[] { boundaryLine.End.X, boundaryLine.End.Y }
                                }));
                            }
                        }

                        // One feature per collected edge, so a hatch with three line edges adds
                        // three features.
                        polylines.ForEach(x =>
                        {
                            var feature = new Feature
                            {
                                Geometry = x
                            };
                            feature[FIELD_TEXT] = string.Empty;
                            ret.Add(feature);
                        });

                    }
                    else if (item is netDxf.Entities.Circle circle)
                    {
                        // The circle's outline comes from the ToCircle extension, which takes the
                        // center point and the radius, and it is stored as a line.
                        var polygon = new Point(circle.Center.X, circle.Center.Y);
                        var feature = new Feature
                        {
                            Geometry = new LineString(polygon.ToCircle(circle.Radius))
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Arc arc)
                    {
                        var polygon = new Point(arc.Center.X, arc.Center.Y);
                        var feature = new Feature
                        {
                            Geometry = new LineString(polygon.ToArc(arc.Radius, arc.StartAngle, arc.EndAngle))
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Ellipse ellipse)
                    {
                        var polygon = new Point(ellipse.Center.X, ellipse.Center.Y);
                        var feature = new Feature
                        {
                            Geometry = new LineString(polygon.ToCircle(ellipse.MajorAxis / 2))
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Solid solid)
                    {
                        // The corners are joined in the order 1, 2, 4, 3 in which the drawing
                        // fills them, and the ring ends on the first corner again.
                        var feature = new Feature
                        {
                            Geometry = new Polygon(new LinearRing(new[] { solid.FirstVertex, solid.SecondVertex, solid.FourthVertex, solid.ThirdVertex, solid.FirstVertex }.Select(x => new double[] { x.X, x.Y })))
                        };
                        feature[FIELD_TEXT] = string.Empty;
                        ret.Add(feature);
                    }
                    else if (item is netDxf.Entities.Insert insert)
                    {
                        // The block's entities go through this same method, so the visibility
                        // filter applies to them and nested inserts are expanded recursively.
                        var features = GetFeatures(insert.Block.Entities);
                        var origin = new Point(insert.Block.Origin.X, insert.Block.Origin.Y);

                        foreach (var feature in features)
                        {
                            // Scaling is applied before rotation and moving, so the angle acts on
                            // scaled block coordinates around the block origin.
                            foreach (var vertex in feature.Geometry.MainVertices())
                            {
                                vertex.X = origin.X + ((vertex.X - origin.X) * insert.Scale.X);
                                vertex.Y = origin.Y + ((vertex.Y - origin.Y) * insert.Scale.Y);
                                if (insert.Rotation != 0)
                                {
                                    // The angle is negated before the vertex is rotated about the
                                    // block origin, and the result is written back into the
                                    // vertex.
                                    var rotatedVertex = vertex.Rotate(-insert.Rotation, origin);
                                    vertex.X = rotatedVertex.X;
                                    vertex.Y = rotatedVertex.Y;
                                }
                                // Scales each vertex per axis about the block origin, rotates it,
                                // then shifts it to the insert position; example: vertex
                                // (3,4), origin (1,1), scale (2,2) and position (10,0) give
                                // (14,6).
                                vertex.X = (vertex.X - origin.X) + insert.Position.X;
                                vertex.Y = (vertex.Y - origin.Y) + insert.Position.Y;
                            }
                        }
                        // The transformed block features are added to the same list as ordinary
                        // entities, so each one is indexed under its moved bounding box.
                        ret.AddRange(features);
                    }
                }
            }

            return ret;
        }

    }
}
