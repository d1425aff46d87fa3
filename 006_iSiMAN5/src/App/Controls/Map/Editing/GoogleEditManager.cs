/*
 * Lets the user place and move inventory items on a Google map by clicking. Activate binds the map
 * and its layers and adds a hidden polyline layer for sketching. StartEdit chooses the mode and
 * subscribes to map clicks, and StopEdit finishes any polygon work, then unsubscribes. In Add mode
 * a click reports a lon/lat point. In Set mode a click places one item that has no location yet: a
 * single tree at once, and a group as an outline built click by click and closed by a right click.
 * In Edit mode a click moves the selected items, and a selected group's polygon becomes editable
 * until editing stops, the mode changes or the group leaves the selection. Results leave through
 * the EditFinished and AddFinished events.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.Events.Wpf;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Maps.Wpf;
using Mapsui.Geometries;
using iSiMAN5.App.Controls.Map.Google;
using Point = Mapsui.Geometries.Point;

namespace iSiMAN5.App.Controls.Map.Editing
{
    using Map = Calvobex.GoogleMap.Maps.Wpf.Map;

    internal class GoogleEditManager
    {
        private Map _map;
        private Pin2Layer _inventoryItemLayer;
        private PolygonLayer _polygonLayer;
        private PolylineLayer _drawingPolylineLayer;
        private List<InventoryItemFeature> _editingItems;
        /// <summary>
        /// The group whose map polygon was made editable in Edit mode; StopEditPolygon reads its
        /// edited shape back and then clears it.
        /// </summary>
        private InventoryItemFeature _editedPolygon;
        /// <summary>
        /// The group outline being drawn in Set mode, one LatLng per click; null while nothing is
        /// being drawn.
        /// </summary>
        private Path _drawingPolygonPath;
        public EditModes EditMode { get; private set; }
        public GoogleEditManager()
        {
        }
        public bool IsEditing => EditMode != EditModes.Off;

        /// <summary>
        /// True from StartEdit until StopEdit; SetLocation acts only while it is true.
        /// </summary>
        private bool _isWaitingForLocation;
        public bool IsWaitingForLocation
        {
            get => _isWaitingForLocation;
            private set
            {
                // The event fires only on a real change, with a null sender.
                if (_isWaitingForLocation != value)
                {
                    _isWaitingForLocation = value;
                    OnWaitingForLocationChanged();
                }
            }
        }

        /// <summary>
        /// Every public operation except Activate returns early or does nothing useful until
        /// Activate has run.
        /// </summary>
        public bool IsActive => _map != null && _inventoryItemLayer != null && _polygonLayer != null;
        
        public void Activate(Map map, Pin2Layer inventoryItemLayer, PolygonLayer polygonLayer)
        {
            _map = map;
            _inventoryItemLayer = inventoryItemLayer;
            _polygonLayer = polygonLayer;
            // The sketch layer is created on each Activate and stays hidden until an edit starts.
            // It is draggable and editable, so the user can adjust a drawn outline's vertices
            // before the next click.
            _drawingPolylineLayer = ((Calvobex.GoogleMap.FeatureLayers.Collections.LayerCollection)map.FeatureLayerCollection).AddPolylineLayer("DrawingPolylineLayer");
            _drawingPolylineLayer.Visible = false;
            _drawingPolylineLayer.Editable = true;
            _drawingPolylineLayer.Draggable = true;
        }

        public void Deactivate()
        {
            // StopEdit must run before the fields are cleared, because it returns at once once
            // IsActive turns false.
            StopEdit();
            _map = null;
            _inventoryItemLayer = null;
            _polygonLayer = null;
            _drawingPolylineLayer = null;
        }

        public void StartEdit(EditModes mode, List<InventoryItemFeature> selectedItems)
        {
            if (!IsActive)
                return;
            // Off can only be reached through StopEdit, which also unsubscribes from clicks.
            if (mode == EditModes.Off)
                throw new InvalidOperationException("Invalid edit operation");

            // Leaving Edit mode, or a selection without the edited group, commits its polygon; a
            // restart on the same group (as after an undo) takes the caller's new features, so an
            // undone edit is not saved again.
            if (EditMode == EditModes.Edit && _editedPolygon != null && (mode != EditModes.Edit || selectedItems == null || !selectedItems.Any(x => x.InventoryItem.Guid == _editedPolygon.InventoryItem.Guid)))
                StopEditPolygon();
            // The handler is attached only when leaving Off, so switching between modes never
            // subscribes it twice.
            if (EditMode == EditModes.Off)
                _map.MapMouseClick += MapMouseClick;
            EditMode = mode;
            IsWaitingForLocation = true;

            // Each start clears any previous sketch and shows the layer in the configured
            // selection colour.
            _drawingPolylineLayer.Collection.RemoveAll();
            _drawingPolylineLayer.Visible = true;
            _drawingPolylineLayer.DisplaySettings.StrokeColor = Calvobex.GoogleMap.DisplaySettings.Color.ConvertFrom(Program.Settings.GMTreeMarkersSelectedColor);
            _drawingPolygonPath = null;


            if (EditMode == EditModes.Edit)
            {
                _editingItems = selectedItems;

                // Only a single selected group with a polygon on the map gets its polygon made
                // editable; other selections are just moved by clicks.
                if (selectedItems != null && selectedItems.Count == 1 && selectedItems.First().IsGroup)
                {
                    if (selectedItems.First().PolygonIndex != null)
                    {
                        _editedPolygon = selectedItems.First();
                        _polygonLayer.Collection.SetEditable((int)_editedPolygon.PolygonIndex, true);
                    }
                }
            }
            else
            {
                if (EditMode == EditModes.Set)
                {
                    // Set mode keeps the selection only when it is exactly one item with no pin on
                    // the map; otherwise clicks in Set mode do nothing.
                    if (selectedItems != null && selectedItems.Count == 1 && selectedItems.First().Pin == null)
                        _editingItems = selectedItems;
                    else
                        _editingItems = null;
                }
                else
                    _editingItems = null;
            }
        }

        public void StopEdit()
        {
            if (!IsActive)
                return;

            if (IsEditing)
            {
                // Runs while EditMode and the editing items are still set, because it needs both
                // to commit a polygon.
                StopEditPolygon();

                _map.MapMouseClick -= MapMouseClick;
                EditMode = EditModes.Off;
                IsWaitingForLocation = false;
                _editingItems = null;
                _drawingPolylineLayer.Collection.RemoveAll();
                _drawingPolylineLayer.Visible = false;
                _drawingPolygonPath = null;
            }
        }

        /// <summary>
        /// Replaces the items a running Set or Edit session acts on, and makes a single group's
        /// polygon editable in Edit mode, as StartEdit does; in Add or Off mode the call is
        /// ignored.
        /// </summary>
        public void UpdateEditingItems(List<InventoryItemFeature> editingItems)
        {
            if (EditMode == EditModes.Set || EditMode == EditModes.Edit)
            {
                // Only a group that leaves the list has its polygon committed here: the
                // EditFinished handler passes the same items back in new features, and
                // committing then would raise EditFinished again, without end.
                if (EditMode == EditModes.Edit && _editedPolygon != null && (editingItems == null || !editingItems.Any(x => x.InventoryItem.Guid == _editedPolygon.InventoryItem.Guid)))
                    StopEditPolygon();
                _editingItems = editingItems;

                if (EditMode == EditModes.Edit && editingItems != null && editingItems.Count == 1 && editingItems.First().IsGroup)
                {
                    if (editingItems.First().PolygonIndex != null)
                    {
                        _editedPolygon = editingItems.First();
                        _polygonLayer.Collection.SetEditable((int)_editedPolygon.PolygonIndex, true);
                    }
                }
            }
        }

        public void SetLocation(System.Windows.Point location)
        {
            if (IsEditing && IsWaitingForLocation)
            {
                // Treats the point's Y as latitude and X as longitude, then handles it exactly
                // like a left click on the map.
                var latLng = new LatLng(location.Y, location.X);
                var args = new MapMouseClickRoutedEventArgs(location, latLng, MouseButtonOption.LeftButton, null);

                MapMouseClick(null, args);
            }
        }

        public enum EditModes
        {
            Off,
            Add,
            Edit,
            Set
        }
        

        public delegate void EditFinishedEventHandler(List<InventoryItemFeature> editingItems);
        public event EditFinishedEventHandler EditFinished;

        void OnEditFinished(List<InventoryItemFeature> editingItems)
        {
            // Handlers receive a new list, so later changes to the manager's own list do not reach
            // them.
            EditFinished?.Invoke(editingItems.ToList());
        }

        public delegate void AddFinishedEventHandler(Mapsui.Geometries.Point lonLat, bool rightClick);
        public event AddFinishedEventHandler AddFinished;

        private void OnAddFinished(LatLng latLng, bool rightClick)
        {
            // The result is built with longitude as X and latitude as Y.
            AddFinished?.Invoke(new Mapsui.Geometries.Point(latLng.Lng, latLng.Lat), rightClick);
        }

        public event EventHandler WaitingForLocationChanged;

        private void OnWaitingForLocationChanged()
        {
            WaitingForLocationChanged?.Invoke(null, new EventArgs());
        }

        private void MapMouseClick(object sender, RoutedEventArgs e)
        {
            var args = e as MapMouseClickRoutedEventArgs;
            if (args != null)
            {
                if (EditMode == EditModes.Add)
                    OnAddFinished(args.Location, args.Button == MouseButtonOption.RightButton);
                else if (EditMode == EditModes.Set)
                {
                    // Set mode acts only on one item that has neither a stored nor a newly
                    // assigned location.
                    if (_editingItems != null && _editingItems.Count == 1 && _editingItems.First().HasLocation == false && _editingItems.First().HasNewLocation == false)
                    {
                        var ii = _editingItems.First();
                        SetPosition(args.Location);
                        if (ii.IsGroup)
                        {
                            // A group outline is finished by a right click once it has at least
                            // three vertices; that click also adds its own position as a vertex.
                            // Until then each click only extends the outline.
                            if (args.Button == MouseButtonOption.RightButton && _drawingPolygonPath != null && _drawingPolygonPath.LatLngs.Count >= 3)
                            {
                                ii.SetPath(_drawingPolygonPath);
                                OnEditFinished(_editingItems);
                                _drawingPolygonPath = null;
                                _drawingPolylineLayer.Collection.RemoveAll();
                            }
                        }
                        else
                            OnEditFinished(_editingItems);
                    }
                }
                else if (EditMode == EditModes.Edit && _editingItems != null)
                {
                    // With the multi-move setting off, a click while several items are selected is
                    // ignored.
                    if (!Program.Settings.MapMultiMove && _editingItems.Count > 1)
                        return;

                    SetPosition(args.Location);

                    OnEditFinished(_editingItems);
                }
            }
        }

        private void SetPosition(LatLng position)
        {
            // This branch is the Set mode placement; Edit mode always falls through to the move
            // below.
            if (_editingItems.Count == 1 && EditMode == EditModes.Set && _editingItems[0].HasLocation == false)
            {
                var ii = _editingItems.First();
                if (ii.IsGroup)
                {
                    if (_drawingPolygonPath == null)
                        _drawingPolygonPath = new Path();

                    // When the sketch layer holds the one polyline drawn so far, its current path
                    // is read back before adding the next vertex, so vertices the user dragged are
                    // kept. Editing is switched off while the path is read and on again
                    // afterwards.
                    if (_drawingPolylineLayer.Collection.Count == 1)
                    {
                        _drawingPolylineLayer.Editable = false;
                        var pl = _drawingPolylineLayer.Collection[0];
                        _drawingPolygonPath = pl.GetPath();
                        _drawingPolylineLayer.Editable = true;
                    }

                    // After each added vertex the sketch is redrawn as a single polyline.
                    _drawingPolygonPath.LatLngs.Add(position);
                    UpdateDrawingPolygonLayer();
                }
                else
                    ii.SetLocation(position);
            }
            else
            {
                // Items without a location are skipped both as the reference and when moving; if
                // none has a location, the click does nothing.
                var first = _editingItems.Where(x => x.HasLocation).FirstOrDefault();
                if (first != null)
                {
                    // The move vector runs from the centre of the first located item's bounding
                    // box to the click, in degrees. For example, centre (14.40, 50.08) and click
                    // at longitude 14.42, latitude 50.09 give (0.02, 0.01), and every located item
                    // shifts by that amount, keeping the items' positions relative to one another.
                    var firstPosition = first.GetBoundingBox().Centroid;
                    
                    var v = new Point(position.Lng, position.Lat) - firstPosition;

                    MoveEditingItems(v);
                }
            }
        }

        private void MoveEditingItems(Point vector)
        {           
            foreach (var item in _editingItems)
            {
                if (item.HasLocation)
                    item.Move(vector);
            }
        }

        /// <summary>
        /// Replaces the sketch layer's content with one polyline through all vertices so far, or
        /// leaves it empty when no outline is being drawn.
        /// </summary>
        private void UpdateDrawingPolygonLayer()
        {
            if (_drawingPolylineLayer != null)
            {
                _drawingPolylineLayer.Collection.RemoveAll();
                if (_drawingPolygonPath != null)
                {
                    var polyline = new Polyline(_drawingPolygonPath);
                    _drawingPolylineLayer.Collection.Add(polyline);
                }
            }
        }

        private void StopEditPolygon()
        {
            // In Edit mode the polygon is locked again, its first path as edited on the map is
            // copied back to the item, and EditFinished is raised.
            if (EditMode == EditModes.Edit && _editedPolygon != null && _polygonLayer != null && _editedPolygon.PolygonIndex != null)
            {
                _polygonLayer.Collection.SetEditable((int)_editedPolygon.PolygonIndex, false);
                _editedPolygon.SetPath(_editedPolygon.Polygon.GetPaths().First());
                OnEditFinished(_editingItems);
            }
            else if(EditMode == EditModes.Set && _drawingPolygonPath != null && 
                _drawingPolygonPath.LatLngs.Count >= 3 &&
                _editingItems != null && _editingItems.Count == 1 && _editingItems.First().HasLocation == false && _editingItems.First().HasNewLocation == false)
            {
                // In Set mode an outline with at least three vertices that was never closed by a
                // right click is still saved to the group when editing stops.
                var ii = _editingItems.First();
                if(ii.IsGroup)
                {
                    ii.SetPath(_drawingPolygonPath);
                    OnEditFinished(_editingItems);
                    _drawingPolygonPath = null;
                    _drawingPolylineLayer.Collection.RemoveAll();
                }
            }
            
            // Cleared in every case, so the next session starts without an edited polygon.
            _editedPolygon = null;
        }
    }
}
