/*
 * Keeps the map's in-memory tree layer in step with the inventory items, styles it from the
 * settings, builds the map toolbar and turns map clicks into selections. _loadedInventoryItems
 * links each loaded item to its tree feature, which can be null, and _loadedTags holds every
 * work-marker feature on the same layer. A tree feature's Tags list links it to its markers, so
 * UpdateInventoryItemFeature carries that list over to the rebuilt tree and UpdateTagFeatures
 * rebuilds it. Both update methods edit a copy of the provider's feature list and write it back
 * once at the end. The selection methods set _doNotNavigateAfterSelection before they hand tree
 * selections to the list control.
 */
using iSiMAN5.App.ExportImport;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Controls.Icons;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Rendering;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Enums;
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MahApps.Metro.IconPacks;
using SkiaSharp;
using iSiMAN5.App;
using Caliburn.Micro;
using iSiMAN5.App.Controls.Map;
using MaterialDesignThemes.Wpf;
using Mapsui.Providers;
using Nominatim.API.Models;
using System.Windows.Input;
using BoundingBox = Mapsui.Geometries.BoundingBox;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map {
    internal partial class GisViewModel : MapControlBase, IViewAware {
        /// <summary>
        /// Rebuilds the tree feature of one item that is already loaded; items missing from
        /// _loadedInventoryItems are ignored, so this never adds a new item to the map. All edits
        /// go to a copied list that is written back with a single ReplaceFeatures call at the end.
        /// </summary>
        private void UpdateInventoryItemFeature(InventoryItemTableDto inventoryItem)
        {
            if (_loadedInventoryItems.ContainsKey(inventoryItem))
            {
                var memoryProvider = (MemoryProvider)_inventoryItemLayer.DataSource;
                // Working on a copy lets features be removed and added freely while the provider
                // keeps serving the old set until the replace.
                var features = memoryProvider.Features.ToList();

                //Feature löschen
                var feature = _loadedInventoryItems[inventoryItem];
                // The dictionary can hold null for an item that produced no feature before, so
                // removal only happens when there is a feature to remove.
                if (feature != null)
                {
                    if (features.Contains(feature))
                    {
                        features.Remove(feature);
                    }
                }

                // Label and legend items are looked up from the ids stored in the settings; ids
                // that GetDataItem cannot resolve come back null and are dropped, so the label
                // simply leaves them out.
                var labelItems = Program.Settings.MapTreeMarkersLabelItems.Select(x => Parent.GetDataItem(x.Id)).Where(x => x != null).ToList();
                var legendItem = Parent.GetDataItem(Program.Settings.MapTreeMarkersLegendItem);
                var newFeature = CreateInventoryItemFeature(inventoryItem, labelItems, legendItem);
                if (newFeature != null)
                {
                    // The old feature's marker list moves to the new feature; the markers
                    // themselves stay in the list because only the tree feature was removed, so
                    // they need no rebuild here.
                    newFeature.Tags = feature?.Tags;
                    features.Add(newFeature);
                }

                //Arbeitsauftragspunkte löschen wenn nur noch ein Baum zum Arbeitsauftrag gehört
                if (feature != null && newFeature == null && inventoryItem.IsGroup && feature.Tags != null)
                {
                    feature.Tags.ForEach(x =>
                    {
                        features.Remove(x);
                        _loadedTags.Remove(x);
                    });
                }

                // Null is stored as well, so the item stays known and a later update can build its
                // feature again.
                _loadedInventoryItems[inventoryItem] = newFeature;
                memoryProvider.ReplaceFeatures(features);
            }
        }

        /// <summary>
        /// Rebuilds the work markers of one loaded item: first drops every marker at the tree's
        /// geometry, then, only for a group item with a work list and an existing tree feature,
        /// creates new ones, links them through feature.Tags and adds them to _loadedTags and the
        /// layer. Items that fail that test are left with no markers at all.
        /// </summary>
        private void UpdateTagFeatures(InventoryItemTableDto inventoryItem)
        {
            if (_loadedInventoryItems.ContainsKey(inventoryItem))
            {
                //feature
                var feature = _loadedInventoryItems[inventoryItem];
                var memoryProvider = (MemoryProvider)_inventoryItemLayer.DataSource;
                var features = memoryProvider.Features.ToList();
                //Already existing tags (for instance after database reload)
                foreach (var tagFeature in _loadedTags.Where(x => feature != null && x.Geometry == feature.Geometry).ToList())
                {
                    features.Remove(tagFeature);
                    _loadedTags.Remove(tagFeature);
                }
                //tags
                var labelItems = Program.Settings.MapTreeWorkTagLabelItems.Select(x => Parent.GetDataItem(x.Id)).Where(x => x != null).ToList();
                var legendItem = Parent.GetDataItem(Program.Settings.MapTreeWorkTagLegendItem);

                if (feature != null && inventoryItem.IsGroup && inventoryItem.WorkList != null)
                {
                    var newTags = GetInventoryItemTags(feature, labelItems, legendItem);
                    feature.Tags = newTags;

                    _loadedTags.AddRange(newTags);
                    features.AddRange(newTags);
                }

                memoryProvider.ReplaceFeatures(features);
            }
        }

        /// <summary>
        /// Joins the display values of all label items, one per line, skipping empty ones. For
        /// values "12", "" and "Oak" the loop gives "12", then "12" + NewLine + "Oak"; no separator
        /// is added before the first value, and an empty list gives "".
        /// </summary>
        private string GetFeatureLabel(List<DataItem> labelItems, InventoryItemTableDto inventoryItem)
        {
            var label = "";
            foreach (var labelItem in labelItems)
            {
                var result = DataExport.GetDisplayValue(labelItem, inventoryItem, true);
                if (!string.IsNullOrEmpty(result))
                {
                    if (label.Length > 0) label += Environment.NewLine;
                    label += result;
                }
            }

            return label;
        }

        /// <summary>
        /// Same joining for a work entry: the work is wrapped in an otherwise empty
        /// InventoryItemTableDto so the same GetDisplayValue lookup serves both overloads, with
        /// false instead of true as the third argument.
        /// </summary>
        private string GetFeatureLabel(List<DataItem> labelItems, WorkTableDto work)
        {
            var label = "";
            foreach (var labelItem in labelItems)
            {
                var result = DataExport.GetDisplayValue(labelItem, new InventoryItemTableDto { Work = work }, false);
                if (!string.IsNullOrEmpty(result))
                {
                    if (label.Length > 0) label += Environment.NewLine;
                    label += result;
                }
            }

            return label;
        }

        /// <summary>
        /// Only acts once a view is attached. Styles are applied before the map is handed to
        /// MapControl, so the control gets the map with the current settings; a null Map clears the
        /// control's map.
        /// </summary>
        private void SetMap()
        {
            if (_view != null)
            {
                if (Map != null)
                {
                    SetInventoryItemLayerStyles();
                    SetGpsLayerStyles();
                    Map.Home = OnMapHome;
                    MapControl.Map = Map;
                }
                else
                {
                    MapControl.Map = null;
                }
            }
        }

        /// <summary>
        /// With showAll it goes to the whole layer's envelope. Otherwise it goes to the combined
        /// box of the selected items that have a tree feature. It falls back to the whole layer
        /// only when nothing is selected and edit mode is off. A selection whose items all lack
        /// features moves nothing, and a missing or disabled layer makes the call do nothing.
        /// </summary>
        private void NavigateToInventoryItems(bool showAll = false)
            {
                if (_inventoryItemLayer != null && _inventoryItemLayer.Enabled)
                    {
                    if (showAll)
                    {
                        NavigateTo(_inventoryItemLayer.Envelope);
                        return;
                    }

                    var selectedFeatures = _selectedInventoryItems.Where(x => _loadedInventoryItems.ContainsKey(x)).Select(x => _loadedInventoryItems[x]).Where(x => x != null).ToList();
                    if (selectedFeatures.Count > 0)
                    {
                        // The box is built from the bounding boxes of all selected features; for
                        // boxes (0,0)-(1,1) and (2,2)-(3,3) it spans (0,0)-(3,3).
                        var box = new BoundingBox(selectedFeatures.Select(x => x.Geometry.BoundingBox));
                        NavigateTo(box);
                    }
                    else if (!IsEditModeActive && _selectedInventoryItems.Count == 0)
                    {
                        NavigateTo(_inventoryItemLayer.Envelope);
                    }
                }
            }

        /// <summary>
        /// Copies the tree and work-marker settings into the style objects shared with the tree
        /// layer, then marks the layer changed so it redraws. Tree settings are skipped when no
        /// tree icon set is returned, and the existing style values then stay in place.
        /// </summary>
        private void SetInventoryItemLayerStyles()
        {
            var treeMarkerIconCollection = Tools.GetSelectedTreeMarkerIconSet();
            if (treeMarkerIconCollection != null)
            {
                var broadleafPath = SKPath.ParseSvgPathData(treeMarkerIconCollection.Broadleaf.Data);
                var coniferPath = SKPath.ParseSvgPathData(treeMarkerIconCollection.Conifer.Data);

                _treeMarkerStyle.BroadleafPath = broadleafPath;
                _treeMarkerStyle.ConiferPath = coniferPath;
                // Percent settings are divided by 100f as floats, so 75 becomes 0.75f; integer
                // division would turn every value below 100 into 0.
                _treeMarkerStyle.Opacity = Program.Settings.MapTreeMarkersOpacity / 100f;
                _treeMarkerStyle.GroupOpacity = Program.Settings.MapGroupOpacity / 100f;
                _treeMarkerStyle.Size = Program.Settings.MapTreeMarkersSize;
                _treeMarkerStyle.ScalingEnabled = Program.Settings.MapTreeMarkersDiameterScale;
                // True for icon indices 0 to 3 and false for 4 and above.
                _treeMarkerStyle.PointToCenter = Program.Settings.MapTreeMarkersIconIndex < 4;

                _treeMarkerStyle.Color = Program.Settings.MapTreeMarkersColor.ToMapsui();
                _treeMarkerStyle.GroupColor = Program.Settings.MapTreeMarkersGroupColor.ToMapsui();
                _treeMarkerStyle.SelectedColor = Program.Settings.MapTreeMarkersSelectedColor.ToMapsui();
                _treeMarkerStyle.FilteredColor = Program.Settings.MapTreeMarkersFilteredColor.ToMapsui();

                _treeMarkerStyle.LabelVisibility = Program.Settings.MapTreeMarkersLabelVisibility;
                _treeMarkerStyle.LabelOpacity = Program.Settings.MapTreeMarkersLabelOpacity / 100f;
                _treeMarkerStyle.LabelColor = Program.Settings.MapTreeMarkersLabelColor.ToMapsui();
                _treeMarkerStyle.LabelBorderColor = Program.Settings.MapTreeMarkersLabelBorderColor.ToMapsui();
                _treeMarkerStyle.LabelFontSize = Program.Settings.MapTreeMarkersLabelFontSize;
                _treeMarkerStyle.LabelPosition = Program.Settings.MapTreeMarkersLabelPosition;
                _treeMarkerStyle.LabelRotation = Program.Settings.MapTreeMarkersLabelRotation;
                _treeMarkerStyle.LabelDistance = Program.Settings.MapTreeMarkersLabelDistance;
                _treeMarkerStyle.LabelDistanceEdge = Program.Settings.MapTreeMarkersLabelDistanceEdge;
                _treeMarkerStyle.LabelGroupArea = Program.Settings.MapTreeMarkersLabelGroupArea;

                _treeMarkerStyle.GroupCorners = Program.Settings.MapTreeMarkersCorners; 
            }

            var tagIconPath = Tools.GetSelectedTagMarkerIconPath();
            if (tagIconPath != null)
            {
                _tagMarkerStyle.Opacity = Program.Settings.MapTreeWorkTagOpacity / 100f;
                _tagMarkerStyle.Visibility = Program.Settings.MapTreeWorkTagVisibility;
                _tagMarkerStyle.WorkState = Program.Settings.MapTreeWorkTagWorkState;

                _tagMarkerStyle.IconPath = SKPath.ParseSvgPathData(tagIconPath); 
                _tagMarkerStyle.Size = Program.Settings.MapTreeWorkTagSize;

                _tagMarkerStyle.Color = Program.Settings.MapTreeWorkTagColor.ToMapsui();
                _tagMarkerStyle.SelectedColor = Program.Settings.MapTreeWorkTagSelectedColor.ToMapsui();

                _tagMarkerStyle.LabelVisibility = Program.Settings.MapTreeWorkTagLabelVisibility;
                _tagMarkerStyle.LabelPosition = Program.Settings.MapTreeWorkTagLabelPosition;
                _tagMarkerStyle.LabelFontSize = Program.Settings.MapTreeWorkTagLabelFontSize;
                _tagMarkerStyle.LabelOpacity = Program.Settings.MapTreeWorkTagLabelOpacity / 100f;
                _tagMarkerStyle.LabelRotation = Program.Settings.MapTreeWorkTagLabelRotation;
                _tagMarkerStyle.LabelDistance = Program.Settings.MapTreeWorkTagLabelDistance;
                _tagMarkerStyle.LabelDistanceEdge = Program.Settings.MapTreeWorkTagLabelDistanceEdge;
                _tagMarkerStyle.LabelColor = Program.Settings.MapTreeWorkTagLabelColor.ToMapsui();
                _tagMarkerStyle.LabelBorderColor = Program.Settings.MapTreeWorkTagLabelBorderColor.ToMapsui();
            }

            // Runs even when no icon set was found, so the layer is marked changed in every case.
            _inventoryItemLayer.DataHasChanged();
        }

        /// <summary>
        /// Updates the GPS marker style only when an icon path is returned; otherwise the style
        /// keeps its values and the GPS layer is not marked changed.
        /// </summary>
        private void SetGpsLayerStyles()
        {
            var gpsIconPath = Tools.GetSelectedGpsMarkerIconPath();
            if (gpsIconPath != null)
            {
                var skiaPath = SKPath.ParseSvgPathData(gpsIconPath);
                _gpsMarkerStyle.IconPath = skiaPath;
                _gpsMarkerStyle.Color = Program.Settings.MapGpsMarkerColor.ToMapsui();
                _gpsMarkerStyle.Opacity = Program.Settings.MapGpsMarkerOpacity / 100f;
                _gpsMarkerStyle.Size = Program.Settings.MapGpsMarkerSize;

                _gpsLayer.DataHasChanged();
            }
        }

        /// <summary>
        /// Builds a new widget from the current settings on every call; Opacity is the percent
        /// setting divided by 100f, and Enabled comes from the visibility setting.
        /// </summary>
        private CenterMarkerWidget CreateCenterMarkerWidget()
        {
            var widget = new CenterMarkerWidget
            {
                Size = Program.Settings.MapCenterMarkerSize,
                Color = Program.Settings.MapCenterMarkerColor.ToMapsui(),
                Opacity = Program.Settings.MapCenterMarkerOpacity / 100f,
                SvgPath = Tools.GetSelectedCenterMarkerIconPath(),
                Enabled = Program.Settings.MapCenterMarkerVisible
            };
            return widget;
        }

        /// <summary>
        /// Stacks the bottom widgets from fixed base margins: zoom 10, scale bar 5, scale 5. An
        /// enabled scale bar adds 30 to the zoom widget, and an enabled scale widget adds 15 to
        /// both zoom and scale bar. With both enabled the result is zoom 55, scale bar 20, scale 5.
        /// </summary>
        private void SetWidgetStack()
        {
            _zoomInOutWidget.MarginY = 10;
            _scaleBarWidget.MarginY = 5;
            _scaleWidget.MarginY = 5;
            if (_scaleBarWidget != null && _scaleBarWidget.Enabled)
            {
                _zoomInOutWidget.MarginY += 30;
            }
            if (_scaleWidget != null && _scaleWidget.Enabled)
            {
                _zoomInOutWidget.MarginY += 15;
                _scaleBarWidget.MarginY += 15;
            }
        }

        /// <summary>
        /// Creates the toolbar controls and appends them to ToolbarItems; the order of the Add
        /// calls is the order in the toolbar. Back starts disabled, and forward, GPS location and
        /// undo start collapsed. Tooltips are set through localization keys rather than literal
        /// text.
        /// </summary>
        private void InitToolbarItems()
        {
            _backButton = new Button
            {
                Content = new PackIconMaterial { Kind = PackIconMaterialKind.ArrowLeft, Width = 16 },
                IsEnabled = false
            };
            LocalizationHelper.Localize(_backButton, "MapBack", "ToolTip");
            _backButton.Click += BackButtonClick;
            ToolbarItems.Add(_backButton);

            _forwardButton = new Button
            {
                Content = new PackIconMaterial { Kind = PackIconMaterialKind.ArrowRight, Width = 16 },
                Visibility = Visibility.Collapsed
            };
            LocalizationHelper.Localize(_forwardButton, "MapForward", "ToolTip");
            _forwardButton.Click += ForwardButtonClick;
            ToolbarItems.Add(_forwardButton);

            var btnEditMode = new PopupBox
            {
                Style = (Style)Application.Current.Resources["MapEditModeSelector"],
                DataContext = this
            };
            LocalizationHelper.Localize(btnEditMode, "EditMode", "ToolTip");
            // PreviewMouseDown runs before the popup box handles the click. While edit mode is
            // active, a click on a toggle button or icon switches edit mode off, and marking the
            // event handled keeps the popup from acting on that click.
            btnEditMode.PreviewMouseDown += (o, e) =>
            {
                if (IsEditModeActive)
                {
                    if (e.Source is ToggleButton || e.Source is ISiIcon)
                    {
                        SetEditMode(MapEditMode.Off);
                        e.Handled = true;
                    }
                }
            };
            ToolbarItems.Add(btnEditMode);

            _gpsLocationButton = new Button
            {
                Content = new PackIconMaterial { Kind = PackIconMaterialKind.MapMarker },
                Foreground = new SolidColorBrush(Colors.Green),
                Visibility = Visibility.Collapsed,
            };
            LocalizationHelper.Localize(_gpsLocationButton, "GpsLocation", "ToolTip");
            _gpsLocationButton.Click += GpsLocationButtonClick;
            ToolbarItems.Add(_gpsLocationButton);


            _undoEditButton = new Button
            {
                Content = new ISiIcon { Kind = ISiIconKind.PencilBack, Width = 22 },
                Foreground = (Brush)Application.Current.Resources["HighlightItemBrush"],
                Visibility = Visibility.Collapsed
            };
            LocalizationHelper.Localize(_undoEditButton, "UndoEditStep", "ToolTip");
            _undoEditButton.Click += UndoEditButtonClick;
            ToolbarItems.Add(_undoEditButton);

            var btnZoomAll = new Button
            {
                Content = new PackIconMaterial { Kind = PackIconMaterialKind.Fullscreen }
            };
            LocalizationHelper.Localize(btnZoomAll, "ZoomAllInventoryItems", "ToolTip");
            btnZoomAll.Click += ZoomAllButtonClick;
            ToolbarItems.Add(btnZoomAll);

            // The GPS switch gets its behaviour from its style, with this view-model as
            // DataContext, so it needs no click handler here.
            var btnGpsSwitch = new ToggleButton
            {
                Style = (Style) Application.Current.Resources["GpsSwitchStyle"],
                DataContext = this
            };
            LocalizationHelper.Localize(btnGpsSwitch, "GpsSwitch", "ToolTip");
            ToolbarItems.Add(btnGpsSwitch);

            var btnCreateInventoryItem = new ToggleButton
            {
                Width = 30,
                Height = 30,
                Margin = new Thickness(5, 0, 0, 0),
                Style = (Style)Application.Current.Resources["FlatAccentToggleButton"],
                Content = new PackIconMaterial { Kind = PackIconMaterialKind.PlusCircleOutline }
            };
            LocalizationHelper.Localize(btnCreateInventoryItem, "DrawSwitch", "ToolTip");
            // IsChecked binds two-way by default, so toggling the button writes DrawMode back to
            // this view-model and changes to DrawMode update the button.
            var createActionBinding = new Binding("DrawMode") { Source = this };
            BindingOperations.SetBinding(btnCreateInventoryItem, ToggleButton.IsCheckedProperty, createActionBinding);
            ToolbarItems.Add(btnCreateInventoryItem);

            var btnCreateAction = new ContentPresenter
            {
                Style = (Style) Application.Current.Resources["DrawingToolsPanel"],
            };
            ToolbarItems.Add(btnCreateAction);

            var btnPrint = new Button
            {
                Content = new PackIconMaterial { Kind = PackIconMaterialKind.Printer }
            };
            LocalizationHelper.Localize(btnPrint, "MapPrint", "ToolTip");
            btnPrint.Click += PrintButtonClick;
            ToolbarItems.Add(btnPrint);

            var btnSnapshot = new Button
            {
                Content = new PackIconMaterial { Kind = PackIconMaterialKind.Camera }
            };
            LocalizationHelper.Localize(btnSnapshot, "MapScreenshot", "ToolTip");
            btnSnapshot.Click += ScreenshotButtonClick;
            ToolbarItems.Add(btnSnapshot);

            //Tooltip Switch
            var btnTooltipSwitch = new ToggleButton
            {
                Width = 30,
                Height = 30,
                Margin = new Thickness(5, 0, 0, 0),
                Style = (Style)Application.Current.Resources["FlatAccentToggleButton"],
                Content = new PackIconModern() { Kind = PackIconModernKind.MessageBubble, Width = 18 }
            };
            LocalizationHelper.Localize(btnTooltipSwitch, "TooltipSwitch", "ToolTip");
            //Bindings
            var tooltipModeToggleButtonBinding = new Binding("TooltipMode") { Source = this };
            BindingOperations.SetBinding(btnTooltipSwitch, ToggleButton.IsCheckedProperty, tooltipModeToggleButtonBinding);
            ToolbarItems.Add(btnTooltipSwitch);
        }


        /// <summary>
        /// When the geocode result has a bounding box, the map first goes to that box and then to
        /// the result's point. Without a box it goes straight to the point, passing the fixed value
        /// 17.
        /// </summary>
        private void ShowSearchResponse(GeocodeResponse response)
        {
            if (response.BoundingBox != null)
            {
                var boundingBox = response.BoundingBox.Value;
                NavigateTo(boundingBox.minLatitude, boundingBox.maxLatitude, boundingBox.minLongitude, boundingBox.maxLongitude);
                NavigateTo(response.Latitude, response.Longitude);
            }
            else
            {
                NavigateTo(response.Latitude, response.Longitude, 17);
            }
        }

        /// <summary>
        /// A click on a tree selects it through the list control, adding to the selection when
        /// Shift is held, and a plain click also clears the marker selection. A click on a marker
        /// selects that marker, adding with Shift. Any other feature, or a tree feature without an
        /// item, changes nothing.
        /// </summary>
        private void SelectFeature(IFeature feature)
        {
            //Alle Features werden als Liste übergeben, wenn nur das Feature zurück zum SelectionChanged des InventoryItemListControl
            //übergeben wird, wird Navigation ausgeführt --> das vermeiden mit _doNotNavigateAfterSelection

            if (feature is TreeFeature treeFeature && treeFeature.InventoryItem != null)
            {

                // Clicking the only selected tree again without Shift returns early, so the list
                // selection is not reapplied and the markers stay selected.
                if (_selectedInventoryItems.Count == 1 && _selectedInventoryItems.First().Guid == treeFeature.InventoryItem.Guid && Keyboard.Modifiers != ModifierKeys.Shift)
                    return;

                _doNotNavigateAfterSelection = true;
                Parent.ProjectDetail.InventoryItemListControl.SelectInventoryItem(treeFeature.InventoryItem.Guid, Keyboard.Modifiers == ModifierKeys.Shift);

                if (Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    SelectTags(null, false);
                }

            }
            else if (feature is TagFeature tagFeature)
            {
                SelectTags(new List<TagFeature>() { tagFeature }, Keyboard.Modifiers == ModifierKeys.Shift);
            }
        }

        /// <summary>
        /// Handles a list of features at once: trees are selected in the list control in a single
        /// call, and the list selection is left as it is when the list holds no trees. SelectTags
        /// is always called, with an empty list too, and never in adding mode.
        /// </summary>
        private void SelectFeatures(List<IFeature> features)
        {
            //Bäume
            var invGuids = features.OfType<TreeFeature>().Where(x => x.InventoryItem != null)
                .Select(x => x.InventoryItem.Guid).ToList();
            if (invGuids.Count > 0)
            {
                _doNotNavigateAfterSelection = true;
                Parent.ProjectDetail.InventoryItemListControl.SelectInventoryItems(invGuids);
            }

            //Arbeitsmarkierung
            var tagFeatures = features.OfType<TagFeature>().ToList();
            SelectTags(tagFeatures, false);
        }
    }
}
