/*
 * Turns inventory rows into map features and keeps the map layer, selection, zoom range and search
 * results in step with the inventory list. LoadInventoryItems rebuilds all per-load state from
 * scratch. It fills `_selectedInventoryItems` and `_filteredInventoryItems`, builds a TreeFeature
 * per item through CreateInventoryItemFeature and TagFeatures through GetInventoryItemTags, then
 * swaps the layer's MemoryProvider on the UI thread. SetInventoryItemsSelection only flips
 * IsSelected on features already held in `_loadedInventoryItems` and re-sorts them, without
 * rebuilding anything. GetColumnsToLoad lists the columns those builders read. Dispose detaches
 * the handlers from long-lived publishers and releases the managers.
 */
using Caliburn.Micro;
using iSiMAN5.App;
using iSiMAN5.App.Controls.Map.Drawing;
using iSiMAN5.App.Controls.Map.Editing;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Controls.Map.Rendering;
using static iSiMAN5.App.Controls.TableColumn;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.UI;
using Mapsui.Widgets;
using Mapsui.Widgets.ScaleBar;
using Mapsui.Widgets.Zoom;
using Nominatim.API.Models;
using NTSPoint = NetTopologySuite.Geometries.Point;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Mapsui.UI.Wpf;
using System.Threading.Tasks;
using iSiMAN5.ViewModels.Base;
using Mapsui.Utilities;
using Point = System.Windows.Point;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    using Geometry = Mapsui.Geometries.Geometry;

    partial class GisViewModel : MapControlBase, IViewAware
    {
        /// <summary>
        /// Reads three theme brushes and copies only those that are SolidColorBrush into the
        /// widget; any other brush type leaves that widget colour unchanged, and a null widget is
        /// ignored.
        /// </summary>
        private static void SetZoomWidgetColors(ZoomInOutWidget widget)
        {

            if (widget is not null)
            {
                // Theme lookup and widget updates run on the UI thread, so this method may be
                // called from any thread.
                Execute.OnUIThread(() =>
                {
                    object color = App.Program.ThemeHelper.GetEntry("AccentColorBrush6")!;
                    object foreground = App.Program.ThemeHelper.GetEntry("AccentColorBrush2Foreground")!;
                    object selectionColor = App.Program.ThemeHelper.GetEntry("AccentColorBrush")!;

                    if (color is SolidColorBrush solidColor)
                    {
                        widget.BackColor = solidColor.Color.ToMapsui();
                    }

                    if (foreground is SolidColorBrush solidForeground)
                    {
                        widget.TextColor = solidForeground.Color.ToMapsui();
                    }

                    if (selectionColor is SolidColorBrush solidSelectionColor)
                    {
                        widget.StrokeColor = solidSelectionColor.Color.ToMapsui();
                    }
                });

            }
        }

        /// <summary>
        /// Zoom limits span the smallest to the largest resolution offered by any enabled layer;
        /// disabled layers are ignored. Example: enabled layers with resolutions {0.5, 2} and {1,
        /// 8} give MinMax(0.5, 8). With no enabled layer or no resolutions, the constant bounds
        /// apply.
        /// </summary>
        internal static void SetMapZoomLimits(Mapsui.Map map, Mapsui.UI.Wpf.MapControl mapControl = null)
        {

            if (map != null)
            {
                var relevantResolutions = map.Layers.Where(x => x.Enabled).SelectMany(x => x.Resolutions).ToList();

                if (relevantResolutions.Count > 0)
                {
                    map.Limiter.ZoomLimits = new MinMax(relevantResolutions.Min(), relevantResolutions.Max());
                }
                else
                {
                    map.Limiter.ZoomLimits = new MinMax(MIN_ZOOM_LIMIT, MAX_ZOOM_LIMIT);
                }

                // The current view is clamped only when a control is passed. Example: with limits
                // 0.5–8, a resolution of 0.2 zooms to 0.5, 12 zooms to 8, and 3 stays as it is.
                if (mapControl != null)
                {
                    if (mapControl.Viewport.Resolution < map.Limiter.ZoomLimits.Min)
                    {
                        mapControl.Navigator.ZoomTo(map.Limiter.ZoomLimits.Min);
                    }
                    else if (mapControl.Viewport.Resolution > map.Limiter.ZoomLimits.Max)
                    {
                        mapControl.Navigator.ZoomTo(map.Limiter.ZoomLimits.Max);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the input order but drops results whose category is excluded, and keeps only the
        /// first result for each DisplayName. Example: two entries both named "Main Street" leave
        /// just the earlier one. A result with a null category is always kept.
        /// </summary>
        internal static List<GeocodeResponse> FilterSearchResults(GeocodeResponse[] responses)
        {
            List<GeocodeResponse> filteredResponses = new List<GeocodeResponse>();

            foreach (var response in responses)
            {
                // The category is lowercased before the lookup, so entries in
                // EXCLUDED_SEARCH_CATEGORIES only match if they are lowercase.
                if (response.Category == null || !EXCLUDED_SEARCH_CATEGORIES.Contains(response.Category.ToLower()))
                {
                    if (!filteredResponses.Any(x => x.DisplayName == response.DisplayName))
                    {
                        filteredResponses.Add(response);
                    }
                }
            }

            return filteredResponses;
        }

        /// <summary>
        /// Base disposal runs first, and the rest only on explicit disposal. Handlers are removed
        /// from app-wide publishers (theme helper, settings, list control, GPS manager) so they no
        /// longer call into this instance or hold it alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        if (!disposing)
            return;
            _logPositionTimer?.Dispose();
            _viewportChangedTimer?.Dispose();

            App.Program.ThemeHelper.PrimaryColorChanged -= PrimaryColorChanged;
            App.Program.Settings.PropertyChanged -= Settings_PropertyChanged;

            // The list control is reached through three Parent levels, so this must run before
            // Parent is cleared at the end of the method.
            Parent.Parent.Parent.InventoryItemListControl.PropertyChanged -= InventoryItemListControlPropertyChanged;

            GpsManager.PropertyChanged -= GpsManager_PropertyChanged;
            GpsManager.LocationChanged -= GpsManager_LocationChanged;

            Tools.PropertyChanged -= Tools_PropertyChanged;

            // The draw and edit managers are nulled after disposal so that later null-conditional
            // uses of them do nothing.
            DrawManager?.Dispose();
            DrawManager = null;

            EditManager?.Dispose();
            EditManager = null;

            Tools.Dispose();
            Tools = null;

            // MapControl is null when no view was ever attached; otherwise its subscriptions and
            // updates are stopped.
            if (MapControl != null)
            {
                MapControl.Unsubscribe();
                MapControl.StopUpdates();
            }

            Parent = null;
        }

        /// <summary>
        /// Rebuilds every loaded collection from the given rows. It moves the view only when the
        /// selection or a selected item's location changed, or when `navigate` allows it.
        /// </summary>
        public override void LoadInventoryItems(List<InventoryItemTableDto> inventoryItems, List<Guid> selectedItems, List<Guid> filteredItems, bool navigate = true)
        {
            // The old selection is copied before the clear below, because the navigation decision
            // compares against it.
            var lastSelected = _selectedInventoryItems.ToList();

            _loadedInventoryItems.Clear();
            _selectedInventoryItems.Clear();
            _filteredInventoryItems.Clear();
            _editHistory.Clear();
            _loadedTags.Clear();
            _selectedTags.Clear();

            var features = new List<IFeature>();

            if (inventoryItems != null)
            {
                // Label and legend data items are resolved once per load, not once per item; label
                // entries that resolve to null are dropped.
                var markerLabelDataItems = App.Program.Settings.MapTreeMarkersLabelItems.Select(x => GetLabelDataItem(x)).Where(x => x != null).ToList();
                var markerLegendDataItem = Parent.GetDataItem(App.Program.Settings.MapTreeMarkersLegendItem);

                var tagLabelDataItems = App.Program.Settings.MapTreeWorkTagLabelItems.Select(x => GetLabelDataItem(x)).Where(x => x is not null).ToList();
                var tagLegendDataItem = Parent.GetDataItem(App.Program.Settings.MapTreeWorkTagLegendItem);

                foreach (var item in inventoryItems)
                {
                    // Selection and filter sets are filled before CreateInventoryItemFeature runs,
                    // because it reads both to set IsSelected and IsFiltered. A selected item is
                    // kept in the selection even if it gets no feature.
                    if (selectedItems != null && selectedItems.Contains(item.Guid))
                    {
                        _selectedInventoryItems.Add(item);
                    }

                    var isFiltered = false;

                    if (filteredItems != null && filteredItems.Contains(item.Guid))
                    {
                        isFiltered = true;
                        _filteredInventoryItems.Add(item);
                    }

                    // An item is drawn when no filter list was given, when it is in the filter, or
                    // when the show-all setting is on. Example: with filteredItems = [A] and
                    // show-all off, B gets no feature and no dictionary entry. With show-all on, B
                    // is drawn with IsFiltered false.
                    if (filteredItems == null || isFiltered || App.Program.Settings.MapTreeMarkersFilterShowAll)
                    {
                        //map markers
                        var treeFeature = CreateInventoryItemFeature(item, markerLabelDataItems, markerLegendDataItem);
                        // The entry is stored even when the feature is null (no coordinates or
                        // geometry), so later lookups must check the value as well as the key.
                        _loadedInventoryItems[item] = treeFeature;

                        if (treeFeature != null)
                        {
                            features.Add(treeFeature);
                        }

                        //tags
                        if (treeFeature != null && item.IsGroup && item.WorkList != null)
                        {
                            // Tags are built only for groups with a work list. They are attached
                            // to the tree feature and also added to the layer's feature list, so
                            // they render beside it.
                            var tagFeatures = GetInventoryItemTags(treeFeature, tagLabelDataItems, tagLegendDataItem);

                            treeFeature.Tags = tagFeatures;

                            _loadedTags.AddRange(tagFeatures);
                            features.AddRange(tagFeatures);
                        }
                    }
                }
            }

            // The same comparer is used in SetInventoryItemsSelection, so draw order stays
            // consistent after a reload and after a selection change.
            features.Sort(_featureComparer);

            Execute.OnUIThread(() =>
            {
                // The whole provider is replaced rather than modified, so the layer only ever sees
                // a fully built feature list.
                _inventoryItemLayer.DataSource = new MemoryProvider(features);
                _inventoryItemLayer.DataHasChanged();

                // Navigation is needed when the set of selected Guids differs from before.
                // Example: {A} before and {A, B} now gives true.
                var navigateAfterLoad = !lastSelected.Select(x => x.Guid).ContentEquals(_selectedInventoryItems.Select(x => x.Guid));

                // With an unchanged selection, the view still moves if any selected item changed
                // its latitude, longitude or group geometry; the first such change is enough.
                if (!navigateAfterLoad)
                {
                    //same selection
                    foreach (var item in _selectedInventoryItems)
                    {
                        //inventory item was selected with a different location before
                        var lastItem = lastSelected.FirstOrDefault(x => x.Guid == item.Guid);

                        if (lastItem != null)
                        {
                            if (lastItem.GpsLatitude == item.GpsLatitude
                                && lastItem.GpsLongitude == item.GpsLongitude
                                && lastItem.GroupGeometry == item.GroupGeometry)
                            {
                                continue;
                            }

                            navigateAfterLoad = true;
                            break;
                        }
                    }
                }

                // The levels to display are compared with the previous load. A change while
                // editing switches edit mode off, but the first load, when `_loadedLevels` is
                // null, never does.
                var levelsToDisplay = Parent.LevelsToDisplay.Select(y => y.Guid).ToList();

                if (IsEditModeActive && _loadedLevels != null && !_loadedLevels.ContentEquals(levelsToDisplay))
                {
                    SetEditMode(MapEditMode.Off);
                }

                _loadedLevels = levelsToDisplay;

                // No navigation happens in AddTree mode, so the current view stays where it is
                // while a tree is being placed.
                if (navigate && EditMode != MapEditMode.AddTree && navigateAfterLoad)
                {
                    NavigateToInventoryItems(false);
                }

                UpdateEditMode();
                FocusMapControl();
                CheckTagSelection();
            });
        }

        /// <summary>
        /// Fixed columns cover what the feature builders read: position, group geometry, crown
        /// diameter, species (for IsConifer), and work Guid, tags, done date and priority. The
        /// configured label and legend columns are added after them. Distinct removes repeats by
        /// the data items' own equality, for example a label setting that names a fixed column.
        /// </summary>
        public override IList<IDataItem> GetColumnsToLoad()
        {
            var list = new List<IDataItem>() {
                Parent.GetDataItem(Tables.InventoryItem, "Guid"),
                Parent.GetDataItem(Tables.InventoryItem, "LevelGuid"),
                Parent.GetDataItem(Tables.InventoryItem, "Type"),
                Parent.GetDataItem(Tables.InventoryItem, "GpsLatitude"),
                Parent.GetDataItem(Tables.InventoryItem, "GpsLongitude"),
                Parent.GetDataItem(Tables.InventoryItem, "GroupGeometry"),
                Parent.GetDataItem(Tables.InventoryItem, "CrownDiam"),
                Parent.GetDataItem(Tables.InventoryItem, "PlantSpeciesGuid"),
                Parent.GetDataItem(Tables.TreeWork, "Guid"),
                Parent.GetDataItem(Tables.TreeWork, nameof(WorkTableDto.GeoTags)),
                Parent.GetDataItem(Tables.TreeWork, "DoneDate"),
                Parent.GetDataItem(Tables.TreeWork, nameof(WorkTableDto.PriorityGuid))
            };

            if (App.Program.Settings.MapTreeMarkersLabelItems != null)
            {
                foreach (var item in App.Program.Settings.MapTreeMarkersLabelItems)
                {
                    var dataItem = GetLabelDataItem(item);

                    if (dataItem != null)
                    {
                        list.Add(dataItem);
                    }
                }
            }

            if (!string.IsNullOrEmpty(App.Program.Settings.MapTreeMarkersLegendItem))
            {
                var dataItem = Parent.GetDataItem(App.Program.Settings.MapTreeMarkersLegendItem);

                if (dataItem != null)
                {
                    list.Add(dataItem);
                }
            }

            if (App.Program.Settings.MapTreeWorkTagLabelItems != null)
            {
                foreach (var item in App.Program.Settings.MapTreeWorkTagLabelItems)
                {
                    var dataItem = GetLabelDataItem(item);

                    if (dataItem != null)
                    {
                        list.Add(dataItem);
                    }
                }
            }

            if (!string.IsNullOrEmpty(App.Program.Settings.MapTreeWorkTagLegendItem))
            {
                var dataItem = Parent.GetDataItem(App.Program.Settings.MapTreeWorkTagLegendItem);

                if (dataItem != null)
                {
                    list.Add(dataItem);
                }
            }

            return list.Distinct().ToList();
        }

        /// <summary>
        /// Updates selection in place. It clears IsSelected on the old features, then looks up each
        /// Guid among the loaded items; Guids not loaded are ignored. A loaded item with a null
        /// feature still joins the selection but draws nothing.
        /// </summary>
        public override void SetInventoryItemsSelection(List<Guid> selectedItems)
        {
            foreach (var item in _selectedInventoryItems)
            {
                if (_loadedInventoryItems.ContainsKey(item))
                {
                    var feature = _loadedInventoryItems[item];

                    if (feature != null)
                    {
                        feature.IsSelected = false;
                    }
                }
            }

            _selectedInventoryItems.Clear();

            if (selectedItems != null)
            {
                foreach (var itemGuid in selectedItems)
                {
                    // Each Guid is found by a linear scan over the loaded keys.
                    var foundItem = _loadedInventoryItems.Keys.Where(x => x.Guid == itemGuid).FirstOrDefault();

                    if (foundItem != null)
                    {
                        _selectedInventoryItems.Add(foundItem);

                        if (_loadedInventoryItems.ContainsKey(foundItem))
                        {
                            var feature = _loadedInventoryItems[foundItem];

                            if (feature != null)
                            {
                                feature.IsSelected = true;
                            }
                        }
                    }
                }
            }

            // The selected flags change the comparer's result, so the features are re-sorted and
            // written back into the provider.
            if (_inventoryItemLayer.DataSource is MemoryProvider dataSource)
            {
                //Features should be ordered to avoid the selected feature being drawn behind others
                var orderedFeatures = dataSource.Features.ToList();
                orderedFeatures.Sort(_featureComparer);
                dataSource.ReplaceFeatures(orderedFeatures);
            }

            _inventoryItemLayer.DataHasChanged();

            // `_doNotNavigateAfterSelection` is one-shot: it is reset after every call, so it
            // suppresses navigation only for the next selection change.
            if (!_doNotNavigateAfterSelection && EditMode != MapEditMode.AddTree)
            {
                NavigateToInventoryItems(false);
            }

            _doNotNavigateAfterSelection = false;

            UpdateEditMode();
            FocusMapControl();
        }

        /// <summary>
        /// Activation only repositions the GPS marker and completes at once.
        /// </summary>
        public override Task Activate()
        {
            SetGpsMarkerLocation();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds a Web Mercator (EPSG:3857) map with rotation locked. Layers are awaited before
        /// the widgets are created, and StartLoading and StopLoading bracket the whole build.
        /// </summary>
        private async Task<Mapsui.Map> CreateMap()
        {
            Parent.StartLoading();

            var map = new Mapsui.Map()
            {
                CRS = "EPSG:3857",
                Transformation = App.Program.Transformation,
                RotationLock = true
            };

            await SetMap(map);

            _scaleBarWidget = new ScaleBarWidget(map)
            {
                TextAlignment = Alignment.Center,
                HorizontalAlignment = Mapsui.Widgets.HorizontalAlignment.Right,
                VerticalAlignment = Mapsui.Widgets.VerticalAlignment.Bottom,
                Enabled = App.Program.Settings.MapScaleBarWidgetVisible,
                MarginX = 10
            };

            _scaleWidget = new ScaleWidget(map)
            {
                HorizontalAlignment = Mapsui.Widgets.HorizontalAlignment.Right,
                VerticalAlignment = Mapsui.Widgets.VerticalAlignment.Bottom,
                Enabled = App.Program.Settings.MapScaleWidgetVisible,
                MarginX = 6
            };

            map.Widgets.Add(_scaleBarWidget);
            map.Widgets.Add(_scaleWidget);
            map.Widgets.Add(_zoomInOutWidget);
            map.Widgets.Add(_centerMarkerWidget);

            // SetWidgetStack runs after all four widgets are added to the map.
            SetWidgetStack();

            Parent.StopLoading();

            return map;
        }

        /// <summary>
        /// A single tree with both coordinates becomes a point, and a group with stored WKB becomes
        /// a polygon. Both are projected from WGS84 to spherical mercator; any other item returns
        /// null. Only single trees can be marked as conifers.
        /// </summary>
        private TreeFeature CreateInventoryItemFeature(InventoryItemTableDto inventoryItem, List<DataItem> labelItems, DataItem legendItem)
        {
            TreeFeature tf = null;
            var isConifer = false;

            if (inventoryItem.IsSingle && inventoryItem.GpsLongitude != null && inventoryItem.GpsLatitude != null)
            {
                tf = new TreeFeature(inventoryItem)
                {
                    Geometry = App.Program.Transformation.WgsToSm(
                        (double)inventoryItem.GpsLongitude.Value, 
                        (double)inventoryItem.GpsLatitude.Value)
                };

                var plantSpecies = Parent.Project.GetLookuptableValue<PlantSpeciesDto>(inventoryItem.PlantSpeciesGuid);

                if (plantSpecies != null && plantSpecies.IsConifer)
                {
                    isConifer = true;
                }
            }
            else if (inventoryItem.IsGroup && !string.IsNullOrEmpty(inventoryItem.GroupGeometry))
            {
                // A group whose WKB does not decode to a Polygon, for example a multipolygon, gets
                // no feature.
                var geometry = App.Program.Transformation.WgsToSm<Geometry>(Geometry.GeomFromWKB(inventoryItem.GroupGeometry.ToByteArray()));

                if (geometry is Polygon polygon)
                {
                    tf = new TreeFeature(inventoryItem) //Tree group polygon
                    {
                        Geometry = polygon
                    };
                }
            }

            // Attributes are set only on a created feature. The legend colour stays null when no
            // legend column is configured.
            if (tf != null)
            {
                Color? legendColor = null;

                if (legendItem != null)
                {
                    legendColor = GetTreeLegendColor(legendItem, inventoryItem);
                }

                tf.IsSelected = _selectedInventoryItems.Contains(inventoryItem);
                tf.IsConifer = isConifer;
                tf.IsFiltered = _filteredInventoryItems.Contains(inventoryItem);
                tf.Label = GetFeatureLabel(labelItems, inventoryItem);
                tf.LegendColor = legendColor;
            }

            return tf;
        }

        /// <summary>
        /// Each work entry with GeoTags yields one TagFeature per point of its MultiPoint geometry,
        /// all sharing that work's label and legend colour. Example: a work with three tag points
        /// gives three features. Other geometry types and empty GeoTags give none.
        /// </summary>
        private List<TagFeature> GetInventoryItemTags(TreeFeature treeFeature, List<DataItem> labelItems, DataItem legendItem)
        {
            var tags = new List<TagFeature>();

            if (treeFeature?.InventoryItem?.WorkList != null)
            {
                foreach (var work in treeFeature.InventoryItem.WorkList)
                {
                    if (!string.IsNullOrEmpty(work.GeoTags))
                    {
                        Color? legendColor = null;

                        if (legendItem != null)
                        {
                            legendColor = GetTagLegendColor(legendItem, work);
                        }

                        var label = GetFeatureLabel(labelItems, work);
                        // Label and colour are computed once per work entry, before the geometry
                        // is split into points.
                        var geometry = App.Program.Transformation.WgsToSm<Geometry>(Geometry.GeomFromWKB(work.GeoTags.ToByteArray()));

                        if (geometry is MultiPoint multiPoint)
                        {
                            foreach (var point in multiPoint.Points)
                            {
                                tags.Add(new TagFeature(work, treeFeature) {
                                    Geometry = point,
                                    Label = label,
                                    LegendColor = legendColor
                                });
                            }
                        }
                    }
                }
            }

            return tags;
        }
    }
}
