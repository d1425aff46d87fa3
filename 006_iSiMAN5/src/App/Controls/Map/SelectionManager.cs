/*
 * Turns mouse and touch input on a Mapsui map control into feature selections from a fixed set of
 * layers. Touch goes through the same press and release logic as the left mouse button. A press
 * records its position and button. Dragging with the right button shows a translucent rectangle,
 * and releasing it reports every feature inside. A release that stayed within the system drag
 * distance instead reports the single top feature under the press point. Results leave through
 * SelectionFinished, and all press state is cleared on every release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Extensions;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.UI;
using Mapsui.UI.Wpf;
using Mapsui.Widgets.Zoom;

namespace iSiMAN5.App.Controls.Map
{
    internal class SelectionManager
    {
        /// <summary>
        /// Orders the hit features so that, after the descending sort, the first one is the feature
        /// reported for a click.
        /// </summary>
        private static readonly IComparer<IFeature> _featureComparer = new FeatureComparer();

        private readonly List<BaseLayer> _selectionLayers;
        private readonly MapControl _mapControl;
        private readonly ZoomInOutWidget _zoomInOutWidget;
        /// <summary>
        /// Added once to the map control's children; it stays collapsed except while a right-button
        /// drag is in progress.
        /// </summary>
        private readonly Rectangle _selectionRectangle = CreateSelectionRectangle();

        /// <summary>
        /// MouseDown sets this press state and the end of MouseUp always resets it. _mouseDragging
        /// latches once the pointer leaves the click tolerance.
        /// </summary>
        private bool _mouseDown;
        private MouseButton? _mouseDownButton;
        private System.Windows.Point? _mouseDownPosition;
        private bool _mouseDragging;
        /// <summary>
        /// Time of the previous release in Unix milliseconds, compared with the system double-click
        /// time to flag repeated clicks.
        /// </summary>
        private long _mouseUpTimestamp;

        /// <summary>
        /// When false, presses are not recorded and releases select nothing, but releases still
        /// clear state and update _mouseUpTimestamp.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public SelectionManager(List<BaseLayer> selectionLayers, MapControl mapControl)
        {
            _selectionLayers = selectionLayers;
            _mapControl = mapControl;
            _mapControl.Children.Add(_selectionRectangle);

            _mapControl.MouseDown += MapControlMouseDown;
            _mapControl.MouseUp += MapControlMouseUp;
            _mapControl.MouseMove += MapControlMouseMove;
            _mapControl.TouchDown += MapControlTouchDown;
            _mapControl.TouchUp += MapControlTouchUp;

            // Null when the map has no zoom widget, in which case IsIgnored never ignores a press.
            _zoomInOutWidget = mapControl.Map.Widgets.OfType<ZoomInOutWidget>().FirstOrDefault();
        }

        /// <summary>
        /// When true, left presses and touches, which map to the left button, are not recorded, so
        /// only the right button can select.
        /// </summary>
        public bool RightButtonOnly { get; set; }

        /// <summary>
        /// single is true for a click and false for a rectangle. rightButton is always true for a
        /// rectangle. multiple is true only for a click released within the double-click time of
        /// the previous release.
        /// </summary>
        public delegate void SelectionFinishedEventHandler(List<IFeature> selectedFeatures, bool single,
            bool rightButton, bool multiple);

        public event SelectionFinishedEventHandler SelectionFinished;

        private void OnSelectionFinished(List<IFeature> selectedFeatures, bool single, bool rightButton,
            bool multiple)
        {
            SelectionFinished?.Invoke(selectedFeatures, single: single, rightButton: rightButton, multiple: multiple);
        }

        private void MapControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            MouseDown(position: e.GetPosition(_mapControl), button: e.ChangedButton);
        }

        private void MapControlTouchDown(object sender, TouchEventArgs e)
        {
            // Touch has no button, so it is treated as a left press and is dropped when
            // RightButtonOnly is set.
            MouseDown(position: e.GetTouchPoint(_mapControl).Position, button: MouseButton.Left);
        }

        private void MapControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            MouseUp(position: e.GetPosition(_mapControl), button: e.ChangedButton);
        }

        private void MapControlTouchUp(object sender, TouchEventArgs e)
        {
            MouseUp(position: e.GetTouchPoint(_mapControl).Position, button: MouseButton.Left);
        }

        private void MapControlMouseMove(object sender, MouseEventArgs e)
        {
            // Only a recorded right-button press draws a rectangle; moves after a left press do
            // nothing here.
            if (IsEnabled && _mouseDown && _mouseDownButton == MouseButton.Right && _mouseDownPosition != null)
            {
                // Moves while the right button is up leave the rectangle unchanged.
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    System.Windows.Point oldPosition = _mouseDownPosition.Value;
                    System.Windows.Point newPosition = e.GetPosition(_mapControl);
                    // Once the pointer has left the click tolerance, dragging stays on even if the
                    // pointer comes back near the start.
                    if (_mouseDragging || !IsClick(screenPosition: newPosition))
                    {
                        _mouseDragging = true;
                        // Points are value copies, so the swap normalises corners without touching
                        // _mouseDownPosition. For example, a press at (100,50) and a move to
                        // (40,80) give margin (40,50), width 60 and height 30, keeping Width and
                        // Height non-negative as WPF requires.
                        if (oldPosition.X > newPosition.X)
                        {
                            double h = oldPosition.X;
                            oldPosition.X = newPosition.X;
                            newPosition.X = h;
                        }

                        if (oldPosition.Y > newPosition.Y)
                        {
                            double h = oldPosition.Y;
                            oldPosition.Y = newPosition.Y;
                            newPosition.Y = h;
                        }

                        _selectionRectangle.Width = newPosition.X - oldPosition.X;
                        _selectionRectangle.Height = newPosition.Y - oldPosition.Y;
                        // With the top-left alignment from CreateSelectionRectangle, the left and
                        // top margin put the rectangle's corner at that control position.
                        _selectionRectangle.Margin = new Thickness(left: oldPosition.X, top: oldPosition.Y, right: 0,
                            bottom: 0);
                        _selectionRectangle.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void MouseDown(System.Windows.Point position, MouseButton button)
        {
            // Presses on or near the zoom buttons are not recorded, so their release selects
            // nothing.
            if (!IsEnabled || IsIgnored(screenPosition: position))
            {
                return;
            }

            // Middle and extra buttons are never recorded.
            if (button == MouseButton.Right || (button == MouseButton.Left && !RightButtonOnly))
            {
                _mouseDown = true;
                _mouseDownButton = button;
                _mouseDownPosition = position;
            }
        }

        private void MouseUp(System.Windows.Point position, MouseButton button)
        {
            // Taken before any branch so that every release stores its time, including releases
            // that select nothing.
            long ticks = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            if (IsEnabled && _mouseDownPosition != null)
            {
                // The rectangle path needs both a drag started by a right press and a right-button
                // release.
                if (_mouseDragging && button == MouseButton.Right)
                {
                    _selectionRectangle.Visibility = Visibility.Collapsed;

                    // The press and release screen points become the world corners of the
                    // selection extent.
                    Mapsui.Geometries.Point start = _mapControl.Viewport.ScreenToWorld(x: _mouseDownPosition.Value.X,
                        y: _mouseDownPosition.Value.Y);
                    Mapsui.Geometries.Point end = _mapControl.Viewport.ScreenToWorld(x: position.X, y: position.Y);
                    BoundingBox extent = new(min: start, max: end);

                    // loop through all visible features
                    IEnumerable<IFeature> layers = _selectionLayers
                        .Select(x => x.GetFeaturesInView(viewport: _mapControl.Viewport.Extent,
                            resolution: _mapControl.Viewport.Resolution)).SelectMany(x => x);

                    // The layer query above runs lazily in this loop, asking each selection layer
                    // for its features in the current viewport extent at the current resolution.
                    List<IFeature> features = [];
                    foreach (IFeature feature in layers)
                    {
                        // A feature counts when its bounding box lies wholly inside the extent, or
                        // when the boxes overlap and the exact geometry also intersects; the
                        // cheaper box tests run first.
                        if (extent.Contains(feature.Geometry.BoundingBox) ||
                            (extent.Intersects(feature.Geometry.BoundingBox) && feature.Geometry.Intersects(extent)))
                        {
                            features.Add(feature);
                        }
                    }

                    // An empty rectangle raises no event.
                    if (features.Count > 0)
                    {
                        OnSelectionFinished(selectedFeatures: features, single: false, rightButton: true,
                            multiple: false);
                    }
                }
                else if (IsClick(screenPosition: position))
                {
                    // Hit testing uses the press point, not the release point.
                    System.Windows.Point startPoint = _mouseDownPosition.Value;

                    MapInfo mapInfo = _mapControl.GetMapInfo(screenPosition: startPoint.ToMapsui());

                    if (mapInfo != null)
                    {
                        // Hits from layers outside _selectionLayers are dropped before sorting.
                        List<IFeature> features = mapInfo.MapInfoRecords
                            .Where(x => _selectionLayers.Contains(x.Layer)).Select(x => x.Feature)
                            .OrderByDescending(x => x, comparer: _featureComparer).ToList();

                        if (features.Count > 0)
                        {
                            // Only the first sorted feature is reported. For example, releases 300
                            // ms apart with a 500 ms double-click time give multiple true.
                            OnSelectionFinished(selectedFeatures: [features.First()], single: true,
                                rightButton: button == MouseButton.Right,
                                multiple: ticks - _mouseUpTimestamp <= System.Windows.Forms.SystemInformation
                                    .DoubleClickTime);
                        }
                    }
                }
            }

            // The reset runs even when disabled or nothing was recorded, so no press can carry
            // over to a later release.
            _mouseUpTimestamp = ticks;
            _mouseDown = false;
            _mouseDownButton = null;
            _mouseDownPosition = null;
            _mouseDragging = false;
        }

        private bool IsClick(System.Windows.Point screenPosition)
        {
            // Counts as a click only if a press is recorded and both offsets are strictly below
            // the system minimum drag distances.
            return _mouseDown && _mouseDownPosition != null &&
                   Math.Abs(screenPosition.X - _mouseDownPosition.Value.X) <
                   SystemParameters.MinimumHorizontalDragDistance &&
                   Math.Abs(screenPosition.Y - _mouseDownPosition.Value.Y) < SystemParameters
                       .MinimumVerticalDragDistance;
        }

        private bool IsIgnored(System.Windows.Point screenPosition)
        {
            // Zoombuttons should be given priority, so it shouldn't trigger HitTesting
            if (_zoomInOutWidget != null && _zoomInOutWidget.Enabled)
            {
                // The widget envelope is grown by its own width, so presses just beside the
                // buttons are ignored too.
                var biggerEnvelope = _zoomInOutWidget.Envelope;
                biggerEnvelope = biggerEnvelope.Grow(delta: biggerEnvelope.Width);
                if (biggerEnvelope.Contains(screenPosition.ToMapsui()))
                {
                    return true;
                }
            }

            return false;
        }

        private static Rectangle CreateSelectionRectangle()
        {
            // Red fill at 0.3 opacity with a dashed black border; the top-left alignment lets
            // Margin alone set its position.
            return new Rectangle
            {
                Fill = new SolidColorBrush(Colors.Red),
                Stroke = new SolidColorBrush(Colors.Black),
                StrokeThickness = 3,
                RadiusX = 0.5,
                RadiusY = 0.5,
                StrokeDashArray = [3.0],
                Opacity = 0.3,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Visibility = Visibility.Collapsed
            };
        }
    }
}
