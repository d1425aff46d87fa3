/*
 * Lets the user place, move and reshape map features for inventory items by turning raw mouse and
 * touch events on a map control into edits of their geometries. StartEdit subscribes to the
 * control's pointer and viewport events, and StopEdit unsubscribes them; the EditMode set between
 * the two calls decides what a press, drag or click does. Pointer handling goes from MouseDown,
 * which records the press and the vertex or feature under it, through MouseMove, which starts and
 * continues dragging, to MouseUp, which ends a drag or treats the release as a click. Finished
 * changes leave through EditFinished, or through AddFinished for bare positions. A dashed line and
 * a rotated label drawn over the map show distance and angle while a polygon is being drawn.
 */
using Caliburn.Micro;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.ViewModels.InventoryItem.Detail.Map;
using iSiMAN5.ViewModels;
using Mapsui.Geometries;
using Mapsui.Geometries.Utilities;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.UI;
using Mapsui.UI.Wpf;
using Mapsui.Widgets.Zoom;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = Mapsui.Geometries.Point;
using Polygon = Mapsui.Geometries.Polygon;

namespace iSiMAN5.App.Controls.Map.Editing
{
    /// <summary>
    /// Adds a hint line and a hint label to the map control's children when constructed, and leaves
    /// them there; they are only shown or hidden afterwards.
    /// </summary>
    internal class EditManager : IDisposable
    {
        /// <summary>
        /// The list holds the edited pairs plus one (Work, tag) pair for every tag of an edited
        /// tree; drawingPolygon is true while a polygon is still being drawn when the event fires.
        /// </summary>
        public delegate void EditFinishedEventHandler(List<(object item, IFeature feature)> editingItems, bool drawingPolygon);

        /// <summary>
        /// lonLat is converted from map coordinates with SmToWgs before it is reported; rightClick
        /// tells which button released.
        /// </summary>
        public delegate void AddFinishedEventHandler(Point lonLat, bool rightClick);

        /// <summary>
        /// Off means no handlers are attached; Add reports clicked positions; Edit moves and
        /// reshapes the selected features; Set places one item that has no feature yet.
        /// </summary>
        public enum EditModes
        {
            Off = 0,
            Add = 1,
            Edit = 2,
            Set = 3
        }

        /// <summary>
        /// Mouse and touch moves are passed through this aggregator rather than handled directly,
        /// and the move handlers run inside its callback.
        /// </summary>
        private readonly CalroNia.Wpf.Tools.EventAggregator _mouseMoveAggregator = new CalroNia.Wpf.Tools.EventAggregator(100);

        /// <summary>
        /// Null when the map has no ZoomInOutWidget; otherwise presses inside its envelope are
        /// ignored so zooming does not start an edit.
        /// </summary>
        private readonly ZoomInOutWidget _zoomBar;

        private BaseLayer _layer;

        private VertexLayer _vertexLayer;

        private MapControl _mapControl;

        private GisToolsViewModel _tools;

        /// <summary>
        /// Pairs of domain item and map feature; null in Add mode and after StopEdit, and in Set
        /// mode a single entry whose feature stays null until the first click places it.
        /// </summary>
        private List<(object item, IFeature feature)> _editingItems;

        /// <summary>
        /// Kept in screen coordinates, so IsClick can compare it with later pointer positions in
        /// pixels.
        /// </summary>
        private Point _mouseDownPosition;

        /// <summary>
        /// Kept in world coordinates; each drag step moves features by the difference from this
        /// point and then stores the new point here.
        /// </summary>
        private Point _lastMovedPosition;

        private (object item, IFeature feature)? _mouseDownItem;

        /// <summary>
        /// A feature from the vertex layer; its "Feature" field holds the feature whose geometry
        /// the vertex belongs to.
        /// </summary>
        private IFeature _mouseDownVertex;

        private bool _disposedValue = false;

        /// <summary>
        /// Non-null only while a polygon is being drawn; its ring ends with a copy of the first
        /// point, and each new corner is inserted just before that copy.
        /// </summary>
        private Polygon _drawingPolygon;

        private Line _drawHintLine;

        private Label _drawHintLabel;

        private bool _isWaitingForLocation;

        public EditModes EditMode { get; private set; } = EditModes.Off;

        public bool IsEditing => EditMode != EditModes.Off;

        /// <summary>
        /// WaitingForLocationChanged is raised only when the value actually changes.
        /// </summary>
        public bool IsWaitingForLocation
        {
            get
            {
                return _isWaitingForLocation;
            }
            private set
            {
                if (_isWaitingForLocation != value)
                {
                    _isWaitingForLocation = value;
                    OnWaitingForLocationChanged();
                }
            }
        }

        private MouseState MouseState { get; set; }

        /// <summary>
        /// InitHints needs the map control, so it runs after the fields are set; the hint controls
        /// start hidden.
        /// </summary>
        public EditManager(BaseLayer layer, VertexLayer vertexLayer, MapControl mapControl, GisToolsViewModel tools)
        {
            _layer = layer;
            _vertexLayer = vertexLayer;
            _mapControl = mapControl;
            _zoomBar = _mapControl.Map.Widgets.OfType<ZoomInOutWidget>().FirstOrDefault();
            _tools = tools;
            InitHints();
        }

        /// <summary>
        /// Handlers are attached only when leaving Off, so switching between modes with repeated
        /// calls never subscribes twice. Edit mode needs a non-null selectedItems because its
        /// features are read at once.
        /// </summary>
        public void StartEdit(EditModes mode, List<(object item, IFeature feature)> selectedItems)
        {
            if (mode == EditModes.Off)
            {
                throw new InvalidOperationException("Invalid edit operation");
            }
            if (EditMode == EditModes.Off)
            {
                _mapControl.MouseMove += MapControlMouseMove;
                _mapControl.MouseDown += MapControlMouseDown;
                _mapControl.MouseUp += MapControlMouseUp;
                _mapControl.TouchDown += MapControlTouchDown;
                _mapControl.TouchUp += MapControlTouchUp;
                _mapControl.TouchMove += MapControlTouchMove;
                _mapControl.Viewport.ViewportChanged += MapControlViewportChanged;
            }
            EditMode = mode;
            IsWaitingForLocation = true;
            _drawingPolygon = null;
            if (EditMode == EditModes.Edit)
            {
                _editingItems = selectedItems;
                _vertexLayer.CreateVertices(_editingItems.Select(x => x.feature));
            }
            else if (EditMode == EditModes.Set)
            {
                // Set mode keeps the list only for exactly one item without a feature; in any
                // other case _editingItems becomes null and Set-mode clicks do nothing until
                // UpdateEditingItems supplies a list.
                if (selectedItems != null && selectedItems.Count == 1 && selectedItems.First().feature == null)
                {
                    _editingItems = selectedItems;
                }
                else
                {
                    _editingItems = null;
                }
                HideHints();
                _vertexLayer.Hide();
            }
            else
            {
                _editingItems = null;
                HideHints();
                _vertexLayer.Hide();
            }
        }

        /// <summary>
        /// Does nothing when already Off; otherwise removes exactly the handlers StartEdit added
        /// and clears every piece of edit and pointer state.
        /// </summary>
        public void StopEdit()
        {
            if (IsEditing)
            {
                _mapControl.MouseMove -= MapControlMouseMove;
                _mapControl.MouseDown -= MapControlMouseDown;
                _mapControl.MouseUp -= MapControlMouseUp;
                _mapControl.TouchDown -= MapControlTouchDown;
                _mapControl.TouchUp -= MapControlTouchUp;
                _mapControl.TouchMove -= MapControlTouchMove;
                _mapControl.Viewport.ViewportChanged -= MapControlViewportChanged;
                EditMode = EditModes.Off;
                IsWaitingForLocation = false;
                _editingItems = null;
                _drawingPolygon = null;
                ResetMouseState();
                HideHints();
                _vertexLayer.Hide();
            }
        }

        /// <summary>
        /// Only acts in Set mode. When a drawing is in progress and a single item with polygon
        /// geometry comes back, drawing continues on that polygon, so later clicks extend it
        /// instead of the old one. editingItems must not be null.
        /// </summary>
        public void UpdateEditingItems(List<(object item, IFeature feature)> editingItems)
        {
            if (EditMode == EditModes.Set)
            {
                _editingItems = editingItems;
                _vertexLayer.CreateVertices(_editingItems.Select(x => x.feature));
                if (_drawingPolygon != null && editingItems.Count == 1)
                {
                    Polygon polygon = editingItems[0].feature.Geometry as Polygon;
                    if (polygon != null)
                    {
                        _drawingPolygon = polygon;
                    }
                }
            }
        }

        /// <summary>
        /// Simulates a left click at a WGS location: the point goes to map coordinates and then to
        /// screen, and the press is recorded at that same screen point. The release therefore lies
        /// 0 px from the press, IsClick passes, and MouseUp runs the normal click path.
        /// </summary>
        public void SetLocation(Point location)
        {
            if (IsEditing && IsWaitingForLocation)
            {
                Point position = Program.Transformation.WgsToSm(location);
                Point screen = _mapControl.Viewport.WorldToScreen(position);
                _mouseDownPosition = screen;
                MouseState = MouseState.Down;
                MouseUp(screen, MouseButton.Left);
            }
        }

        public event EditFinishedEventHandler EditFinished;

        /// <summary>
        /// Every edited feature gets its polygon fixed, its tags pulled back inside and its cached
        /// group area cleared before listeners see it. Null features are skipped by each step. On a
        /// right-click finish _drawingPolygon is cleared first, so that case reports false.
        /// </summary>
        private void OnEditFinished(List<(object item, IFeature feature)> editingItems)
        {
            editingItems.ForEach(delegate ((object item, IFeature feature) x)
            {
                x.feature?.Geometry.FixPolygon();
                EnsureTagsInside(x.feature);
            });
            ResetGroupArea(editingItems.Select(x => x.feature));
            List<(object item, IFeature feature)> editedItems = editingItems.ToList();
            // Collects every tag of each edited tree and pairs it with the tag's Work object, so
            // that listeners receive the tags as separately edited items.
            editedItems.AddRange(from x in editingItems.Where((x) => x.feature is TreeFeature ep && ep.Tags != null).Select((x) => (TreeFeature)x.feature).SelectMany((x) => x.Tags).Select((TagFeature x) => ((object)x.Work, (IFeature)x))
                          select x);
            this.EditFinished?.Invoke(editedItems, _drawingPolygon != null);
        }

        public event AddFinishedEventHandler AddFinished;

        private void OnAddFinished(Point lonLat, bool rightClick)
        {
            this.AddFinished?.Invoke(lonLat, rightClick);
        }

        public event EventHandler WaitingForLocationChanged;

        private void OnWaitingForLocationChanged()
        {
            // The event is raised with a null sender.
            this.WaitingForLocationChanged?.Invoke(null, new EventArgs());
        }

        private void MapControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left and right buttons start an edit press; other buttons leave the map's own
            // handling untouched.
            if (IsEditing && (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {
                MouseDown(e.GetPosition(_mapControl), e.ChangedButton);
            }
        }

        /// <summary>
        /// A touch counts as a left-button press.
        /// </summary>
        private void MapControlTouchDown(object sender, TouchEventArgs e)
        {
            if (!IsEditing)
            {
                return;
            }

            MouseDown(e.GetTouchPoint(_mapControl).Position, MouseButton.Left);
        }

        private void MapControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsEditing && (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {
                // The position is converted to a Mapsui point here, whereas MouseDown converts it
                // itself.
                MouseUp(e.GetPosition(_mapControl).ToMapsui(), e.ChangedButton);
            }
        }

        private void MapControlTouchUp(object sender, TouchEventArgs e)
        {
            if (!IsEditing)
            {
                return;
            }

            MouseUp(e.GetTouchPoint(_mapControl).Position.ToMapsui(), MouseButton.Left);
        }

        private void MapControlMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEditing)
            {
                return;
            }
            _mouseMoveAggregator.Run(delegate
            {
                // The button is taken as Right while the right button is held, and as Left in
                // every other case, including when no button is pressed.
                MouseMove(position: e.GetPosition(_mapControl), button: (e.RightButton == MouseButtonState.Pressed) ? MouseButton.Right : MouseButton.Left);
            });
        }

        private void MapControlTouchMove(object sender, TouchEventArgs e)
        {
            if (!IsEditing)
            {
                return;
            }
            _mouseMoveAggregator.Run(delegate
            {
                TouchPoint touchPoint = e.GetTouchPoint(_mapControl);
                MouseMove(touchPoint.Position, MouseButton.Left);
            });
        }

        /// <summary>
        /// A change of resolution moves the last vertex on screen, so the hint is redrawn from the
        /// current mouse position; Mouse.GetPosition needs the UI thread, hence the dispatch.
        /// </summary>
        private void MapControlViewportChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Resolution")
            {
                Execute.OnUIThread(delegate
                {
                    System.Windows.Point position = Mouse.GetPosition(_mapControl);
                    UpdateHints(position.ToMapsui());
                });
            }
        }

        /// <summary>
        /// Also releases the PanLock that MouseDown sets, so the map pans again after any press
        /// ends.
        /// </summary>
        private void ResetMouseState()
        {
            MouseState = MouseState.Default;
            _mouseDownPosition = null;
            _mouseDownItem = null;
            _mouseDownVertex = null;
            _lastMovedPosition = null;
            _mapControl.Map.PanLock = false;
        }

        /// <summary>
        /// True only after a recorded press, when the pointer moved less than the system drag
        /// distance on both axes. If both thresholds are 4, a move of 3 px right and 2 px down is
        /// still a click, and a move of 5 px right is not.
        /// </summary>
        private bool IsClick(Point screenPosition)
        {
            if (MouseState != MouseState.Down || _mouseDownPosition == null || screenPosition == null)
            {
                return false;
            }
            return Math.Abs(screenPosition.X - _mouseDownPosition.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(screenPosition.Y - _mouseDownPosition.Y) < SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>
        /// Handles a click in one of three ways: the first placement of a Set-mode item, adding a
        /// corner to the polygon being drawn, or moving all edited items to the clicked point.
        /// position is in screen coordinates.
        /// </summary>
        private void SetPosition(Point position)
        {
            Point point = _mapControl.Viewport.ScreenToWorld(position);
            if (_editingItems.Count == 1 && EditMode == EditModes.Set && _editingItems[0].feature == null)
            {
                if (_editingItems[0].item is InventoryItemTableDto inventoryItemTableDto)
                {
                    if (inventoryItemTableDto.IsSingle)
                    {
                        // A single tree becomes a point feature at the click, and that one click
                        // finishes the placement.
                        _editingItems[0] = (_editingItems[0].item, new TreeFeature(inventoryItemTableDto)
                        {
                            Geometry = point
                        });
                        return;
                    }
                    if (inventoryItemTableDto.IsGroup)
                    {
                        // A group starts as a ring of two equal points: the placed corner and the
                        // closing copy that later corners are inserted before.
                        _drawingPolygon = new Polygon(new LinearRing(new Point[2] { point, point.Clone() }));
                        _editingItems[0] = (_editingItems[0].item, new TreeFeature(inventoryItemTableDto)
                        {
                            Geometry = _drawingPolygon
                        });
                        ShowHints(position);
                        _vertexLayer.CreateVertices(_editingItems.Select(x => x.feature));
                        return;
                    }
                    // Items that are neither single nor group are not placed.
                    return;
                }
            }
            if (_drawingPolygon != null)
            {
                IList<Point> vertices = _drawingPolygon.MainVertices();
                // The new corner is adjusted by the tool locks relative to the last placed corner,
                // and also to the corner before it when there is one. For [A, A'] the reference is
                // A with no second point; after the insert the ring is [A, P, A'].
                point = _tools.ApplyLocks(vertices[vertices.Count - 2], point, (vertices.Count > 2) ? vertices[vertices.Count - 3] : null);
                vertices.Insert(vertices.Count - 1, point);
                _vertexLayer.CreateVertices(_editingItems.Select((x) => x.feature));
                UpdateHints(position);
            }
            else
            {
                (object item, IFeature feature) firstEditingItem = _editingItems.Where((x) => x.feature != null).FirstOrDefault();
                var item = firstEditingItem.item;
                var feature = firstEditingItem.Item2;
                if (item != null || feature != null)
                {
                    Point centroid = firstEditingItem.Item2.Geometry.BoundingBox.Centroid;
                    Point vector = point - centroid;
                    MoveEditingItems(vector);
                }
            }
        }

        /// <summary>
        /// Moves each feature by the same vector. A tree's tags that lie inside its geometry are
        /// moved too, and they are tested before the tree itself moves.
        /// </summary>
        private void MoveEditingItems(Point vector)
        {
            using (List<(object item, IFeature feature)>.Enumerator enumerator = _editingItems.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    if (item.feature == null)
                    {
                        continue;
                    }
                    if (item.feature is TreeFeature treeFeature && treeFeature.Tags != null)
                    {
                        treeFeature.Tags.ForEach(delegate (TagFeature x)
                        {
                            if (item.feature.Geometry.Contains((Point)x.Geometry))
                            {
                                x.Geometry.Move(vector);
                            }
                        });
                    }
                    // A tag feature is moved only if its new position would still lie inside its
                    // tree's geometry; otherwise it stays where it is.
                    if (item.feature is TagFeature tagFeature)
                    {
                        Point arg = ((Point)tagFeature.Geometry).Clone();
                        arg.Move(vector);
                        if (!tagFeature.TreeFeature.Geometry.Contains(arg))
                        {
                            continue;
                        }
                    }
                    item.feature.Geometry.Move(vector);
                }
            }
        }

        /// <summary>
        /// The first drag step is measured from the press point rather than from the first move
        /// event, so the feature does not lag behind the pointer by the click tolerance.
        /// </summary>
        private void StartDragging(Point position)
        {
            MouseState = MouseState.Dragging;
            _lastMovedPosition = _mapControl.Viewport.ScreenToWorld(_mouseDownPosition);
            DoDragging(position);
        }

        /// <summary>
        /// Each call converts the pointer to world coordinates and applies only the change since
        /// the previous call.
        /// </summary>
        private void DoDragging(Point position)
        {
            Point point = _mapControl.Viewport.ScreenToWorld(position);
            Point vector = point - _lastMovedPosition;
            _lastMovedPosition = point;
            if (_mouseDownVertex != null)
            {
                _mouseDownVertex.Geometry.Move(vector);
                // Dragging a polygon vertex keeps the owning feature's tags inside it. When the
                // dragged vertex is the ring's first point, the closing last point is moved by the
                // same vector so the ring stays closed.
                if (_mouseDownVertex["Feature"] is Feature { Geometry: Polygon geometry })
                {
                    EnsureTagsInside(_mouseDownVertex["Feature"] as Feature);
                    if (geometry.MainVertices().First() == _mouseDownVertex.Geometry)
                    {
                        geometry.MainVertices().Last().Move(vector);
                    }
                }
                ResetGroupArea(new Feature[1] { _mouseDownVertex["Feature"] as Feature });
                // Only the vertex layer is refreshed in this branch, while dragging whole features
                // refreshes the main layer.
                _vertexLayer.DataHasChanged();
            }
            else
            {
                MoveEditingItems(vector);
                ResetGroupArea(_editingItems.Select((x) => x.feature));
                _layer.DataHasChanged();
            }
        }

        /// <summary>
        /// Ignores presses on the zoom widget. In Edit mode with several items and the multi-move
        /// setting off, nothing can be pressed, so no drag or click happens. A vertex under the
        /// pointer takes precedence over a feature.
        /// </summary>
        private void MouseDown(System.Windows.Point position, MouseButton button)
        {
            Point point = position.ToMapsui();
            if (_zoomBar != null && _zoomBar.Envelope != null && _zoomBar.Envelope.Contains(point))
            {
                return;
            }
            if (EditMode == EditModes.Edit && !Program.Settings.MapMultiMove && _editingItems.Count > 1)
            {
                return;
            }
            MouseState = MouseState.Down;
            _mouseDownPosition = point;
            _mouseDownItem = null;
            _mouseDownVertex = null;
            // When nothing is hit, the press is still recorded as Down, so the release can act as
            // a click.
            MapInfo mapInfo = _mapControl.GetMapInfo(_mouseDownPosition);
            if (mapInfo == null)
            {
                return;
            }
            MapInfoRecord mapInfoRecord = mapInfo.MapInfoRecords.Where((x) => x.Layer == _vertexLayer).FirstOrDefault();
            if (mapInfoRecord != null && (button == MouseButton.Left || button == MouseButton.Right))
            {
                _mouseDownVertex = mapInfoRecord.Feature;
            }
            else if (EditMode == EditModes.Edit && mapInfo.Feature != null && _editingItems != null && _editingItems.Any((x) => x.feature == mapInfo.Feature) && mapInfo.Layer == _layer && button == MouseButton.Left)
            {
                _mouseDownItem = _editingItems?.Where((x) => x.feature == mapInfo.Feature)?.FirstOrDefault() ?? ((object item, IFeature feature)?)null;
            }
            if (button == MouseButton.Left && (_mouseDownItem.HasValue || _mouseDownVertex != null))
            {
                // Locking pan stops the map from scrolling while a vertex or feature is dragged;
                // ResetMouseState releases it.
                _mapControl.Map.PanLock = true;
            }
        }

        /// <summary>
        /// A drag's end reports an edit only in Edit mode. A release within the click tolerance is
        /// dispatched by button and mode. Mouse state is always reset at the end, whatever path was
        /// taken.
        /// </summary>
        private void MouseUp(Point mouseLocation, MouseButton button)
        {
            if (MouseState == MouseState.Dragging)
            {
                if (EditMode == EditModes.Edit)
                {
                    OnEditFinished(_editingItems);
                }
            }
            else if (IsClick(mouseLocation))
            {
                if (_mouseDownVertex != null && button == MouseButton.Right)
                {
                    // Removal needs more than four stored points: a square stored as four corners
                    // plus the closing copy can lose a vertex and become a triangle, while a
                    // triangle stored as four points cannot.
                    if (_mouseDownVertex["Feature"] is IFeature { Geometry: Polygon geometry } && geometry.MainVertices().Count > 4 && _vertexLayer.TryRemove(_mouseDownVertex))
                    {
                        geometry.RemoveVertex(_mouseDownVertex.Geometry as Point);
                        _layer.DataHasChanged();
                        OnEditFinished(_editingItems);
                        UpdateHints(mouseLocation);
                    }
                }
                else if (EditMode == EditModes.Edit)
                {
                    if (button == MouseButton.Right)
                    {
                        // A right click during drawing adds the clicked corner and then ends
                        // drawing; any other right click tries to insert a vertex on a nearby edge
                        // of an edited group.
                        if (_drawingPolygon != null)
                        {
                            SetPosition(mouseLocation);
                            _drawingPolygon = null;
                            HideHints();
                            OnEditFinished(_editingItems);
                        }
                        else if (TryInsertVertex(mouseLocation))
                        {
                            _layer.DataHasChanged();
                            _vertexLayer.CreateVertices(_editingItems.Select((x) => x.feature));
                            OnEditFinished(_editingItems);
                        }
                    }
                    else if (button == MouseButton.Left)
                    {
                        // When not drawing, this moves all edited items so that the first
                        // feature's bounding-box centre lands on the click.
                        SetPosition(mouseLocation);
                        OnEditFinished(_editingItems);
                    }
                }
                else if (EditMode == EditModes.Set)
                {
                    // Acts only for a single item that is still unplaced or still being drawn, so
                    // clicks after a single tree has been placed are ignored.
                    if (_editingItems != null && _editingItems.Count == 1 && (_editingItems.First().feature == null || _drawingPolygon != null))
                    {
                        if (button == MouseButton.Right)
                        {
                            if (_drawingPolygon != null)
                            {
                                SetPosition(mouseLocation);
                                _drawingPolygon = null;
                                HideHints();
                                OnEditFinished(_editingItems);
                            }
                            else if (TryInsertVertex(mouseLocation))
                            {
                                _layer.DataHasChanged();
                                _vertexLayer.CreateVertices(_editingItems.Select((x) => x.feature));
                                OnEditFinished(_editingItems);
                            }
                        }
                        else if (button == MouseButton.Left)
                        {
                            SetPosition(mouseLocation);
                            OnEditFinished(_editingItems);
                        }
                    }
                }
                else if (EditMode == EditModes.Add)
                {
                    // The release point goes from screen to world and then to WGS before it is
                    // reported.
                    Point p = _mapControl.Viewport.ScreenToWorld(mouseLocation);
                    p = Program.Transformation.SmToWgs(p);
                    OnAddFinished(p, button == MouseButton.Right);
                }
            }
            ResetMouseState();
        }

        /// <summary>
        /// Only the left button with a pressed vertex or feature can drag. The state changes from
        /// Down to Dragging once the pointer leaves the click tolerance. The hint is updated on
        /// every move.
        /// </summary>
        private void MouseMove(System.Windows.Point position, MouseButton button)
        {
            if (button == MouseButton.Left && (_mouseDownItem.HasValue || _mouseDownVertex != null))
            {
                Point point = position.ToMapsui();
                if (MouseState == MouseState.Dragging)
                {
                    DoDragging(point);
                }
                else if (MouseState == MouseState.Down && !IsClick(point))
                {
                    StartDragging(point);
                }
            }
            UpdateHints(position.ToMapsui());
        }

        private bool TryInsertVertex(Point screenPosition)
        {
            // Only group trees that are in view and are being edited are candidates for a new
            // vertex.
            List<Polygon> groupPolygons = (from x in _layer.GetFeaturesInView(_mapControl.Viewport.Extent, _mapControl.Viewport.Resolution).OfType<TreeFeature>().Where((TreeFeature x) => x.IsGroup && _editingItems.Any((y) => y.feature == x))
                                  select x.Geometry as Polygon).ToList();
            if (groupPolygons.Count > 0)
            {
                Point position = _mapControl.Viewport.ScreenToWorld(screenPosition);
                foreach (Polygon polygon in groupPolygons)
                {
                    IList<Point> points = polygon.MainVertices();
                    var (distance, segmentIndex) = Algorithms.GetDistanceAndSegmentIndex(position, points);
                    // The tolerance is 20 screen pixels in world units: at a resolution of 0.5
                    // units per pixel a click within 10 units of an edge counts. The first polygon
                    // that matches gets the vertex.
                    if (distance <= _mapControl.Viewport.Resolution * 20.0)
                    {
                        // Inserting after the segment's start index puts the new point between the
                        // segment's two endpoints.
                        points.Insert(segmentIndex + 1, position.Clone());
                        return true;
                    }
                }
            }
            return false;
        }

        private void ResetGroupArea(IEnumerable<IFeature> features)
        {
            foreach (IFeature feature in features)
            {
                // The group area is cleared whenever the shape may have changed, so no area from
                // the old shape is kept.
                if (feature is TreeFeature treeFeature && treeFeature.IsGroup)
                {
                    treeFeature.GroupArea = null;
                }
            }
        }

        private void InitHints()
        {
            // The line colour is copied from the settings once here and refreshed in ShowHints,
            // whereas the label's brush is bound to the settings and follows changes directly.
            _drawHintLine = new Line
            {
                Stroke = new SolidColorBrush(Program.Settings.MapTreeMarkersSelectedColor),
                StrokeThickness = 2.0,
                StrokeDashArray = new DoubleCollection() { 3.0 },
                Visibility = Visibility.Hidden
            };
            _mapControl.Children.Add(_drawHintLine);
            var binding = new System.Windows.Data.Binding("MapDrawingHintColor")
            {
                Source = Program.Settings
            };
            SolidColorBrush color = new SolidColorBrush();
            System.Windows.Data.BindingOperations.SetBinding(color, SolidColorBrush.ColorProperty, binding);
            _drawHintLabel = new Label
            {
                Visibility = Visibility.Hidden,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment= HorizontalAlignment.Left,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Foreground = color
            };
            _mapControl.Children.Add(_drawHintLabel);
        }

        private void ShowHints(Point screenEnd)
        {
            // The line gets a new brush only when the selected-marker colour has changed since it
            // was last set.
            if (_drawHintLine.Stroke is SolidColorBrush stroke && stroke.Color != Program.Settings.MapTreeMarkersSelectedColor)
            {
                _drawHintLine.Stroke = new SolidColorBrush(Program.Settings.MapTreeMarkersSelectedColor);
            }
            _drawHintLine.Visibility = Visibility.Visible;
            // Clearing the content keeps old text from showing before UpdateHints lays out the new
            // one.
            _drawHintLabel.Content = null;
            UpdateHints(screenEnd);
        }

        private void HideHints()
        {
            _drawHintLine.Visibility = Visibility.Hidden;
            _drawHintLabel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Draws from the last placed corner, which is the point before the closing copy, to the
        /// pointer position snapped by ApplyLocks. Nothing is drawn until the ring has that corner
        /// or while the hint is hidden.
        /// </summary>
        private void UpdateHints(Point screenEnd)
        {
            if (_drawHintLine.Visibility != Visibility.Visible || _drawingPolygon == null || screenEnd == null)
            {
                return;
            }
            Point start = null;
            IList<Point> points = _drawingPolygon.MainVertices();
            if (points.Count > 1)
            {
                start = points[points.Count - 2];
            }
            if (start == null)
            {
                return;
            }
            Point previous = null;
            if (points.Count > 2)
            {
                previous = points[points.Count - 3];
            }
            Point screenStart = _mapControl.Viewport.WorldToScreen(start);
            Point end = _mapControl.Viewport.ScreenToWorld(screenEnd);
            end = _tools.ApplyLocks(start, end, previous);
            screenEnd = _mapControl.Viewport.WorldToScreen(end);
            _drawHintLine.X1 = screenStart.X;
            _drawHintLine.Y1 = screenStart.Y;
            _drawHintLine.X2 = screenEnd.X;
            _drawHintLine.Y2 = screenEnd.Y;
            // The label is shown only when the line is longer than 2 px on screen.
            if (screenStart.Distance(screenEnd) > 2.0)
            {
                double angle = screenStart.GetAngle(screenEnd);
                // The angle is folded into −90..90 so the text is never upside down; for example,
                // 135 becomes −45 and −120 becomes 60.
                if (angle > 90.0)
                {
                    angle -= 180.0;
                }
                if (angle < -90.0)
                {
                    angle += 180.0;
                }
                Point midPoint = screenStart.GetMidPoint(screenEnd);
                // The text gives the world distance of the segment, followed by the angle at the
                // last corner between the previous corner and the pointer when there is a previous
                // corner.
                string text = start.GetDistance(end).ToDistanceString();
                if (previous != null)
                {
                    double cornerAngle = previous.GetAngle(start, end);
                    text = text + "/" + Math.Round(cornerAngle, 0) + "°";
                }
                _drawHintLabel.Content = text;
                // The layout is updated first so that ActualWidth and ActualHeight fit the new
                // text before the offsets are computed from them.
                _drawHintLabel.UpdateLayout();
                TransformGroup renderTransform = new TransformGroup();
                renderTransform.Children.Add(new TranslateTransform(0.0, (0.0 - _drawHintLabel.ActualHeight) / 2.0));
                // The label is rotated about its centre, set by RenderTransformOrigin, and then
                // moved so that it sits at the line's midpoint.
                renderTransform.Children.Add(new RotateTransform(angle));
                renderTransform.Children.Add(new TranslateTransform(midPoint.X - _drawHintLabel.ActualWidth / 2.0, midPoint.Y - _drawHintLabel.ActualHeight / 2.0));
                _drawHintLabel.RenderTransform = renderTransform;
                _drawHintLabel.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                _drawHintLabel.Visibility = Visibility.Visible;
            }
            else
            {
                _drawHintLabel.Visibility = Visibility.Hidden;
            }
        }

        private void EnsureTagsInside(IFeature feature)
        {
            if (feature is TreeFeature treeFeature && treeFeature.Tags != null && treeFeature.Geometry is Polygon polygon)
            {
                foreach (TagFeature tag in treeFeature.Tags)
                {
                    // A tag outside the polygon is moved to the polygon's closest point, and a
                    // clone is used so the tag does not share that point object with the polygon.
                    if (!polygon.Contains((Point)tag.Geometry))
                    {
                        tag.Geometry = polygon.GetClosestPoint(tag.Geometry as Point).Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Runs only once: stops any edit so the map handlers are detached, then drops the
        /// references to the layers, control and tools.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    StopEdit();
                    _layer = null;
                    _vertexLayer = null;
                    _mapControl = null;
                    _tools = null;
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
