/*
 * Lets the user draw, move and resize a screen-aligned rectangular selection on a Mapsui map, and
 * dims everything outside it. Mouse and touch handlers, attached only while active, feed one
 * down/move/up path. On press, the pointer's distance to the current quad picks a mode: Draw, Move
 * or Resize. Moves then change SelectedArea step by step, and release finishes the change and
 * resets the drag state. SelectedArea is kept in world coordinates. Every change converts it back
 * to screen space to place two overlay rectangles, then raises SelectionChanged. Viewport changes
 * re-place the overlay, but a rotation change clears the selection.
 */
using System.Collections.Generic;
using iSiMAN5.App.Extensions;
using Mapsui.Geometries;
using Mapsui.UI.Wpf;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Mapsui.Geometries.Utilities;
using Point = Mapsui.Geometries.Point;

namespace iSiMAN5.App.Controls.Map
{
   class RegionSelectionManager
    {
        public delegate void SelectionChangedEventHandler();

        /// <summary>
        /// Adding the background before the selection rectangle keeps the dashed border drawn above
        /// the dimming layer.
        /// </summary>
        private readonly MapControl _mapControl;
        private readonly Rectangle _selectionRectangle = CreateSelectionRectangle();
        private readonly Rectangle _backgroundRectangle = CreateBackgroundRectangle();
        private Mode _mode = Mode.None;
        /// <summary>
        /// World coordinates of the press. Null while no drag is in progress, which is how MouseUp
        /// and MouseMove tell whether a press came first.
        /// </summary>
        private Point _mouseDownPosition;
        /// <summary>
        /// World position from the previous move step, so each step applies only the delta since
        /// then.
        /// </summary>
        private Point _lastDragPosition;
        /// <summary>
        /// Vertex index grabbed for Resize, or the edge index for Move. Null when drawing.
        /// </summary>
        private int? _mouseDownSegment;
        
        public RegionSelectionManager(MapControl mapControl)
        {
            _mapControl = mapControl;
            _backgroundRectangle.Clip = _selectionRectangle.RenderedGeometry;
            _mapControl.Children.Add(_backgroundRectangle);
            _mapControl.Children.Add(_selectionRectangle);
            // Listens to the viewport for as long as this instance exists, even when inactive, so
            // the overlay follows pans and zooms.
            _mapControl.Viewport.ViewportChanged += MapControlViewportChanged;
        }

        public bool IsActive { get; private set; }
        public Quad SelectedArea { get; private set; }
        public event SelectionChangedEventHandler SelectionChanged;

        private void OnSelectionChanged()
        {
            SelectionChanged?.Invoke();
        }

        private void MapControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            MouseDown(e.GetPosition(_mapControl));
        }

        private void MapControlTouchDown(object sender, TouchEventArgs e)
        {
            MouseDown(e.GetTouchPoint(_mapControl).Position);
        }

        private void MapControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            MouseUp(e.GetPosition(_mapControl));
        }

        private void MapControlTouchUp(object sender, TouchEventArgs e)
        {
            MouseUp(e.GetTouchPoint(_mapControl).Position);
        }

        private void MapControlMouseMove(object sender, MouseEventArgs e)
        {
            MouseMove(e.GetPosition(_mapControl));
        }

        private void MapControlTouchMove(object sender, TouchEventArgs e)
        {
            MouseMove(e.GetTouchPoint(_mapControl).Position);
        }

        /// <summary>
        /// A rotation change wipes the selection. Any other viewport change moves the world corners
        /// to new screen positions, so the overlay is recomputed.
        /// </summary>
        private void MapControlViewportChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Rotation")
            {
                Clear();
            }
            else
            {
                UpdateRectangle();
            }
        }

        /// <summary>
        /// PanLock stops the map from panning on the same drags that draw or move the selection.
        /// </summary>
        public void Activate()
        {
            _mapControl.MouseDown += MapControlMouseDown;
            _mapControl.MouseUp += MapControlMouseUp;
            _mapControl.MouseMove += MapControlMouseMove;
            _mapControl.TouchDown += MapControlTouchDown;
            _mapControl.TouchUp += MapControlTouchUp;
            _mapControl.TouchMove += MapControlTouchMove;
            _mapControl.Map.PanLock = true;
            _mode = Mode.None;
            IsActive = true;
        }

        public void Deactivate()
        {
            _mapControl.MouseDown -= MapControlMouseDown;
            _mapControl.MouseUp -= MapControlMouseUp;
            _mapControl.MouseMove -= MapControlMouseMove;
            _mapControl.TouchDown -= MapControlTouchDown;
            _mapControl.TouchUp -= MapControlTouchUp;
            _mapControl.TouchMove -= MapControlTouchMove;
            _mapControl.Map.PanLock = false;
            _mode = Mode.None;
            SetCursor(null);
            IsActive = false;
        }

        /// <summary>
        /// Hides both overlays and raises SelectionChanged, so listeners also see the selection
        /// cleared.
        /// </summary>
        public void Clear()
        {
            SelectedArea = null;
            _selectionRectangle.Visibility = _backgroundRectangle.Visibility = Visibility.Hidden;
            OnSelectionChanged();
        }

        /// <summary>
        /// A hit near a vertex starts Resize, and a hit near an edge starts Move. Anywhere else
        /// starts Draw, including the quad's interior far from its edges, so pressing there begins
        /// a new rectangle.
        /// </summary>
        private void MouseDown(System.Windows.Point position)
        {
            if (!IsActive) return;
            var relativeMousePosition = GetRelativeMousePosition(position);
            if (relativeMousePosition != null)
            {
                _mode = relativeMousePosition.Value.insideQuad ? Mode.Move : Mode.Resize;
                _mouseDownSegment = relativeMousePosition.Value.segment;
            }
            else
            {
                _mode = Mode.Draw;
                _mouseDownSegment = null;
            }
            _mouseDownPosition = _lastDragPosition = _mapControl.Viewport.ScreenToWorld(position.X, position.Y);
        }

        /// <summary>
        /// Applies the last step of the drag, then resets the mode and all drag state, whether or
        /// not the manager is active.
        /// </summary>
        private void MouseUp(System.Windows.Point position)
        {
            if (IsActive && _mouseDownPosition != null)
            {
                var currentPosition = _mapControl.Viewport.ScreenToWorld(position.X, position.Y);
                if (_mode == Mode.Draw)
                {
                    SetSelectionArea(_mouseDownPosition, currentPosition);
                }
                else if (_mode == Mode.Move && _lastDragPosition != null)
                {
                    var vector = currentPosition - _lastDragPosition;
                    MoveSelectionArea(vector);
                }
                else if (_mode == Mode.Resize && _lastDragPosition != null && _mouseDownSegment != null)
                {
                    // Resize deltas are in screen pixels, because ResizeSelectionArea moves
                    // neighbours along screen X or Y only.
                    var vector = new Point(position.X, position.Y) - _mapControl.Viewport.WorldToScreen(_lastDragPosition);
                    ResizeSelectionArea(vector, _mouseDownSegment.Value);
                    // During a resize the dragged corner can pass its opposite corner. Rebuilding
                    // from TopLeft and BottomRight turns the quad back into a normal box.
                    CheckOrientation();
                }
            }
            _mode = Mode.None;
            _mouseDownSegment = null;
            _mouseDownPosition = null;
            _lastDragPosition = null;
        }

        private void MouseMove(System.Windows.Point position)
        {
            if (IsActive)
            {
                var currentPosition = _mapControl.Viewport.ScreenToWorld(position.X, position.Y);
                if (_mode == Mode.Draw && _mouseDownPosition != null)
                {
                    SetSelectionArea(_mouseDownPosition, currentPosition);
                }
                else if (_mode == Mode.Move && _lastDragPosition != null)
                {
                    var vector = currentPosition - _lastDragPosition;
                    // Advancing the reference before moving makes the next event add only its own
                    // increment, not the total since the press.
                    _lastDragPosition = currentPosition;
                    MoveSelectionArea(vector);
                }
                else if (_mode == Mode.Resize && _lastDragPosition != null && _mouseDownSegment != null)
                {
                    var vector = new Point(position.X, position.Y) - _mapControl.Viewport.WorldToScreen(_lastDragPosition);
                    _lastDragPosition = currentPosition;
                    ResizeSelectionArea(vector, _mouseDownSegment.Value);
                }
                else
                {
                    // No drag in progress, so only the hover cursor is updated.
                    SetCursor(position);
                }
            }
        }

        /// <summary>
        /// Converting to screen space first makes the box axis-aligned on screen. BoundingBox
        /// orders the two points, so dragging in any direction gives the same corners, which are
        /// then stored back in world units.
        /// </summary>
        private void SetSelectionArea(Point start, Point end)
        {
            var screenStart = _mapControl.Viewport.WorldToScreen(start);
            var screenEnd = _mapControl.Viewport.WorldToScreen(end);
            var boundingBox = new BoundingBox(screenStart, screenEnd);
            SelectedArea = new Quad(
                _mapControl.Viewport.ScreenToWorld(boundingBox.TopLeft),
                _mapControl.Viewport.ScreenToWorld(boundingBox.BottomLeft),
                _mapControl.Viewport.ScreenToWorld(boundingBox.BottomRight),
                _mapControl.Viewport.ScreenToWorld(boundingBox.TopRight));
            UpdateRectangle();
            OnSelectionChanged();
        }

        /// <summary>
        /// The vector is a world-space offset, so every vertex shifts by the same map distance.
        /// </summary>
        private void MoveSelectionArea(Point vector)
        {
            if (SelectedArea != null && vector != null)
            {
                SelectedArea.Vertices.ForEach(x => x.Move(vector));
                UpdateRectangle();
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Changes the grabbed vertex and its two neighbours, found by wrapping index
        /// segment-1..segment+1 around four vertices. The grabbed vertex takes the full screen
        /// delta. One neighbour takes only the Y part and the other only the X part. Example for
        /// segment 0 with delta (5,8): vertex 3 moves by (0,8), vertex 0 by (5,8) and vertex 1 by
        /// (5,0). For segment 1, vertex 0 gets (5,0) and vertex 2 gets (0,8). With Vertices in the
        /// order SetSelectionArea passes them, each neighbour stays on the edge it shares with the
        /// grabbed corner.
        /// </summary>
        private void ResizeSelectionArea(Point vector, int segment)
        {
            if (SelectedArea != null && vector != null)
            {
                var vertices = SelectedArea.Vertices.ToList();
                for (var index = segment - 1; index <= segment + 1; index++)
                {
                    var vertexIndex = GetSegmentIndex(vertices, index);
                    if (vertexIndex != null)
                    {
                        var screenVertex = _mapControl.Viewport.WorldToScreen(vertices[vertexIndex.Value]);
                        if (index == segment)
                        {
                            screenVertex.Move(vector);
                        }
                        else if ((index < segment && segment % 2 == 0) || (index > segment && segment % 2 == 1))
                        {
                            screenVertex.Move(new Point(0, vector.Y));
                        }
                        else
                        {
                            screenVertex.Move(new Point(vector.X, 0));
                        }
                        // Results go back into the existing vertex objects, so SelectedArea
                        // changes in place.
                        var worldVertex = _mapControl.Viewport.ScreenToWorld(screenVertex);
                        vertices[vertexIndex.Value].X = worldVertex.X;
                        vertices[vertexIndex.Value].Y = worldVertex.Y;
                    }
                }
                UpdateRectangle();
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Wraps an index onto 0..3, for example -1 to 3 and 4 to 0. Returns null unless there are
        /// exactly four vertices, so any other shape is left unchanged.
        /// </summary>
        private int? GetSegmentIndex(IList<Point> vertices, int segment)
        {
            if (vertices.Count == 4)
            {
                if (segment < 0) return segment + 4;
                if (segment >= 4) return segment - 4;
                return segment;
            }
            return null;
        }

        /// <summary>
        /// Screen corners are swapped into min/max order because the quad's TopLeft need not be on
        /// screen top-left after conversion. Anything 1 px wide or tall, or smaller, hides both
        /// overlays.
        /// </summary>
        private void UpdateRectangle()
        {
            if (SelectedArea != null)
            {
                var topLeft = _mapControl.Viewport.WorldToScreen(SelectedArea.TopLeft);
                var bottomRight = _mapControl.Viewport.WorldToScreen(SelectedArea.BottomRight);
                if (topLeft.X > bottomRight.X)
                {
                    var x = topLeft.X;
                    topLeft.X = bottomRight.X;
                    bottomRight.X = x;
                }
                if (topLeft.Y > bottomRight.Y)
                {
                    var y = topLeft.Y;
                    topLeft.Y = bottomRight.Y;
                    bottomRight.Y = y;
                }
                var width = bottomRight.X - topLeft.X;
                var height = bottomRight.Y - topLeft.Y;
                if (width > 1 && height > 1)
                {
                    // The border is 3 px thick, so the rectangle is 6 px larger and offset by 3 to
                    // draw the stroke just outside the area. Example: corners (100,50)-(300,150)
                    // give 206x106 at margin (97,47).
                    _selectionRectangle.Width = width + 6;
                    _selectionRectangle.Height = height + 6;
                    _selectionRectangle.Margin = new Thickness(topLeft.X - 3, topLeft.Y - 3, 0, 0);
                    _selectionRectangle.Visibility = _backgroundRectangle.Visibility = Visibility.Visible;
                    var outsideRectangle = new RectangleGeometry(new Rect(topLeft.X, topLeft.Y, width, height));
                    // The background fills the control. Excluding the selection box from it leaves
                    // only the outside dimmed.
                    _backgroundRectangle.Clip = new CombinedGeometry(GeometryCombineMode.Exclude, _backgroundRectangle.RenderedGeometry, outsideRectangle);
                    return;
                }
            }
            _selectionRectangle.Visibility = _backgroundRectangle.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Running the corners through SetSelectionArea rebuilds the quad as a screen-aligned box
        /// and raises SelectionChanged again.
        /// </summary>
        private void CheckOrientation()
        {
            if (SelectedArea != null)
                SetSelectionArea(SelectedArea.TopLeft, SelectedArea.BottomRight);
        }

        private void SetCursor(System.Windows.Point? position)
        {
            if (IsActive && position.HasValue)
            {
                var relativeMousePosition = GetRelativeMousePosition(position.Value);
                if (relativeMousePosition != null)
                {
                    if (relativeMousePosition.Value.insideQuad)
                    {
                        _mapControl.Cursor = Cursors.SizeAll;
                    }
                    else
                    {
                        // Vertex indices 1 and 3 show the NW-SE arrow, and 0 and 2 show the NE-SW
                        // one.
                        switch (relativeMousePosition.Value.segment)
                        {
                            case 1:
                            case 3:
                                _mapControl.Cursor = Cursors.SizeNWSE;
                                break;
                            default:
                                _mapControl.Cursor = Cursors.SizeNESW;
                                break;
                        }
                    }
                }
                else
                {
                    _mapControl.Cursor = Cursors.Cross;
                }
            }
            else
            {
                _mapControl.Cursor = null;
            }
        }

        /// <summary>
        /// Returns the nearest edge or vertex of the selection within 10 screen pixels. Resolution
        /// is in world units per pixel, so at 2 units/px the tolerance is 20 units. A vertex hit
        /// returns (vertex index, false) and an edge hit returns (edge index, true). Null means no
        /// selection or nothing close enough.
        /// </summary>
        private (int segment, bool insideQuad)? GetRelativeMousePosition(System.Windows.Point position)
        {
            if (SelectedArea != null)
            {
                var worldPosition = _mapControl.Viewport.ScreenToWorld(position.X, position.Y);
                var vertices = SelectedArea.Vertices.ToList();
                // Repeating the first vertex closes the ring, so the edge from vertex 3 back to
                // vertex 0 is tested too.
                vertices.Add(vertices.First());
                var (distance, segment) = Algorithms.GetDistanceAndSegmentIndex(worldPosition, vertices);
                if (distance <= _mapControl.Viewport.Resolution * 10)
                {
                    // vertex
                    if (Algorithms.Distance(worldPosition, vertices[segment]) <= _mapControl.Viewport.Resolution * 10)
                        return (segment, false);
                    // The end vertex of edge 3 is the repeated first vertex, so index 4 maps back
                    // to 0.
                    if (Algorithms.Distance(worldPosition, vertices[segment + 1]) <= _mapControl.Viewport.Resolution * 10)
                        return (segment >= 3 ? 0 : segment + 1, false);
                    // segment
                    return (segment, true);
                }
            }
            return default((int segment, bool insideQuad)?);
        }

        /// <summary>
        /// Top-left alignment lets UpdateRectangle place the rectangle purely through Margin. It
        /// stays hidden until a valid area exists.
        /// </summary>
        private static Rectangle CreateSelectionRectangle()
        {
            return new Rectangle
            {
                Stroke = new SolidColorBrush(Colors.Red),
                StrokeThickness = 3,
                RadiusX = 0.5,
                RadiusY = 0.5,
                StrokeDashArray = new DoubleCollection { 3 },
                Opacity = 0.7,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Visibility = Visibility.Hidden,
            };
        }

        /// <summary>
        /// Stretches over the whole map control. Only its clip decides which part stays visible.
        /// </summary>
        private static Rectangle CreateBackgroundRectangle()
        {
            return new Rectangle
            {
                Fill = new SolidColorBrush(Colors.Black),
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Visibility = Visibility.Hidden,
                Opacity = 0.3,
            };
        }

        /// <summary>
        /// Set on press and reset to None on release. It picks what each move event does.
        /// </summary>
        private enum Mode
        {
            None,
            Draw,
            Move,
            Resize
        }
    }
}
