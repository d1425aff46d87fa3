/*
 * Handles the map panel's runtime behaviour: it reacts to settings, theme and GPS events, moves
 * and restores inventory item locations, and navigates back and forward through earlier views.
 * Changes to settings are routed by property name to widget, layer style or GPS updates, and
 * visual changes end with a redraw. GPS location events rebuild a single marker in the GPS layer
 * and may recentre the map. Two timer handlers sample the viewport: one publishes its centre to
 * Tools, the other records positions into the back log that the Back and Forward buttons move
 * through.
 */
using Caliburn.Micro;
using log4net;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.UI.Wpf;
using Mapsui.Utilities;
using Mapsui.Widgets;
using Mapsui.Widgets.Zoom;
using CalroNia.Wpf.Collections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using iSiMAN5.App;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Drawing;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Controls.Map.Rendering;
using iSiMAN5.App.Converters;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.InventoryItem.Detail.Map;
using Point = Mapsui.Geometries.Point;
using Timer = System.Timers.Timer;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal partial class GisViewModel : MapControlBase, IViewAware
    {
        #region Logic

        /// <summary>
        /// Scans the list from the item after the current selection to the end and selects the
        /// first item that is loaded in the map but has no location. It does not wrap around, and
        /// if nothing matches the selection stays as it was. For example, with index 3 selected out
        /// of 10 items, indices 4 to 9 are checked.
        /// </summary>
        private void NextNotInMap()
        {
            for (int i = Parent.Parent.Parent.InventoryItemListControl.SelectedIndex + 1; i < Parent.Parent.Parent.InventoryItemListControl.InventoryItemsCount; i++)
            {
                InventoryItemDto item = Parent.Parent.Parent.InventoryItemListControl.GetItemAt(i);
                if (item != null)
                {
                    // List items with no entry among the loaded map items are skipped even if they
                    // lack a location, because only loaded entries are checked for HasLocation.
                    InventoryItemTableDto notInMapTableDto = _loadedInventoryItems.Where(x => x.Key.Guid == item.Guid).Select(x => x.Key).FirstOrDefault();
                    if (notInMapTableDto != null && !notInMapTableDto.HasLocation)
                    {
                        // A multi-selection is cleared first so that only the found item remains
                        // selected once the index is set below.
                        if (Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Count > 1)
                        {
                            Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItems.Clear();
                        }
                        Parent.Parent.Parent.SelectedInventoryItems = new List<Guid> { notInMapTableDto.Guid };
                        Parent.Parent.Parent.InventoryItemListControl.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while the GIS panel is inactive. The layer is cleared on every call, so it
        /// holds at most one marker, and when there is no fix it is left empty.
        /// </summary>
        private void SetGpsMarkerLocation()
        {
            if (Parent.GisActive)
            {
                _gpsLayer.Clear();
                if (GpsManager.HasLocation)
                {
                    // GPS values are WGS84 degrees with longitude as X and latitude as Y, and they
                    // are transformed to spherical mercator before becoming the marker geometry.
                    _gpsMarker.Geometry = Program.Transformation.WgsToSm<Point>(new Point(GpsManager.Longitude.Value, GpsManager.Latitude.Value));
                    _gpsLayer.Add(_gpsMarker);

                    // Recentres on every fix while the receiver is still initializing, and always
                    // when the MapGpsCenter setting is on; NavigateTo takes latitude first.
                    if (GpsManager.Status == GpsStatus.Initializing || Program.Settings.MapGpsCenter)
                    {
                        NavigateTo(GpsManager.Latitude.Value, GpsManager.Longitude.Value);
                    }
                }
                // Runs even when no marker was added, so a marker from an earlier fix disappears
                // after the layer is cleared.
                _gpsLayer.DataHasChanged();
            }
        }

        /// <summary>
        /// The Edit mode is enabled when MapMultiMove is on or at most one item is selected. With
        /// three items selected and MapMultiMove off, it becomes disabled and, if it was the active
        /// mode, editing is switched off on the UI thread.
        /// </summary>
        private void SetEditModeVisibility()
        {
            // When EditModes is null or has no Edit entry, nothing changes.
            EditMode editMode = EditModes?.Where(x => x.Mode == MapEditMode.Edit).FirstOrDefault();
            if (editMode != null)
            {
                editMode.IsEnabled = Program.Settings.MapMultiMove || Parent.Parent.Parent.InventoryItemListControl.SelectedInventoryItemsCount <= 1;
                if (SelectedEditMode == editMode && !editMode.IsEnabled)
                {
                    Execute.OnUIThread(() => SetEditMode(MapEditMode.Off));
                }
            }
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// A change of the theme's primary colour recolours the zoom widget and redraws the map.
        /// </summary>
        private void PrimaryColorChanged(object sender, EventArgs e)
        {
            SetZoomWidgetColors(_zoomInOutWidget);
            RefreshGraphics();
        }

        /// <summary>
        /// Each event runs at most one branch, chosen by property name, and names not listed here
        /// are ignored. Changes to widget visibility also call SetWidgetStack so the visible
        /// widgets are laid out again before the redraw.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MapCenterMarkerSize")
            {
                _centerMarkerWidget.Size = Program.Settings.MapCenterMarkerSize;
                RefreshGraphics();
            }
            else if (e.PropertyName == "MapCenterMarkerColor")
            {
                _centerMarkerWidget.Color = Program.Settings.MapCenterMarkerColor.ToMapsui();
                RefreshGraphics();
            }
            else if (e.PropertyName == "MapCenterMarkerVisible")
            {
                _centerMarkerWidget.Enabled = Program.Settings.MapCenterMarkerVisible;
                RefreshGraphics();
            }
            else if (e.PropertyName == "MapZoomWidgetVisible")
            {
                _zoomInOutWidget.Enabled = Program.Settings.MapZoomWidgetVisible;
                SetWidgetStack();
                RefreshGraphics();
            }
            else if (e.PropertyName == "MapScaleBarWidgetVisible" && _scaleBarWidget != null)
            {
                _scaleBarWidget.Enabled = Program.Settings.MapScaleBarWidgetVisible;
                SetWidgetStack();
                RefreshGraphics();
            }
            else if (e.PropertyName == "MapScaleWidgetVisible")
            {
                _scaleWidget.Enabled = Program.Settings.MapScaleWidgetVisible;
                SetWidgetStack();
                RefreshGraphics();
            }
            else if (e.PropertyName == "MapGpsEnabled")
            {
                if (Program.Settings.MapGpsEnabled)
                {
                    // The COM port list is reloaded before GPS is enabled so that the current
                    // ports are available.
                    Tools.LoadComPorts();
                }
                GpsManager.IsEnabled = Program.Settings.MapGpsEnabled;
                _gpsLayer.Enabled = Program.Settings.MapGpsEnabled;
            }
            else if (e.PropertyName == "MapGpsExternal" ||
                     e.PropertyName == "MapGpsExternalPort" ||
                     e.PropertyName == "MapGpsExternalBaudRate")
            {
                // Ports are reloaded only when the external receiver is switched on; a change of
                // port or baud rate only restarts the GPS manager.
                if (e.PropertyName == "MapGpsExternal" && Program.Settings.MapGpsExternal)
                {
                    Tools.LoadComPorts();
                }
                GpsManager.Restart();
            }
            else if (e.PropertyName == "MapCenterMarkerOpacity")
            {
                // The setting is divided by 100, so a value of 75 gives an opacity of 0.75.
                _centerMarkerWidget.Opacity = Program.Settings.MapCenterMarkerOpacity / 100f;
                RefreshGraphics();
            }
            else if (e.PropertyName == "MapCenterMarkerIconIndex") 
            {
                _centerMarkerWidget.SvgPath = Tools.GetSelectedCenterMarkerIconPath();
                RefreshGraphics();
            }
            else if (  e.PropertyName == "MapTreeWorkTagVisibility")
            {
                // Besides restyling the layer, any tag selection is cleared by passing null.
                SetInventoryItemLayerStyles();
                SelectTags(null);
            }
            else if (e.PropertyName == "MapTreeMarkersColor" ||
                     e.PropertyName == "MapTreeMarkersGroupColor" ||
                     e.PropertyName == "MapTreeMarkersSelectedColor" ||
                     e.PropertyName == "MapTreeMarkersFilteredColor" ||
                     e.PropertyName == "MapTreeMarkersIconIndex" ||
                     e.PropertyName == "MapTreeMarkersOpacity" ||
                     e.PropertyName == "MapGroupOpacity" ||
                     e.PropertyName == "MapTreeMarkersSize" ||
                     e.PropertyName == "MapTreeMarkersDiameterScale" ||
                     e.PropertyName == "MapTreeMarkersLabelVisibility" ||
                     e.PropertyName == "MapTreeMarkersLabelOpacity" ||
                     e.PropertyName == "MapTreeMarkersLabelBorderColor" ||
                     e.PropertyName == "MapTreeMarkersLabelColor" ||
                     e.PropertyName == "MapTreeMarkersLabelFontSize" ||
                     e.PropertyName == "MapTreeMarkersLabelPosition" ||
                     e.PropertyName == "MapTreeMarkersLabelRotation" ||
                     e.PropertyName == "MapTreeMarkersLabelDistance" ||
                     e.PropertyName == "MapTreeMarkersLabelDistanceEdge" ||
                     e.PropertyName == "MapTreeMarkersLabelGroupArea" ||
                     e.PropertyName == "MapTreeMarkersCorners" ||
                     e.PropertyName == "MapTreeWorkTagWorkState" ||
                     e.PropertyName == "MapTreeWorkTagOpacity" ||
                     e.PropertyName == "MapTreeWorkTagIconIndex" ||
                     e.PropertyName == "MapTreeWorkTagSize" ||
                     e.PropertyName == "MapTreeWorkTagColor" ||
                     e.PropertyName == "MapTreeWorkTagSelectedColor" ||
                     e.PropertyName == "MapTreeWorkTagLabelVisibility" ||
                     e.PropertyName == "MapTreeWorkTagLabelPosition" ||
                     e.PropertyName == "MapTreeWorkTagLabelFontSize" ||
                     e.PropertyName == "MapTreeWorkTagLabelOpacity" ||
                     e.PropertyName == "MapTreeWorkTagLabelRotation" ||
                     e.PropertyName == "MapTreeWorkTagLabelDistance" ||
                     e.PropertyName == "MapTreeWorkTagLabelDistanceEdge" ||
                     e.PropertyName == "MapTreeWorkTagLabelColor" ||
                     e.PropertyName == "MapTreeWorkTagLabelBorderColor")
            {
                SetInventoryItemLayerStyles();
            }
            else if (e.PropertyName == "MapGpsMarkerColor" ||
                     e.PropertyName == "MapGpsMarkerIconIndex" ||
                     e.PropertyName == "MapGpsMarkerOpacity" ||
                     e.PropertyName == "MapGpsMarkerSize")
            {
                SetGpsLayerStyles();
            }
            else if (e.PropertyName.StartsWith("MapDrawing") && DrawManager != null)
            {
                DrawManager.UpdateLayerStyle();
            }
            else if (e.PropertyName == "MapMultiMove")
            {
                SetEditModeVisibility();
            }
        }

        /// <summary>
        /// Timer handler that publishes the viewport centre to Tools as WGS84 decimals and then
        /// resets Tools.LocationChanged, on the UI thread. If the transform yields NaN for either
        /// coordinate, Tools keeps its previous values.
        /// </summary>
        private void ViewportChangedElapsed(object sender, ElapsedEventArgs e)
        {
            Execute.BeginOnUIThread(() =>
            {
                if (_view != null)
                {
                    Point center = MapControl.Viewport.Center;
                    var centerWgs84 = Program.Transformation.SmToWgs<Point>(center);
                    if (!double.IsNaN(centerWgs84.X) && !double.IsNaN(centerWgs84.Y))
                    {
                        Tools.Longitude = (decimal)centerWgs84.X;
                        Tools.Latitude = (decimal)centerWgs84.Y;
                        Tools.LocationChanged = false;
                    }
                }
            });
        }

        /// <summary>
        /// Timer handler that pushes the position recorded on the previous tick into the back log
        /// and then stores the current centre and resolution. The back log therefore trails the
        /// live view by one tick, and nothing is pushed on the first tick.
        /// </summary>
        private void LogPosition(object sender, ElapsedEventArgs e)
        {
            if (_view != null)
            {
                if (_viewportLastLocation != null)
                {
                    AddBackLog(_viewportLastLocation.Value, true);
                }
                // The stored centre is a clone, so it is not the viewport's own Point object.
                _viewportLastLocation = (((Point)MapControl.Viewport.Center).Clone(), MapControl.Viewport.Resolution);
            }
        }

        private void GpsManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Status changes made while the GIS panel is active update the visibility of the
            // GPS location button.
            if (e.PropertyName == "Status" && Parent.GisActive)
            {
                UpdateGpsLocationButtonVisibility();
            }
        }

        private void GpsManager_LocationChanged(object sender, EventArgs e)
        {
            SetGpsMarkerLocation();
        }

        private void Tools_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Toggling tree markers enables or disables the item layer and clears any tag
            // selection.
            if (e.PropertyName == "TreeMarkersVisible")
            {
                _inventoryItemLayer.Enabled = Tools.TreeMarkersVisible;
                SelectTags(null);
            }
        }

        private void ZoomAllButtonClick(object sender, RoutedEventArgs e)
        {
            NavigateToInventoryItems(true);
        }

        /// <summary>
        /// Acts only when an EditManager exists, the receiver is On and a fix is available. The
        /// point passed to SetLocation holds raw WGS84 longitude and latitude, not the mercator
        /// value used for the marker.
        /// </summary>
        private void GpsLocationButtonClick(object sender, RoutedEventArgs e)
        {
            if (EditManager != null && GpsManager.Status == GpsStatus.On && GpsManager.HasLocation)
            {
                double longitude = GpsManager.Longitude.Value;
                double latitude = GpsManager.Latitude.Value;
                Point location = new Point(longitude, latitude);

                EditManager.SetLocation(location);
            }
        }

        /// <summary>
        /// Pops the latest snapshot and copies its stored positions back onto the loaded objects.
        /// Inventory items are matched by Guid: singles get their latitude and longitude back and
        /// groups get their group geometry. Works are matched through loaded tags and get their
        /// GeoTags back. Entries that are no longer loaded are dropped. The restored objects are
        /// then saved, reselected and redrawn.
        /// </summary>
        private async void UndoEditButtonClick(object sender, RoutedEventArgs e)
        {
            if (_editHistory.Count > 0)
            {
                List<object> objects = _editHistory.Pop();
                await _editSave;

                List<InventoryItemTableDto> inventoryItems = new List<InventoryItemTableDto>();
                List<WorkTableDto> works = new List<WorkTableDto>();
                foreach (object item in objects)
                {
                    if (item is InventoryItemTableDto inventoryItem)
                    {
                        InventoryItemTableDto loadedInventoryItem = _loadedInventoryItems.Where(x => x.Key.Guid == inventoryItem.Guid).Select(x => x.Key).FirstOrDefault();
                        if (loadedInventoryItem != null)
                        {
                            if (loadedInventoryItem.IsSingle)
                            {
                                loadedInventoryItem.GpsLatitude = inventoryItem.GpsLatitude;
                                loadedInventoryItem.GpsLongitude = inventoryItem.GpsLongitude;
                            }
                            else if (loadedInventoryItem.IsGroup)
                            {
                                loadedInventoryItem.GroupGeometry = inventoryItem.GroupGeometry;
                            }

                            UpdateInventoryItemFeature(loadedInventoryItem);

                            inventoryItems.Add(loadedInventoryItem);
                        }
                    }
                    else if (item is WorkTableDto work)
                    {
                        List<TagFeature> featureTags = _loadedTags.Where(x => x.Work.Guid == work.Guid).ToList();
                        if (featureTags.Count > 0)
                        {
                            // The work instance held by the first matching tag is the one updated,
                            // and the tag features of its inventory item are then rebuilt.
                            WorkTableDto loadedWork = featureTags.First().Work;
                            loadedWork.GeoTags = work.GeoTags;

                            UpdateTagFeatures(loadedWork.InventoryItem);

                            works.Add(loadedWork);
                        }
                    }
                }

                await SaveEditedLocation(inventoryItems, works);

                // Items named by a restored work are selected as well; for example, item A
                // together with a work on A and a work on B gives A, A, B, which Distinct reduces
                // to A and B.
                List<Guid> guids = inventoryItems.Select(x => x.Guid).ToList();
                guids.AddRange(works.Select(x => x.InventoryItemGuid));
                Parent.ProjectDetail.InventoryItemListControl.SelectInventoryItems(guids.Distinct().ToList());

                _inventoryItemLayer.DataHasChanged();

                UpdateEditMode();
            }
        }

        private async void PrintButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog view model is disposed once the dialog closes, and the drawing manager's
            // IgnoreSelection is reset to false before that.
            using (GisPrintViewModel vm = new GisPrintViewModel(this))
            {
                await vm.ShowDialogWindow();
                DrawManager.IgnoreSelection = false;
            }
        }

        private async void ScreenshotButtonClick(object sender, RoutedEventArgs e)
        {
            using (GisScreenshotViewModel vm = new GisScreenshotViewModel(this))
            {
                await vm.ShowDialogWindow();
                DrawManager.IgnoreSelection = false;
            }
        }

        private void BackButtonClick(object sender, RoutedEventArgs e)
        {
            // The current view is pushed onto the forward log before the back log is popped, so
            // Forward can return to it. _revertingPosition is true only for the duration of the
            // NavigateTo call.
            if (_view != null && _backLog.Count > 0)
            {
                AddForwardLog((((Point)MapControl.Viewport.Center).Clone(), MapControl.Viewport.Resolution));
                _revertingPosition = true;
                var (Center, Resolution) = _backLog.Pop();
                MapControl.Navigator.NavigateTo(Center, Resolution);
                _revertingPosition = false;
            }
        }

        private void ForwardButtonClick(object sender, RoutedEventArgs e)
        {
            // Mirrors Back: the current view goes onto the back log, then the newest forward entry
            // is restored with _revertingPosition set during navigation.
            if (_view != null && _forwardLog.Count > 0)
            {
                AddBackLog((((Point)MapControl.Viewport.Center).Clone(), MapControl.Viewport.Resolution), false);
                _revertingPosition = true;
                var (Center, Resolution) = _forwardLog.Pop();
                MapControl.Navigator.NavigateTo(Center, Resolution);
                _revertingPosition = false;
            }
        }

        #endregion
    }
}
