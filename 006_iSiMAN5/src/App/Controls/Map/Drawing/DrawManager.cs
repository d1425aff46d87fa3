/*
 * Turns mouse and touch input on a Mapsui map control into drawing and editing of features held in
 * the tools view model's DrawingFeatures collection. Start hooks the control's input and viewport
 * events and Stop unhooks them. A press records its position and any vertex or selected feature
 * under it, a move drags that target or refreshes the hint, and a short release counts as a click
 * that adds, moves, inserts or removes vertices according to DrawMode. The shape being drawn stays
 * in _newFeature until finished, and DrawingFeatures is copied into the memory layer on every
 * collection change.
 */
using Mapsui.Geometries;
using Mapsui.Geometries.Utilities;
using Caliburn.Micro;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.Styles;
using Mapsui.Styles.Thematics;
using Mapsui.UI;
using Mapsui.UI.Wpf;
using Mapsui.Widgets.Zoom;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Controls.Map.Styles;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MPoint = Mapsui.Geometries.Point;
using WMouse = System.Windows.Input.Mouse;
using Circle = iSiMAN5.App.Controls.Map.Geometries.Circle;
using CalroNia.Wpf.Tools;
using CalroNia.Wpf.Extensions;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using LinearRing = Mapsui.Geometries.LinearRing;
using Polygon = Mapsui.Geometries.Polygon;
using Pen = Mapsui.Styles.Pen;
using Brush = Mapsui.Styles.Brush;
using EventAggregator = CalroNia.Wpf.Tools.EventAggregator;

namespace iSiMAN5.App.Controls.Map.Drawing
{
    /// <summary>
    /// Holds the drawing state for one map control. The constructor subscribes to the tools
    /// collection and to the Escape event whether or not Start is ever called, so Dispose is needed
    /// to unhook them.
    /// </summary>
    internal class DrawManager : IDisposable
    {
        /// <summary>
        /// Disabled is the mode left by Stop; Start never enters it and uses AddLine instead. Edit
        /// is the only mode in which selected features can be dragged, moved by a click or given
        /// new vertices.
        /// </summary>
        public enum DrawModes
        {
            Disabled,
            AddPoint,
            AddLine,
            AddPolyline,
            AddPolygon,
            AddCircle,
            Edit
        }

        /// <summary>
        /// First zoom widget on the map, or null; presses inside its envelope are ignored so that
        /// using the zoom buttons does not draw.
        /// </summary>
        private readonly ZoomInOutWidget _zoomBar;
        /// <summary>
        /// One-shot 100 ms timer: AutoReset is false, so each Start from UpdateSelection makes it
        /// fire once and clear _rightClickDisabled.
        /// </summary>
        private readonly System.Timers.Timer _rightClickTimer = new System.Timers.Timer(100) { AutoReset = false };

        /// <summary>
        /// Set by UpdateSelection so that the right-button release that changed the selection is
        /// not also taken as a drawing click. Cleared by the timer's Elapsed handler, which runs on
        /// a thread-pool thread because the timer has no synchronizing object.
        /// </summary>
        private bool _rightClickDisabled = false;
        /// <summary>
        /// Mouse and touch move handling is passed through this aggregator's Run method rather than
        /// called directly from the event handlers.
        /// </summary>
        private readonly EventAggregator _mouseMoveAggregator = new EventAggregator(100);

        private MemoryLayer _layer;
        private VertexLayer _vertexLayer;
        private MapControl _mapControl;
        private ViewModels.InventoryItem.Detail.Map.GisToolsViewModel _tools;
        /// <summary>
        /// Screen position of the current press; IsClick compares the release or move against it,
        /// and StartDragging uses it as the drag origin.
        /// </summary>
        private MPoint _mouseDownPosition;
        /// <summary>
        /// Selected feature pressed with the left button in Edit mode; while it is set, a drag
        /// moves every selected feature together.
        /// </summary>
        private DrawFeature _mouseDownItem;
        /// <summary>
        /// World position reached by the previous drag step; each step moves the target by the
        /// difference from it.
        /// </summary>
        private MPoint _lastMovedPosition;
        /// <summary>
        /// Vertex-layer feature under the press. Its "Feature" attribute holds the DrawFeature that
        /// the vertex belongs to.
        /// </summary>
        private IFeature _mouseDownVertex;
        /// <summary>
        /// Shape still being drawn, or null between shapes. Points never set it because a point is
        /// complete after one click.
        /// </summary>
        private DrawFeature _newFeature;
        /// <summary>
        /// Dashed WPF line from the last placed vertex to the cursor, placed over the map as a
        /// child of the map control.
        /// </summary>
        private Line _drawHintLine;
        private Line _segmentHiglightLine;
        private Label _drawHintLabel;

        /// <summary>
        /// Copy of the tools' SelectedDrawingFeatures taken by UpdateSelection; comparing against
        /// it detects when the selection really changed.
        /// </summary>
        private List<DrawFeature> _selectedItems = new List<DrawFeature>();

        /// <summary>
        /// True while ImportFeatures adds many features, so that the collection handler does not
        /// rebuild the layer after each one.
        /// </summary>
        private bool _suspendFeatureUpdate = false;

        public bool IsEnabled { get; private set; }
        public DrawModes DrawMode { get; private set; }
        /// <summary>
        /// When true, the theme style draws every feature with the normal style, whether it is
        /// selected or not.
        /// </summary>
        public bool IgnoreSelection { get; set; } = false;
        /// <summary>
        /// Default after a reset, Down after a press that did not land on the zoom widget, and
        /// Dragging once a held target has moved past the system drag distance.
        /// </summary>
        private MouseState MouseState { get; set; }

        public DrawManager(MemoryLayer layer, VertexLayer vertexLayer, MapControl mapControl, ViewModels.InventoryItem.Detail.Map.GisToolsViewModel tools)
        {
            _layer = layer;
            _vertexLayer = vertexLayer;
            _mapControl = mapControl;
            _tools = tools;
            _zoomBar = _mapControl.Map.Widgets.OfType<ZoomInOutWidget>().FirstOrDefault();
            // InitHints must run before UpdateLayerStyle, because UpdateLayerStyle sets the
            // strokes of the hint lines it creates.
            InitHints();
            _tools.DrawingFeatures.CollectionChanged += DrawingFeatures_CollectionChanged;
            _rightClickTimer.Elapsed += (o, e) => { _rightClickDisabled = false; };
            // Escape is taken from the tools view model's fourth-level parent and stays subscribed
            // until Dispose.
            _tools.Parent.Parent.Parent.Parent.Escape += EscapePressed;
            UpdateLayerStyle();
        }

        /// <summary>
        /// Each call adds the input handlers again, so calls are expected to alternate with Stop.
        /// The mouse state is reset so that a press from before Start is not taken for a click.
        /// </summary>
        public void Start(DrawModes mode)
        {
            IsEnabled = true;
            _mapControl.MouseMove += MapControlMouseMove;
            _mapControl.MouseDown += MapControlMouseDown;
            _mapControl.MouseUp += MapControlMouseUp;
            _mapControl.TouchDown += MapControlTouchDown;
            _mapControl.TouchUp += MapControlTouchUp;
            _mapControl.TouchMove += MapControlTouchMove;
            _mapControl.Viewport.ViewportChanged += MapControlViewportChanged;
            ResetMouseState();
            // SetMode acts only when the mode changes, so starting in the current mode keeps any
            // shape still in progress.
            SetMode(mode == DrawModes.Disabled ? DrawModes.AddLine : mode);
        }

        /// <summary>
        /// Does nothing when not enabled. DrawMode is set directly rather than through SetMode, so
        /// FinishDrawing is not called and a shape still in progress is left in DrawingFeatures as
        /// it stands.
        /// </summary>
        public void Stop()
        {
            if (IsEnabled)
            {
                IsEnabled = false;
                _tools.SelectedDrawingFeatures.Clear();
                _mapControl.MouseMove -= MapControlMouseMove;
                _mapControl.MouseDown -= MapControlMouseDown;
                _mapControl.MouseUp -= MapControlMouseUp;
                _mapControl.TouchDown -= MapControlTouchDown;
                _mapControl.TouchUp -= MapControlTouchUp;
                _mapControl.TouchMove -= MapControlTouchMove;
                _mapControl.Viewport.ViewportChanged -= MapControlViewportChanged;
                ResetMouseState();
                _vertexLayer.Hide();
                _newFeature = null;
                HideHints();
                DrawMode = DrawModes.Disabled;
            }
        }

        /// <summary>
        /// The current shape is finished while DrawMode still holds the old mode, because
        /// FinishDrawing uses that mode to choose the vertex-count check. Entering Edit shows the
        /// vertices of the current selection.
        /// </summary>
        public void SetMode(DrawModes mode)
        {
            if (DrawMode != mode)
            {
                FinishDrawing();
                DrawMode = mode;
                _newFeature = null;
                HideHints();
                _vertexLayer.Hide();
                if (DrawMode == DrawModes.Edit)
                    _vertexLayer.CreateVertices(_selectedItems);
            }
        }

        /// <summary>
        /// Rebuilds the layer style and the hint line strokes from Program.Settings; it needs to
        /// run again after those settings change. A stroke width of zero or less gives null pens
        /// for both the normal and the selected styles.
        /// </summary>
        public void UpdateLayerStyle()
        {
            StyleCollection styles = new StyleCollection();
            Pen normalPen = Program.Settings.MapDrawingStrokeWidth <= 0 ? null :
                new Pen
                {
                    Color = Program.Settings.MapDrawingStrokeColor.ToMapsui(Program.Settings.MapDrawingStrokeOpacity),
                    Width = Program.Settings.MapDrawingStrokeWidth,
                    PenStyle = Program.Settings.MapDrawingPenStyle
                };
            Pen selectedPen = Program.Settings.MapDrawingStrokeWidth <= 0 ? null :
                new Pen
                {
                    Color = Program.Settings.MapDrawingStrokeSelectedColor.ToMapsui(Program.Settings.MapDrawingStrokeOpacity),
                    Width = Program.Settings.MapDrawingStrokeWidth,
                    PenStyle = Program.Settings.MapDrawingPenStyle
                };
            Brush normalFill = new Brush
            {
                Color = Program.Settings.MapDrawingFillColor.ToMapsui(Program.Settings.MapDrawingFillOpacity),
                FillStyle = Program.Settings.MapDrawingFillStyle
            };
            Brush selectedFill = new Brush
            {
                Color = Program.Settings.MapDrawingFillSelectedColor.ToMapsui(Program.Settings.MapDrawingFillOpacity),
                FillStyle = Program.Settings.MapDrawingFillStyle
            };
            // The symbol size setting is divided by Mapsui's default symbol width to get a scale;
            // for example, a size of twice DefaultWidth gives a scale of 2.
            SymbolStyle pointStyle = new SymbolStyle { SymbolScale = Program.Settings.MapDrawingSymbolSize / SymbolStyle.DefaultWidth, Outline = normalPen, Fill = normalFill };
            SymbolStyle selectedPointStyle = new SymbolStyle { SymbolScale = Program.Settings.MapDrawingSymbolSize / SymbolStyle.DefaultWidth, Outline = selectedPen, Fill = selectedFill};
            VectorStyle vectorStyle = new VectorStyle { Line = normalPen, Outline = normalPen, Fill = normalFill };
            VectorStyle selectedVectorStyle = new VectorStyle { Line = selectedPen, Outline = selectedPen, Fill = selectedFill };
            // The theme style chooses per feature at render time, so a selection change needs only
            // DataHasChanged and not a new style. Every feature in this layer is cast to
            // DrawFeature here.
            styles.Add(new ThemeStyle(x =>
                {
                    DrawFeature item = (DrawFeature)x;
                    if (item.IsPoint)
                        return IgnoreSelection || !_tools.SelectedDrawingFeatures.Contains(item) ? pointStyle : selectedPointStyle;
                    else
                        return IgnoreSelection || !_tools.SelectedDrawingFeatures.Contains(item) ? vectorStyle : selectedVectorStyle;
                }));
            // The label shows Name when MapDrawingLabelField is 0 and Dimensions otherwise;
            // FeaturePropertyChanged refreshes the layer when the shown property changes. At most
            // 15 labels are set to be visible.
            if (Program.Settings.MapDrawingLabelEnabled)
                styles.Add(new RotatingLabelStyle
                {
                    LabelMethod = new Func<IFeature, string>(x => Program.Settings.MapDrawingLabelField == 0 ? ((DrawFeature)x).Name : ((DrawFeature)x).Dimensions),
                    ForeColor = Program.Settings.MapDrawingLabelColor.ToMapsui(Program.Settings.MapDrawingLabelOpacity),
                    BackColor = null,
                    Halo = new Pen(Program.Settings.MapDrawingLabelBorderColor.ToMapsui(Program.Settings.MapDrawingLabelOpacity), 1),
                    Font = new Font { FontFamily = "Arial", Size = Program.Settings.MapDrawingLabelFontSize },
                    HorizontalAlignment = GetLabelHorizontalAlignment(),
                    VerticalAlignment = GetLabelVerticalAlignment(),
                    Offset = GetLabelOffset(),
                    MaxVisible = 15
                });
            _layer.Style = styles;
            _layer.DataHasChanged();
            // The hint lines are WPF shapes outside Mapsui styling, so their brushes and
            // thicknesses are replaced here by hand.
            _drawHintLine.Stroke = new SolidColorBrush(Program.Settings.MapDrawingStrokeSelectedColor);
            _drawHintLine.StrokeThickness = Program.Settings.MapDrawingStrokeWidth;
            _segmentHiglightLine.Stroke = new SolidColorBrush(Program.Settings.MapDrawingHighlightedSegmentColor);
            _segmentHiglightLine.StrokeThickness = Program.Settings.MapDrawingStrokeWidth;
        }

        /// <summary>
        /// Acts only when the tools' selection differs from the stored copy according to
        /// ContentEquals. After a change the vertex markers are rebuilt in Edit mode, and right
        /// clicks are ignored until the 100 ms timer fires.
        /// </summary>
        public void UpdateSelection()
        {
            if (!_selectedItems.ContentEquals(_tools.SelectedDrawingFeatures))
            {
                _layer.DataHasChanged();
                _selectedItems = _tools.SelectedDrawingFeatures.ToList();
                if (DrawMode == DrawModes.Edit)
                    _vertexLayer.CreateVertices(_selectedItems);
                _rightClickDisabled = true;
                _rightClickTimer.Start();
            }
        }

        /// <summary>
        /// Converts the segment ends to screen pixels once; the overlay stays at those coordinates
        /// until it is called again or hidden.
        /// </summary>
        public void HighlightSegment(DrawSegment segment)
        {
            var startPoint = _mapControl.Viewport.WorldToScreen(segment.Start);
            var endPoint = _mapControl.Viewport.WorldToScreen(segment.End);
            _segmentHiglightLine.X1 = startPoint.X;
            _segmentHiglightLine.X2 = endPoint.X;
            _segmentHiglightLine.Y1 = startPoint.Y;
            _segmentHiglightLine.Y2 = endPoint.Y;
            _segmentHiglightLine.Visibility = Visibility.Visible;
        }

        public void HideSegmentHighlight()
        {
            if (_segmentHiglightLine.Visibility == Visibility.Visible)
                _segmentHiglightLine.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// DrawingFeatures is reversed because new features are inserted at index 0; the provider
        /// then receives the newest feature last. Only a MemoryProvider data source is updated.
        /// </summary>
        public void UpdateLayerFeatures()
        {
            if (_layer.DataSource is MemoryProvider provider)
            {
                provider.ReplaceFeatures(_tools.DrawingFeatures.Reverse());
                _layer.DataHasChanged();
            }
        }

        /// <summary>
        /// Features with an empty name get the default name for their geometry. The property
        /// handler is attached through PropertyChangedEventManager, as in CreateFeature, and the
        /// layer is rebuilt once after the loop instead of once per Add.
        /// </summary>
        public void ImportFeatures(List<DrawFeature> features)
        {
            _suspendFeatureUpdate = true;
            foreach (DrawFeature drawFeature in features)
            {
                if (string.IsNullOrEmpty(drawFeature.Name))
                    drawFeature.Name = GetDefaultFeatureName(drawFeature.Geometry);
                drawFeature.UpdateMeasures();
                PropertyChangedEventManager.AddHandler(drawFeature, FeaturePropertyChanged, string.Empty);
                _tools.DrawingFeatures.Add(drawFeature);
            }
            _suspendFeatureUpdate = false;
            UpdateLayerFeatures();
        }

        /// <summary>
        /// Removes the shape being drawn when it has too few vertices for the current mode: lines
        /// and polylines need 2, and polygons need 4 ring vertices. A circle with only its centre
        /// placed passes the check and is kept. In AddPoint and Edit modes nothing is done.
        /// </summary>
        public void FinishDrawing()
        {
            if (IsEnabled && DrawMode != DrawModes.AddPoint && DrawMode != DrawModes.Edit && _newFeature != null)
            {
                if (!IsValidGeometry(_newFeature, DrawMode))
                    _tools.DrawingFeatures.Remove(_newFeature);
                _newFeature = null;
                HideHints();
                _vertexLayer.Hide();
            }
        }

        #region Events
        void MapControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            // && binds tighter than ||, so this returns when not enabled or when the button is
            // neither left nor right.
            if (!IsEnabled || e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right)
                return;
            MouseDown(e.GetPosition(_mapControl), e.ChangedButton);
        }

        void MapControlTouchDown(object sender, TouchEventArgs e)
        {
            if (!IsEnabled)
                return;
            // A touch counts as a left-button press at the touch point, so dragging and adding
            // work the same as with a mouse.
            MouseDown(e.GetTouchPoint(_mapControl).Position, MouseButton.Left);
        }

        void MapControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled || e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right)
                return;
            MouseUp(e.GetPosition(_mapControl), e.ChangedButton);
        }

        void MapControlTouchUp(object sender, TouchEventArgs e)
        {
            if (!IsEnabled)
                return;
            MouseUp(e.GetTouchPoint(_mapControl).Position, MouseButton.Left);
        }

        private void MapControlMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEnabled)
                return;
            // A move with the right button held is reported as Right, so MouseMove only refreshes
            // the hint and does not drag.
            _mouseMoveAggregator.Run(() => MouseMove(e.GetPosition(_mapControl), e.RightButton == MouseButtonState.Pressed ? MouseButton.Right : MouseButton.Left));
        }

        void MapControlTouchMove(object sender, TouchEventArgs e)
        {
            if (!IsEnabled)
                return;
            _mouseMoveAggregator.Run(() => MouseMove(e.GetTouchPoint(_mapControl).Position, MouseButton.Left));
        }

        private void FeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Refreshes the layer only when labels are on and the changed property is the one
            // shown: Name for field 0, Dimensions for field 1.
            if (Program.Settings.MapDrawingLabelEnabled && (Program.Settings.MapDrawingLabelField == 0 && e.PropertyName == "Name" ||
                Program.Settings.MapDrawingLabelField == 1 && e.PropertyName == "Dimensions"))
                _layer.DataHasChanged();
        }

        private void MapControlViewportChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any pan or zoom clears the selected segment. On a resolution change the hint is
            // recomputed on the UI thread at the current mouse position, which is read there
            // because the event args carry no position.
            _tools.SelectedSegment = null;
            if (e.PropertyName == "Resolution")
            {
                Execute.OnUIThread(() => {
                    var screenPosition = WMouse.GetPosition(_mapControl);
                    UpdateHints(screenPosition.ToMapsui());
                });
            }
        }

        private void EscapePressed(object sender, EventArgs e)
        {
            if (IsEnabled)
            {
                // Escape ends a line, polyline or polygon still being drawn. In any other enabled
                // state, including a circle with only its centre placed or no shape in progress,
                // it clears every drawing feature.
                if (_newFeature != null && (DrawMode == DrawModes.AddLine || DrawMode == DrawModes.AddPolyline || DrawMode == DrawModes.AddPolygon))
                    FinishDrawing();
                else 
                    _tools.DrawingFeatures.Clear();
            }
        }

        private void DrawingFeatures_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!_suspendFeatureUpdate)
                UpdateLayerFeatures();
        }
        #endregion

        #region private Functions

        /// <summary>
        /// Runs after every release and on Start and Stop; it also releases the pan lock that
        /// MouseDown may have set.
        /// </summary>
        private void ResetMouseState()
        {
            MouseState = MouseState.Default;
            _mouseDownPosition = null;
            _mouseDownVertex = null;
            _lastMovedPosition = null;
            _mouseDownItem = null;
            _mapControl.Map.PanLock = false;
        }

        /// <summary>
        /// True only while pressed and when the pointer stayed inside the system drag thresholds on
        /// both axes. With a threshold of 4, a release 3 pixels right and 2 down is a click, and
        /// one 4 pixels right is not.
        /// </summary>
        private bool IsClick(MPoint screenPosition)
        {
            if (MouseState != MouseState.Down || _mouseDownPosition == null || screenPosition == null)
                return false;

            return (Math.Abs(screenPosition.X - _mouseDownPosition.X) < SystemParameters.MinimumHorizontalDragDistance) &&
                (Math.Abs(screenPosition.Y - _mouseDownPosition.Y) < SystemParameters.MinimumVerticalDragDistance);
        }

        /// <summary>
        /// A vertex hit takes priority over a feature hit. A feature counts only in Edit mode with
        /// the left button, when it is on the drawing layer and currently selected. A left press on
        /// either target locks map panning, so the drag moves the target and not the map.
        /// </summary>
        private void MouseDown(Point position, MouseButton button)
        {
            MPoint screenPosition = position.ToMapsui();
            // A press on the zoom widget leaves MouseState at Default, so its release is never
            // taken as a click.
            if (_zoomBar != null && _zoomBar.Envelope != null && _zoomBar.Envelope.Contains(screenPosition))
                return;
            MouseState = MouseState.Down;
            _mouseDownPosition = screenPosition;
            _mouseDownItem = null;
            _mouseDownVertex = null;
            MapInfo mapInfo = _mapControl.GetMapInfo(_mouseDownPosition);
            if (mapInfo != null)
            {
                // The vertex layer is searched in all hit records rather than only in
                // mapInfo.Feature, so a vertex is found even when another feature is reported on
                // top.
                MapInfoRecord mapInfoRecord = mapInfo.MapInfoRecords.Where(x => x.Layer == _vertexLayer).FirstOrDefault();
                if (mapInfoRecord != null && (button == MouseButton.Left || button == MouseButton.Right))
                    _mouseDownVertex = mapInfoRecord.Feature;
                else if (DrawMode == DrawModes.Edit && mapInfo.Feature != null && _selectedItems.Contains(mapInfo.Feature) && mapInfo.Layer == _layer && button == MouseButton.Left)
                    _mouseDownItem = mapInfo.Feature as DrawFeature;
                if (button == MouseButton.Left && (_mouseDownItem != null || _mouseDownVertex != null))
                    _mapControl.Map.PanLock = true;
            }
        }

        /// <summary>
        /// Only clicks act, and any release resets the mouse state afterwards. A right click on a
        /// vertex removes it. In Edit mode a right click inserts a vertex and a left click moves
        /// the selection. In drawing modes a left click adds a vertex, and a right click adds a
        /// last vertex and ends the shape.
        /// </summary>
        private void MouseUp(Point position, MouseButton button)
        {
            MPoint screenPosition = position.ToMapsui();
            if (IsClick(screenPosition))
            {
                // Right clicks are skipped during the 100 ms after a selection change.
                if (button != MouseButton.Right || !_rightClickDisabled)
                {
                    if (_mouseDownVertex != null && button == MouseButton.Right)
                    {
                        DrawFeature drawFeature = _mouseDownVertex["Feature"] as DrawFeature;
                        if (drawFeature != null && !drawFeature.IsPoint && !drawFeature.IsCircle)
                        {
                            // A line keeps at least 2 vertices, so a vertex is removed only when
                            // there are 3 or more. The vertex-layer removal is tried first, and
                            // the geometry changes only when that succeeds.
                            if (drawFeature.IsLine && ((LineString)drawFeature.Geometry).MainVertices().Count > 2 &&
                                _vertexLayer.TryRemove(_mouseDownVertex))
                            {
                                ((LineString)drawFeature.Geometry).RemoveVertex(_mouseDownVertex.Geometry as MPoint);
                                _layer.DataHasChanged();
                                drawFeature.UpdateMeasures();
                            }
                            else if (drawFeature.IsPolygon && ((Polygon)drawFeature.Geometry).MainVertices().Count > 4 &&
                                _vertexLayer.TryRemove(_mouseDownVertex))
                            {
                                ((Polygon)drawFeature.Geometry).RemoveVertex(_mouseDownVertex.Geometry as MPoint);
                                _layer.DataHasChanged();
                                drawFeature.UpdateMeasures();
                            }
                            // Refreshes the hint, because the removed vertex may have been the
                            // start of the segment being previewed.
                            UpdateHints(screenPosition);
                        }
                    }
                    else if (DrawMode == DrawModes.Edit)
                    {
                        if (button == MouseButton.Right)
                        {
                            if (TryInsertVertex(screenPosition))
                            {
                                _layer.DataHasChanged();
                                // Vertex markers are rebuilt so that the inserted vertex gets its
                                // own marker.
                                _vertexLayer.CreateVertices(_selectedItems);
                            }
                        }
                        else if (button == MouseButton.Left)
                            SetPosition(screenPosition);
                    }
                    else
                    {
                        // A left click adds a vertex to the current shape, or places a whole point
                        // in AddPoint mode.
                        if (button == MouseButton.Left)
                            AddFeature(screenPosition);
                        else if (button == MouseButton.Right && _newFeature != null)
                        {
                            AddFeature(screenPosition);
                            _newFeature = null;
                            HideHints();
                            _vertexLayer.Hide();
                        }
                    }
                }
            }
            ResetMouseState();
        }

        /// <summary>
        /// Drags only with the left button and a held target; the first move beyond the drag
        /// threshold switches to Dragging. The hint is refreshed on every move.
        /// </summary>
        private void MouseMove(Point position, MouseButton button)
        {
            if (button == MouseButton.Left)
            {
                if (_mouseDownItem != null || _mouseDownVertex != null)
                {
                    var screenPosition = position.ToMapsui();
                    if (MouseState == MouseState.Dragging)
                        DoDragging(screenPosition);
                    else if (MouseState == MouseState.Down && !IsClick(screenPosition))
                        StartDragging(screenPosition);
                }
            }
            UpdateHints(position.ToMapsui());
        }

        /// <summary>
        /// Each new shape is inserted at index 0 of DrawingFeatures and made the only selection;
        /// _navigateToSelectedDrawing is cleared before the selection is set.
        /// </summary>
        private void AddFeature(MPoint mousePosition)
        {
            MPoint worldPosition = _mapControl.Viewport.ScreenToWorld(mousePosition);
            if (DrawMode == DrawModes.AddPoint)
            {
                DrawFeature newFeature = CreateFeature(worldPosition);
                _tools.DrawingFeatures.Insert(0, newFeature);
                _tools.SelectedDrawingFeatures.Clear();
                _tools._navigateToSelectedDrawing = false;
                _tools.SelectedDrawingFeatures.Add(newFeature);
                return;
            }
            else if (DrawMode == DrawModes.AddLine || DrawMode == DrawModes.AddPolyline)
            {
                if (_newFeature == null)
                {
                    _newFeature = CreateFeature(new LineString(new MPoint[] { worldPosition }));
                    _tools.DrawingFeatures.Insert(0, _newFeature);
                    _tools.SelectedDrawingFeatures.Clear();
                    _tools._navigateToSelectedDrawing = false;
                    _tools.SelectedDrawingFeatures.Add(_newFeature);
                }
                else if (_newFeature.Geometry is LineString lineString)
                {
                    // The new vertex goes through ApplyLocks with the last vertex and, from the
                    // third vertex on, the one before it. UpdateHints uses the same arguments, so
                    // the vertex lands where the preview showed.
                    worldPosition = _tools.ApplyLocks(lineString.Vertices.Last(), worldPosition, lineString.Vertices.Count > 1 ? lineString.Vertices[lineString.Vertices.Count - 2] : null);
                    lineString.Vertices.Add(worldPosition);
                    // A line ends on its second vertex. A polyline continues until a right click,
                    // Escape or a mode change.
                    if (DrawMode == DrawModes.AddLine && lineString.Vertices.Count == 2)
                    {
                        _newFeature.UpdateMeasures();
                        _newFeature = null;
                        HideHints();
                        _vertexLayer.Hide();
                        return;
                    }
                    else
                        _layer.DataHasChanged();
                }
            }
            else if (DrawMode == DrawModes.AddCircle)
            {
                if (_newFeature == null)
                {
                    _newFeature = CreateFeature(new Circle(worldPosition));
                    _tools.DrawingFeatures.Insert(0, _newFeature);
                    _tools.SelectedDrawingFeatures.Clear();
                    _tools._navigateToSelectedDrawing = false;
                    _tools.SelectedDrawingFeatures.Add(_newFeature);
                }
                else if (_newFeature.Geometry is Circle circle)
                {
                    // The second click sets the radius to the distance from the centre to the
                    // locked point and ends the circle, so the code below is not reached.
                    worldPosition = _tools.ApplyLocks(circle.Center, worldPosition, null);
                    circle.Radius = circle.Center.Distance(worldPosition);
                    _newFeature.UpdateMeasures();
                    _newFeature = null;
                    HideHints();
                    _vertexLayer.Hide();
                    return;
                }
            }
            else if (_newFeature == null)
            {
                // A polygon starts as a closed ring of the click point and its clone. New corners
                // are inserted before the closing clone, so the ring stays closed: after clicks a,
                // b and c the ring is a, b, c, a'.
                _newFeature = CreateFeature(new Polygon(new LinearRing(new MPoint[] { worldPosition, worldPosition.Clone() })));
                _tools.DrawingFeatures.Insert(0, _newFeature);
                _tools.SelectedDrawingFeatures.Clear();
                _tools._navigateToSelectedDrawing = false;
                _tools.SelectedDrawingFeatures.Add(_newFeature);
            }
            else if (_newFeature.Geometry is Polygon polygon)
            {
                var vertices = polygon.MainVertices();
                // The last placed corner is at Count - 2, because Count - 1 holds the closing
                // vertex.
                worldPosition = _tools.ApplyLocks(vertices[vertices.Count - 2], worldPosition, vertices.Count > 2 ? vertices[vertices.Count - 3] : null);
                vertices.Insert(vertices.Count - 1, worldPosition);
                _layer.DataHasChanged();
            }
            // Reached after the first click of any shape except a point, and after later polyline
            // and polygon clicks. The markers of the shape in progress are shown and the hint
            // restarts from the new last vertex.
            _vertexLayer.CreateVertices(new List<IFeature> { _newFeature });
            ShowHints(mousePosition);
            _newFeature.UpdateMeasures();
        }

        /// <summary>
        /// The handler is attached through PropertyChangedEventManager with an empty property name,
        /// so every property change of the feature reaches FeaturePropertyChanged.
        /// </summary>
        private DrawFeature CreateFeature(IGeometry geometry)
        {
            DrawFeature item = new DrawFeature
            {
                Geometry = geometry,
                Name = GetDefaultFeatureName(geometry)
            };
            PropertyChangedEventManager.AddHandler(item, FeaturePropertyChanged, string.Empty);
            return item;
        }

        /// <summary>
        /// Names are localized for points, line strings and circles; any other geometry gets the
        /// polygon name.
        /// </summary>
        private string GetDefaultFeatureName(IGeometry geometry)
        {
            if (geometry is MPoint)
                return LocalizationHelper.GetLocalized("Point", true);
            if (geometry is LineString)
                return LocalizationHelper.GetLocalized("LineString", true);
            if (geometry is Circle)
                return LocalizationHelper.GetLocalized("Circle", true);
            return LocalizationHelper.GetLocalized("Polygon", true);
        }

        /// <summary>
        /// The drag starts from the press position rather than the current one, so the first step
        /// already covers the distance moved before the threshold was passed.
        /// </summary>
        private void StartDragging(MPoint position)
        {
            MouseState = MouseState.Dragging;
            _lastMovedPosition = _mapControl.Viewport.ScreenToWorld(_mouseDownPosition);
            DoDragging(position);
        }

        /// <summary>
        /// Each step moves the target by the world distance since the previous step. A held vertex
        /// is moved as a point, and the checks below compare it with the owning feature's points to
        /// decide what else changes.
        /// </summary>
        private void DoDragging(MPoint position)
        {
            MPoint worldPosition = _mapControl.Viewport.ScreenToWorld(position);
            MPoint shift = worldPosition - _lastMovedPosition;
            _lastMovedPosition = worldPosition;
            if (_mouseDownVertex != null)
            {
                _mouseDownVertex.Geometry.Move(shift);
                DrawFeature drawFeature = _mouseDownVertex["Feature"] as DrawFeature;
                if (drawFeature != null)
                {
                    if (drawFeature.IsCircle && drawFeature.Geometry is Circle circle)
                    {
                        // A dragged rim vertex sets a new radius from the ring's start point, and
                        // dragging the centre keeps the radius. ConstructCircle rebuilds the ring,
                        // so the markers are recreated and the held rim vertex is looked up again
                        // at the new start point.
                        if (_mouseDownVertex.Geometry != circle.Center)
                            circle.Radius = circle.Center.Distance(((LineString)circle.ExteriorRing).StartPoint);
                        circle.ConstructCircle();
                        _vertexLayer.CreateVertices(_selectedItems);
                        if (_mouseDownVertex.Geometry != circle.Center)
                            _mouseDownVertex = _vertexLayer.GetFeatures().FirstOrDefault(x => x.Geometry == ((LineString)circle.ExteriorRing).StartPoint);
                    }
                    else if (drawFeature.IsPolygon && drawFeature.Geometry.MainVertices().First() == _mouseDownVertex.Geometry)
                        drawFeature.Geometry.MainVertices().Last().Move(shift);
                    drawFeature.UpdateMeasures();
                }
                _vertexLayer.DataHasChanged();
            }
            else if(DrawMode == DrawModes.Edit)
            {
                // With no vertex held, a drag in Edit mode moves every selected feature by the
                // same shift.
                MoveEditingItems(shift);
                _layer.DataHasChanged();
            }
        }

        /// <summary>
        /// Applies one vector to each selected feature, updates its measures and rebuilds the
        /// vertex markers, so that the markers follow the moved shapes.
        /// </summary>
        private void MoveEditingItems(MPoint vector)
        {
            foreach (DrawFeature item in _selectedItems)
            {
                item.Geometry.Move(vector);
                item.UpdateMeasures();
            }
            _vertexLayer.CreateVertices(_selectedItems);
        }

        /// <summary>
        /// Maps the WPF alignment setting to Mapsui's; any value other than Left or Right, Stretch
        /// included, becomes Center.
        /// </summary>
        private LabelStyle.HorizontalAlignmentEnum GetLabelHorizontalAlignment()
        {
            switch (Program.Settings.MapDrawingLabelHorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    return LabelStyle.HorizontalAlignmentEnum.Left;
                case HorizontalAlignment.Right:
                    return LabelStyle.HorizontalAlignmentEnum.Right;
                default:
                    return LabelStyle.HorizontalAlignmentEnum.Center;
            }
        }

        private LabelStyle.VerticalAlignmentEnum GetLabelVerticalAlignment()
        {
            switch (Program.Settings.MapDrawingLabelVerticalAlignment)
            {
                case VerticalAlignment.Top:
                    return LabelStyle.VerticalAlignmentEnum.Top;
                case VerticalAlignment.Bottom:
                    return LabelStyle.VerticalAlignmentEnum.Bottom;
                default:
                    return LabelStyle.VerticalAlignmentEnum.Center;
            }
        }

        /// <summary>
        /// Moves the label by MapDrawingLabelDistance, with the sign taken from the alignment: a
        /// distance of 5 gives X = 5 for Left, -5 for Right and 0 when centred, and Y follows Top
        /// and Bottom the same way. A distance of zero or less gives a zero offset.
        /// </summary>
        private Offset GetLabelOffset()
        {
            Offset offset = new Offset();
            if (Program.Settings.MapDrawingLabelDistance > 0)
            {
                offset.X = Program.Settings.MapDrawingLabelHorizontalAlignment == HorizontalAlignment.Left ? Program.Settings.MapDrawingLabelDistance 
                    : Program.Settings.MapDrawingLabelHorizontalAlignment == HorizontalAlignment.Right ? -Program.Settings.MapDrawingLabelDistance : 0;
                offset.Y = Program.Settings.MapDrawingLabelVerticalAlignment == VerticalAlignment.Top ? Program.Settings.MapDrawingLabelDistance
                    : Program.Settings.MapDrawingLabelVerticalAlignment == VerticalAlignment.Bottom ? -Program.Settings.MapDrawingLabelDistance : 0;
            }
            return offset;
        }

        /// <summary>
        /// Creates the three overlays as hidden children of the map control. The label colour is
        /// bound to the MapDrawingHintColor setting and follows it, while the two lines get fixed
        /// brushes that UpdateLayerStyle replaces later.
        /// </summary>
        private void InitHints()
        {
            _drawHintLine = new Line
            {
                Stroke = new SolidColorBrush(Program.Settings.MapDrawingStrokeSelectedColor),
                StrokeThickness = Program.Settings.MapDrawingStrokeWidth,
                StrokeDashArray = new DoubleCollection { 3 },
                Visibility = Visibility.Hidden
            };
            _mapControl.Children.Add(_drawHintLine);
            SolidColorBrush scb = new SolidColorBrush();
            BindingOperations.SetBinding(scb, SolidColorBrush.ColorProperty, new Binding($"{nameof(Program.Settings.MapDrawingHintColor)}") { Source = Program.Settings });
            _drawHintLabel = new Label
            {
                Visibility = Visibility.Hidden,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                Foreground = scb
            };
            _mapControl.Children.Add(_drawHintLabel);
            _segmentHiglightLine = new Line
            {
                Stroke = new SolidColorBrush(Program.Settings.MapDrawingHighlightedSegmentColor),
                StrokeThickness = Program.Settings.MapDrawingStrokeWidth,
                StrokeDashArray = new DoubleCollection { 2 },
                Visibility = Visibility.Hidden
            };
            _mapControl.Children.Add(_segmentHiglightLine);
        }

        private void ShowHints(MPoint screenEnd)
        {
            // The line is made visible first, because UpdateHints does nothing while it is hidden.
            _drawHintLine.Visibility = Visibility.Visible;
            _drawHintLabel.Content = null;
            UpdateHints(screenEnd);
        }

        private void HideHints()
        {
            _drawHintLine.Visibility = Visibility.Hidden;
            _drawHintLabel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The start is the last placed vertex: the last one for lines, and Count - 2 for polygons
        /// because of the closing vertex. The end goes through the same ApplyLocks call as
        /// AddFeature, so the preview matches where the next click lands.
        /// </summary>
        private void UpdateHints(MPoint screenEnd)
        {
            if (_drawHintLine.Visibility == Visibility.Visible && _newFeature != null && screenEnd != null)
            {
                MPoint worldStart = null;
                MPoint worldEnd = _mapControl.Viewport.ScreenToWorld(screenEnd);
                var geometryVertices = _newFeature.Geometry.MainVertices();
                if (_newFeature.IsLine && geometryVertices.Count > 0)
                    worldStart = geometryVertices.Last();
                else if (_newFeature.IsPolygon && geometryVertices.Count > 1)
                    worldStart = geometryVertices[geometryVertices.Count - 2];
                if (worldStart != null)
                {
                    MPoint worldBefore = null;
                    if (_newFeature.IsLine && geometryVertices.Count > 1)
                        worldBefore = geometryVertices[geometryVertices.Count - 2];
                    else if (_newFeature.IsPolygon && geometryVertices.Count > 2)
                        worldBefore = geometryVertices[geometryVertices.Count - 3];
                    var screenStart = _mapControl.Viewport.WorldToScreen(worldStart);
                    worldEnd = _tools.ApplyLocks(worldStart, worldEnd, worldBefore);
                    screenEnd = _mapControl.Viewport.WorldToScreen(worldEnd);
                    _drawHintLine.X1 = screenStart.X;
                    _drawHintLine.Y1 = screenStart.Y;
                    _drawHintLine.X2 = screenEnd.X;
                    _drawHintLine.Y2 = screenEnd.Y;
                    // The label is shown only when the segment on screen is longer than 2 pixels.
                    if (screenStart.Distance(screenEnd) > 2)
                    {
                        double rotation = screenStart.GetAngle(screenEnd);
                        // The angle is folded into -90..90 so the text never reads upside down:
                        // 135 becomes -45, and -120 becomes 60.
                        if (rotation > 90)
                            rotation -= 180;
                        if (rotation < -90)
                            rotation += 180;
                        MPoint labelPosition = screenStart.GetMidPoint(screenEnd);
                        // The text is the segment length with 2 decimals; when there is a previous
                        // vertex, the angle at the start vertex is added in whole degrees after a
                        // slash.
                        string text = worldStart.GetDistance(worldEnd, CoordinateSystem.SPHERICAL_MERCATOR).ToDistanceString(2);
                        if (worldBefore != null)
                        {
                            double attAngle = worldBefore.GetAngle(worldStart, worldEnd);
                            text += $"/{Math.Round(attAngle, 0)}°";
                        }
                        _drawHintLabel.Content = text;
                        // UpdateLayout measures the new text, so ActualWidth and ActualHeight are
                        // current for the transforms below.
                        _drawHintLabel.UpdateLayout();
                        // Applied in order: a shift up by half the height, a rotation by the
                        // segment angle, and a move that centres the label on the segment's
                        // midpoint.
                        TransformGroup transform = new TransformGroup();
                        transform.Children.Add(new TranslateTransform(0, -_drawHintLabel.ActualHeight / 2));
                        transform.Children.Add(new RotateTransform(rotation));
                        transform.Children.Add(new TranslateTransform(labelPosition.X - _drawHintLabel.ActualWidth / 2, labelPosition.Y - _drawHintLabel.ActualHeight / 2));
                        _drawHintLabel.RenderTransform = transform;
                        _drawHintLabel.RenderTransformOrigin = new Point(0.5, 0.5);
                        _drawHintLabel.Visibility = Visibility.Visible;
                    }
                    else
                        _drawHintLabel.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Moves the whole selection by the shift that puts the first selected item's bounding-box
        /// centroid on the clicked point; with a centroid at (10, 10) and a click at (15, 12),
        /// every selected item moves by (5, 2).
        /// </summary>
        private void SetPosition(MPoint position)
        {
            MPoint worldPosition = _mapControl.Viewport.ScreenToWorld(position);
            DrawFeature item = _selectedItems.FirstOrDefault();
            if (item != null)
            {
                var cetroid = item.Geometry.BoundingBox.Centroid;
                MPoint shift = worldPosition - cetroid;
                MoveEditingItems(shift);
            }
        }

        /// <summary>
        /// Only selected lines and polygons in the current view are tried, in layer order, and only
        /// the first one within 20 pixels, that is resolution times 20 in world units, gets the
        /// vertex. The new vertex is inserted at index + 1, right after the vertex at the returned
        /// index.
        /// </summary>
        private bool TryInsertVertex(MPoint screenPosition)
        {
            List<DrawFeature> drawFeatures = _layer.GetFeaturesInView(_mapControl.Viewport.Extent, _mapControl.Viewport.Resolution).Cast<DrawFeature>()
                .Where(x => !x.IsPoint && !x.IsCircle && _selectedItems.Any(y => y == x)).ToList();
            if (drawFeatures.Count > 0)
            {
                MPoint worldPosition = _mapControl.Viewport.ScreenToWorld(screenPosition);
                foreach (var feature in drawFeatures)
                {
                    IList<MPoint> vertices = feature.Geometry.MainVertices();
                    var (distance, index) = Algorithms.GetDistanceAndSegmentIndex(worldPosition, vertices);
                    if (distance <= _mapControl.Viewport.Resolution * 20)
                    {
                        vertices.Insert(index + 1, worldPosition.Clone());
                        feature.UpdateMeasures();
                        return true;
                    }
                }
            }
            return false;
        }

        private bool IsValidGeometry(DrawFeature feature, DrawModes mode)
        {
            // When the feature or its geometry is null, the count is null and the lifted <
            // comparison is false, so the feature counts as valid. Circles and points always pass.
            if ((mode == DrawModes.AddLine || mode == DrawModes.AddPolyline) && feature?.Geometry?.MainVertices()?.Count < 2)
                return false;
            if (mode == DrawModes.AddPolygon && feature?.Geometry?.MainVertices()?.Count < 4)
                return false;
            return true;
        }
        #endregion
        #region IDisposable

        #region IDisposable Support
        private bool _disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Stops drawing, disposes the timer and unhooks the events subscribed in the constructor
        /// before dropping the references. The flag makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    Stop();
                    _rightClickTimer.Dispose();
                    _tools.DrawingFeatures.CollectionChanged -= DrawingFeatures_CollectionChanged;
                    _tools.Parent.Parent.Parent.Parent.Escape -= EscapePressed;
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
            Dispose(true);
        }
        #endregion

        #endregion
    }
}
