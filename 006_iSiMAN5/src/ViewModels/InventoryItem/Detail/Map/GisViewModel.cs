/*
 * Runs the map panel for inventory items and tags: it builds the map layers, styles and widgets,
 * keeps the map's interaction modes and its navigation buttons in step, and moves or searches the
 * map on request. The constructor creates the item, label, vertex, GPS and draw layers and wires
 * change handlers. These handlers keep tooltip, edit and draw modes from running together, and
 * they keep the undo, back and forward buttons in line with their history stacks. Nothing
 * map-related can happen until AttachView receives a GisView. It then registers the custom Skia
 * renderers, builds the map and creates the edit, selection and draw managers over the shared
 * layers. The navigation and search methods turn WGS84 coordinates into map coordinates, do
 * nothing without a view or map, and log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Timers;
using System.ComponentModel;
using System.Linq;

using Caliburn.Micro;
using Nominatim.API.Geocoders;
using Nominatim.API.Models;

using Mapsui;
using Mapsui.Fetcher;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.Styles.Thematics;
using Mapsui.UI.Wpf;
using Mapsui.Utilities;
using Mapsui.Widgets;
using Mapsui.Widgets.ScaleBar;
using Mapsui.Widgets.Zoom;

using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Drawing;
using iSiMAN5.App.Controls.Map.Editing;
using iSiMAN5.App.Controls.Map.Features;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Controls.Map.Rendering;
using iSiMAN5.App.Controls.Map.Styles;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.InventoryItem.Create;
using iSiMAN5.Views.InventoryItem.Detail.Map;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using GeocodeResponse = Nominatim.API.Models.GeocodeResponse;
using SkiaSharp;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    using BoundingBox = Mapsui.Geometries.BoundingBox;

    internal partial class GisViewModel : MapControlBase, IViewAware
    {
        #region Constants

        private const double MIN_ZOOM_LIMIT = 0.004;
        private const double MAX_ZOOM_LIMIT = 157000;
        private const double MIN_NAVIGATION_ZOOM = 0.29858214173896613;

        /// <summary>
        /// Fixed names given to the layer fields below; being internal, other types in the assembly
        /// can match layers by these names.
        /// </summary>
        internal const string INVENTORY_ITEMS_LAYER_NAME = "$InventoryItemsLayer$";
        internal const string INVENTORY_ITEMS_LABEL_LAYER_NAME = "$InventoryItemsLabelLayer$";
        internal const string VERTEX_LAYER_NAME = "$VertexLayer$";
        internal const string GPS_LAYER_NAME = "$GpsLayer$";
        internal const string DRAW_LAYER_NAME = "$DrawLayer$";

        #endregion

        #region Fields

        /// <summary>
        /// Single-shot System.Timers timers: each Start fires Elapsed once, after 200 ms or 500 ms,
        /// on a thread-pool thread, so their handlers run off the UI thread.
        /// </summary>
        private readonly Timer _viewportChangedTimer = new Timer(200) { AutoReset = false };
        private readonly Timer _logPositionTimer = new Timer(500) { AutoReset = false };

        private readonly CenterMarkerWidget _centerMarkerWidget;
        private readonly ZoomInOutWidget _zoomInOutWidget;
        private ScaleBarWidget _scaleBarWidget;
        private ScaleWidget _scaleWidget;

        /// <summary>
        /// Maps each loaded item row to the tree feature drawn for it, so lookups depend on how
        /// InventoryItemTableDto defines equality.
        /// </summary>
        private readonly Dictionary<InventoryItemTableDto, TreeFeature> _loadedInventoryItems = new Dictionary<InventoryItemTableDto, TreeFeature>();
        private readonly List<InventoryItemTableDto> _selectedInventoryItems = new List<InventoryItemTableDto>();
        private readonly List<InventoryItemTableDto> _filteredInventoryItems = new List<InventoryItemTableDto>();
        /// <summary>
        /// Holds both tree and tag features; the null style is replaced in the constructor by a
        /// theme that picks a marker style per feature type.
        /// </summary>
        private readonly MemoryLayer _inventoryItemLayer = new MemoryLayer
        {
            Name = INVENTORY_ITEMS_LAYER_NAME,
            IsMapInfoLayer = true,
            Enabled = true,
            Style = null
        };
        private readonly LabelLayer _inventoryItemLabelLayer;

        private readonly List<TagFeature> _loadedTags = new List<TagFeature>();
        private readonly List<TagFeature> _selectedTags = new List<TagFeature>();

        private bool _doNotNavigateAfterSelection;
        private bool _revertingPosition;

        /// <summary>
        /// Starts disabled; the edit and draw managers both receive this same instance for their
        /// vertex handles.
        /// </summary>
        private readonly VertexLayer _vertexLayer = new VertexLayer
        {
            Name = VERTEX_LAYER_NAME,
            IsMapInfoLayer = true,
            Enabled = false
        };

        /// <summary>
        /// Visibility is read from the settings only once, when the field is initialized.
        /// </summary>
        private readonly WritableLayer _gpsLayer = new WritableLayer
        {
            Name = GPS_LAYER_NAME,
            IsMapInfoLayer = true,
            Enabled = iSiMAN5.App.Program.Settings.MapGpsEnabled
        };
        /// <summary>
        /// A single marker feature is kept for the GPS position rather than one per fix.
        /// </summary>
        private readonly Feature _gpsMarker = new Feature();

        /// <summary>
        /// Gets its own MemoryProvider; the draw manager and the selection manager are both given
        /// this layer.
        /// </summary>
        private readonly MemoryLayer _drawLayer = new MemoryLayer
        {
            Name = DRAW_LAYER_NAME,
            IsMapInfoLayer = true,
            Enabled = true,
            DataSource = new MemoryProvider()
        };

        private bool _tooltipMode;
        private bool _drawMode;
        private DrawManager _drawManager;

        private bool _drawingToolsVisible;
        private bool _lockAngle;
        private string _lockLengthString;

        /// <summary>
        /// Each entry is one list of objects; the Count change notification of this stack decides
        /// whether the undo button is shown.
        /// </summary>
        private readonly ObservableStack<List<object>> _editHistory = new ObservableStack<List<object>> { MaxSize = 50 };
        /// <summary>
        /// The latest save of an edit pushed onto _editHistory; undo waits for it before it saves.
        /// </summary>
        private Task _editSave = Task.CompletedTask;
        /// <summary>
        /// Null until a position is stored; the back and forward stacks hold the same
        /// point-and-number pairs.
        /// </summary>
        private ValueTuple<Mapsui.Geometries.Point, double>? _viewportLastLocation;
        private readonly ObservableStack<ValueTuple<Mapsui.Geometries.Point, double>> _backLog = new ObservableStack<ValueTuple<Mapsui.Geometries.Point, double>> { MaxSize = 50 };
        private readonly ObservableStack<ValueTuple<Mapsui.Geometries.Point, double>> _forwardLog = new ObservableStack<ValueTuple<Mapsui.Geometries.Point, double>> { MaxSize = 50 };

        private readonly TreeMarkerStyle _treeMarkerStyle = new TreeMarkerStyle();
        private readonly TagMarkerStyle _tagMarkerStyle = new TagMarkerStyle();
        private readonly GpsMarkerStyle _gpsMarkerStyle = new GpsMarkerStyle();

        private Button _undoEditButton;
        private Button _backButton;
        private Button _forwardButton;
        private Button _gpsLocationButton;

        private List<EditMode> _editModes;
        private EditMode _selectedEditMode;
        private Mapsui.Map _map;
        private TooltipViewModel _tooltipViewModel;
        private EditManager _editManager;
        private SelectionManager _selectionManager;

        private InventoryItemAddViewModel _inventoryItemAddViewModel;
        private Guid? _addTagWorkGuid;
        private List<Guid> _loadedLevels;

        #endregion

        protected GisView _view;

        public GisViewModel(IDatabase database, MapViewModel parent) : base(database, parent)
        {
            Tools = new GisToolsViewModel(this);
            LocalizationHelper.Localize(this, "GisToolsSettings", "ToolsTitle");

            // Vytvorenie vrstvy s popisnymi textami
            _inventoryItemLabelLayer = new LabelLayer(_inventoryItemLayer)
            {
                Name = INVENTORY_ITEMS_LABEL_LAYER_NAME
            };

            // Nastavenie stylu pre vrstvu prvkov podla ich typu
            _inventoryItemLayer.Style = new ThemeStyle(x =>
            {
                // Features that are neither trees nor tags get no style from this theme.
                if (x is TreeFeature)
                    return _treeMarkerStyle;
                if (x is TagFeature)
                    return _tagMarkerStyle;
                return null;
            });

            _gpsLayer.Style = _gpsMarkerStyle;

            // Vytvorenie controliek, ktore maju nastaveny fixed rozmer
            _centerMarkerWidget = CreateCenterMarkerWidget();
            // Visibility of the zoom buttons comes from the settings at construction.
            _zoomInOutWidget = CreateZoomInOutWidget();
            _zoomInOutWidget.Enabled = iSiMAN5.App.Program.Settings.MapZoomWidgetVisible;

            // Keeps the modes apart: turning edit mode on switches tooltip and draw mode off, and
            // turning tooltip mode on switches draw mode off and asks SetEditMode for Off. Turning
            // draw mode on is passed to DrawModeChanged only. The handler is async void, so a
            // failure in EditModeChanged is not seen by whoever set the property.
            PropertyChanged += async (o, e) =>
            {
                // Raised by the Map setter, so each new map assigned in AttachView is passed to
                // SetMap.
                if (e.PropertyName == nameof(Map))
                {
                    SetMap();
                }
                else if (e.PropertyName == nameof(IsEditModeActive))
                {
                    if (IsEditModeActive)
                    {
                        TooltipMode = false;
                        DrawMode = false;
                    }
                }
                else if (e.PropertyName == nameof(TooltipMode))
                {
                    if (TooltipMode)
                    {
                        DrawMode = false;
                        SetEditMode(MapEditMode.Off);
                    }
                }
                else if (e.PropertyName == nameof(EditMode))
                {
                    // EditMode has no setter; it is raised from SelectedEditMode's setter.
                    await EditModeChanged();
                }
                else if (e.PropertyName == nameof(DrawMode))
                {
                    DrawModeChanged();
                }
            };


            Tools.PropertyChanged += Tools_PropertyChanged;

            // Ak je zoznam historie vymodifikovany, tak ak je potrebne skryvame/zobrazujeme tlacitko pre UNDO posledneho vymodifikovaneho prvku
            _editHistory.PropertyChanged += (o, e) =>
            {
                // The buttons stay null until the toolbar is built, and changes before that are
                // ignored. The visibility is set through Execute.OnUIThread because WPF controls
                // may only be touched on the UI thread.
                if (e.PropertyName == nameof(_editHistory.Count) && _undoEditButton != null)
                {
                    Execute.OnUIThread(() =>
                    {
                        _undoEditButton.Visibility = _editHistory.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
                    });
                }
            };

            // Ak je zoznam navigacie dozadu zmeneny, tak ak je potrebne povolujeme/zakazujeme tlacitko spat
            _backLog.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(_backLog.Count) && _backButton != null)
                {
                    Execute.OnUIThread(() =>
                    {
                        // The back button is disabled when its stack is empty, while the forward
                        // button below is collapsed instead.
                        _backButton.IsEnabled = _backLog.Count > 0;
                    });
                }
            };

            // Ak je zoznam navigacie dopredu zmeneny, tak ak je potrebne zobrazujeme/skryvame tlacitko dopredu
            _forwardLog.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(_forwardLog.Count) && _forwardButton != null)
                {
                    Execute.OnUIThread(() =>
                    {
                        _forwardButton.Visibility = _forwardLog.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    });
                }
            };

            GpsManager.PropertyChanged += GpsManager_PropertyChanged;
            GpsManager.LocationChanged += GpsManager_LocationChanged;

            // Timer pre udalost zmeny velkosti mapy
            _viewportChangedTimer.Elapsed += ViewportChangedElapsed;
            _logPositionTimer.Elapsed += LogPosition;

            iSiMAN5.App.Program.ThemeHelper.PrimaryColorChanged += PrimaryColorChanged;
            iSiMAN5.App.Program.Settings.PropertyChanged += Settings_PropertyChanged;

            // Subscribes to the item list of the ancestor three Parent steps up.
            Parent.Parent.Parent.InventoryItemListControl.PropertyChanged += InventoryItemListControlPropertyChanged;

            // Edit modes and toolbar items are created on the UI thread, because the constructor
            // may not run there.
            Execute.OnUIThread(() =>
            {
                InitEditModes();
                InitToolbarItems();
            });
        }

        public GisToolsViewModel Tools
        {
            // The base property holds the tools; the cast with as gives null if it holds a
            // different type.
            get { return base.Tools as GisToolsViewModel; }
            internal set
            {
                if (Equals(Tools, value)) return;
                base.Tools = value;
                OnPropertyChanged();
            }
        }

        public bool TooltipMode
        {
            get { return _tooltipMode; }
            set
            {
                if (_tooltipMode == value) return;
                _tooltipMode = value;
                // MapCursor is derived from this flag, so its change is raised as well.
                OnPropertyChanged(nameof(MapCursor));
                OnPropertyChanged();
            }
        }

        public bool DrawMode
        {
            get { return _drawMode; }
            set
            {
                if (_drawMode == value) return;
                _drawMode = value;
                OnPropertyChanged();
            }
        }

        public Cursor MapCursor
        {
            get
            {
                if (TooltipMode)
                    return Cursors.Help;
                return Cursors.Arrow;
            }
        }

        public GpsManager GpsManager => Parent.GpsManager;

        public DrawManager DrawManager
        {
            get { return _drawManager; }
            set
            {
                if (Equals(_drawManager, value)) return;
                _drawManager = value;
                OnPropertyChanged();
            }
        }

        private TooltipViewModel TooltipVM
        {
            get
            {
                // Created on first use with the Database and Parent.Project current at that
                // moment; later changes to the project do not recreate it.
                if (_tooltipViewModel == null)
                {
                    _tooltipViewModel = new TooltipViewModel(Database, Parent.Project);
                }
                return _tooltipViewModel;
            }
        }

        public bool DrawingToolsVisible
        {
            get { return _drawingToolsVisible; }
            set
            {
                if (_drawingToolsVisible == value) return;
                _drawingToolsVisible = value;
                OnPropertyChanged();
            }
        }

        public bool LockAngle
        {
            get { return _lockAngle; }
            set
            {
                if (_lockAngle == value) return;
                _lockAngle = value;
                OnPropertyChanged();
            }
        }

        public string LockLengthString
        {
            get { return _lockLengthString; }
            set
            {
                // The string is the stored value; LockLength is derived from it, so both
                // notifications are raised.
                if (string.Equals(_lockLengthString, value)) return;
                _lockLengthString = value;
                OnPropertyChanged(nameof(LockLength));
                OnPropertyChanged();
            }
        }

        public double? LockLength
        {
            get
            {
                var s = LockLengthString;
                if (s == null) return null;
                // Null text gives null; any other text is converted by TryConvert.
                return s.TryConvert<double?>();
            }
            set
            {
                if (Equals(LockLength, value)) return;
                // Writes through LockLengthString using ToString in the current culture, for
                // example 2.5 becomes "2.5" or "2,5". That setter already raises LockLength, so
                // this second notification repeats it.
                LockLengthString = value?.ToString();
                OnPropertyChanged();
            }
        }

        public WindowViewModelBase ParentWindow => Parent.ParentWindow;

        private EditManager EditManager
        {
            get { return _editManager; }
            set
            {
                if (Equals(_editManager, value)) return;
                _editManager = value;
                OnPropertyChanged();
            }
        }

        private SelectionManager SelectionManager
        {
            get { return _selectionManager; }
            set
            {
                if (Equals(_selectionManager, value)) return;
                _selectionManager = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With no mode selected, the map counts as Off.
        /// </summary>
        public MapEditMode EditMode => SelectedEditMode?.Mode ?? MapEditMode.Off;

        public bool IsEditModeActive => EditMode != MapEditMode.Off;

        public List<EditMode> EditModes
        {
            get { return _editModes; }
            private set
            {
                if (Equals(EditModes, value)) return;
                _editModes = value;
                OnPropertyChanged();
            }
        }

        public EditMode SelectedEditMode
        {
            get { return _selectedEditMode; }
            set
            {
                if (Equals(_selectedEditMode, value)) return;
                _selectedEditMode = value;
                // Raising EditMode and IsEditModeActive here is what runs EditModeChanged and the
                // mode exclusion in the constructor's handler, in that order.
                OnPropertyChanged(nameof(EditMode));
                OnPropertyChanged(nameof(IsEditModeActive));
                OnPropertyChanged(nameof(SelectedEditMode));
            }
        }

        internal Mapsui.Map Map
        {
            get { return _map; }
            set
            {
                if (Equals(_map, value)) return;
                _map = value;
                OnPropertyChanged();
            }
        }

        private InventoryItemAddViewModel InventoryItemAddViewModel
        {
            get
            {
                // Created lazily with SaveToDatabase false.
                if (_inventoryItemAddViewModel == null)
                {
                    _inventoryItemAddViewModel = new InventoryItemAddViewModel(Database, Parent.Project, null, true)
                    {
                        SaveToDatabase = false
                    };
                }
                return _inventoryItemAddViewModel;
            }
        }

        /// <summary>
        /// Null while no GisView is attached; the public methods check _view before using it.
        /// </summary>
        internal MapControl MapControl => _view?.MapControl;

        public async void AttachView(object view, object context = null)
        {
            // Only a GisView that differs from the current one is handled, so attaching the same
            // view twice does not build a second map or second managers.
            if (view is GisView v && _view != v)
            {
                _view = v;

                ViewAttached?.Invoke(this, new ViewAttachedEventArgs { Context = context, View = view });

                // Custom renderers are registered by widget and style type before the map is
                // created, so the first render already uses them.
                MapControl.Renderer.WidgetRenders[typeof(CenterMarkerWidget)] = new CenterMarkerWidgetSkiaRenderer();
                MapControl.Renderer.WidgetRenders[typeof(ScaleWidget)] = new ScaleWidgetSkiaRenderer();
                MapControl.Renderer.WidgetRenders[typeof(Mapsui.Widgets.Hyperlink)] = new HyperlinkRenderer();
                MapControl.Renderer.StyleRenderers[typeof(TreeMarkerStyle)] = new TreeMarkerRenderer();
                MapControl.Renderer.StyleRenderers[typeof(TagMarkerStyle)] = new TagMarkerRenderer();
                MapControl.Renderer.StyleRenderers[typeof(GpsMarkerStyle)] = new GpsMarkerRenderer();
                MapControl.Renderer.StyleRenderers[typeof(iSiMAN5.App.Controls.Map.Styles.RasterStyle)] = new RasterRenderer();
                MapControl.Renderer.StyleRenderers[typeof(RotatingLabelStyle)] = new RotatingLabelRenderer();
                // A weak handler, so the viewport's event does not keep this view model alive.
                WeakEventManager<IReadOnlyViewport, PropertyChangedEventArgs>.AddHandler(MapControl.Viewport, "ViewportChanged", ViewportChanged);
                // Assigning Map runs SetMap through the constructor's handler; the managers below
                // exist only after this await finishes, and until then EditManager,
                // SelectionManager and DrawManager are null.
                Map = await CreateMap();

                // The edit and draw managers share _vertexLayer, and both get Tools for their
                // settings.
                EditManager = new EditManager(_inventoryItemLayer, _vertexLayer, MapControl, Tools);
                EditManager.EditFinished += EditManagerEditFinished;
                EditManager.AddFinished += EditManagerAddFinished;
                EditManager.WaitingForLocationChanged += (o, e) =>
                {
                    UpdateGpsLocationButtonVisibility();
                };

                // Selection works over the item layer and the draw layer together.
                SelectionManager = new SelectionManager(new List<BaseLayer> { _inventoryItemLayer, _drawLayer }, MapControl);
                SelectionManager.SelectionFinished += SelectionManagerSelectionFinished;

                DrawManager = new DrawManager(_drawLayer, _vertexLayer, MapControl, Tools);
            }
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        public void NavigateTo(double latitude, double longitude, int? zoomLevel = null)
        {
            try
            {
                if (_view != null && Map != null)
                {
                    // WgsToSm takes longitude first, then latitude.
                    var center = iSiMAN5.App.Program.Transformation.WgsToSm(longitude, latitude);
                    var resolution = MapControl.Viewport.Resolution;
                    // The current resolution is kept unless zoomLevel is an index inside
                    // Map.Resolutions: with 20 resolutions, level 5 uses Resolutions[5], and level
                    // 25 keeps the present zoom. A negative level throws inside the try and is
                    // only logged.
                    if (zoomLevel.HasValue && Map.Resolutions != null && Map.Resolutions.Count > zoomLevel.Value)
                    {
                        resolution = Map.Resolutions[zoomLevel.Value];
                    }

                    MapControl.Navigator.NavigateTo(center, resolution);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public void NavigateTo(double minLatitude, double maxLatitude, double minLongitude, double maxLongitude)
        {
            try
            {
                // The min corner is built from the two minimums and the max corner from the two
                // maximums, each converted with longitude first.
                var min = iSiMAN5.App.Program.Transformation.WgsToSm(minLongitude, minLatitude);
                var max = iSiMAN5.App.Program.Transformation.WgsToSm(maxLongitude, maxLatitude);
                var bbox = new BoundingBox(min, max);

                NavigateTo(bbox);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public void NavigateTo(BoundingBox boundingBox)
        {
            try
            {
                // Calls the two-argument NavigateTo with the map control; any exception is logged
                // and not rethrown.
                NavigateTo(MapControl, boundingBox);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Shows the box in the control; a box without extent (a single point) is centred at the
        /// current resolution.
        /// </summary>
        internal static void NavigateTo(Mapsui.UI.Wpf.MapControl mapControl, BoundingBox boundingBox)
        {
            if (mapControl?.Map == null || boundingBox == null)
                return;
            if (boundingBox.Width <= 0 && boundingBox.Height <= 0)
                mapControl.Navigator.NavigateTo(boundingBox.Centroid, mapControl.Viewport.Resolution);
            else
                mapControl.Navigator.NavigateTo(boundingBox);
        }

        public bool IsInView(BoundingBox boundingBox)
        {
            if (_view != null && Map != null)
            {
                // True only when the whole box lies inside the visible extent; without a view or a
                // map the answer is always false.
                return MapControl.Viewport.Extent.Contains(boundingBox);
            }
            return false;
        }

        public async Task<bool> Search(string text)
        {
            var ret = false;
            try
            {
                try
                {
                    Parent.StartLoading();

                    var geocoder = new ForwardGeocoder();
                    // Forward geocoding through the Nominatim service, with duplicate results
                    // removed and at most 40 returned.
                    var responses = await geocoder.Geocode(new ForwardGeocodeRequest
                    {
                        queryString = text,
                        DedupeResults = true,
                        LimitResults = 40
                    });

                    if (responses != null && responses.Length > 0)
                    {
                        var filtered = FilterSearchResults(responses);

                        // If filtering removes every result, the first unfiltered response is
                        // shown instead. With exactly one filtered result, that result is shown.
                        // With more, the user chooses in a dialog.
                        if (filtered.Count == 0)
                        {
                            var response = responses.First();
                            ShowSearchResponse(response);
                            ret = true;
                        }
                        else if (filtered.Count == 1)
                        {
                            var response = filtered.First();
                            ShowSearchResponse(response);
                            ret = true;
                        }
                        else
                        {
                            // The loading indicator is stopped before the dialog opens; the
                            // finally block calls StopLoading again on every path.
                            Parent.StopLoading();

                            var vm = new SearchResultsViewModel(filtered);
                            var result = await ParentWindow.ShowDialog(vm);
                            // Cancelling the dialog leaves the result false, as does an empty
                            // answer or an error.
                            if (result.Type == App.Controls.Dialogs.DialogResultType.Ok)
                            {
                                ShowSearchResponse(vm.SelectedResponse);
                                ret = true;
                            }
                        }
                    }
                    else
                    {
                        // No responses from the geocoder means a warning dialog instead of a map
                        // move.
                        await ParentWindow.ShowWarningDialog(LocalizationHelper.GetLocalized("Messages.NothingFound"));
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    // Errors are logged and shown to the user, so Search itself does not throw
                    // them.
                    await ParentWindow.ShowErrorDialog(e.Message);
                }
            }
            finally
            {
                Parent.StopLoading();
            }
            return ret;
        }

        public async Task UpdateLayers()
        {
            if (Map != null)
            {
                // All layers are removed before LoadLayers runs, so the reloaded set replaces the
                // old one rather than adding to it; RefreshData then asks the control to fetch
                // data for the new layers.
                Map.Layers.Clear();
                await SetMap(Map);
                RefreshData();
            }
        }

        public void RefreshGraphics()
        {
            if (_view != null)
            {
                // RefreshGraphics only redraws, while RefreshData below asks the control to
                // refresh data; both do nothing without a view.
                MapControl.RefreshGraphics();
            }
        }

        public void RefreshData()
        {
            if (_view != null)
            {
                MapControl.RefreshData();
            }
        }

        public void FocusMapControl()
        {
            Execute.OnUIThread(() =>
            {
                // Focus is taken only when the map is not already keyboard-focused and the parent
                // is not detached.
                if (_view != null && !MapControl.IsKeyboardFocused && !Parent.Detached)
                {
                    MapControl.Focus();
                }
            });
        }

        public void RepositionAttributions()
        {
            if (Map != null)
            {
                RepositionAttributions(Map.Layers);
            }
        }

        public void ShowDrawingTools()
        {
            // Angle and length locks are cleared before the tools appear; setting LockLength to
            // null also clears LockLengthString.
            LockAngle = false;
            LockLength = null;
            DrawingToolsVisible = true;
        }

        public void AddWorkTag(Guid workGuid)
        {
            // Switches to the work-tag mode first, then stores the work guid for later use.
            SetEditMode(MapEditMode.AddWorkTag);
            _addTagWorkGuid = workGuid;
        }

        #region Support methods

        internal static void RepositionAttributions(IEnumerable<ILayer> layers)
        {
            // Only enabled layers that have an attribution are placed; attributions of disabled
            // layers keep their old position.
            var hyperlinks = layers.Where(l => l.Enabled)
                .Select(l => l.Attribution)
                .Where(w => w != null)
                .ToList();

            var topLeftPosition = 0;
            const int heightStep = 16;
            const int baseMargin = 3;
            // Stacks the attributions on the left, 16 pixels apart from a 3-pixel margin: three
            // attributions get MarginY 3, 19 and 35, in layer order.
            foreach (var hyperlink in hyperlinks)
            {
                hyperlink.HorizontalAlignment = Mapsui.Widgets.HorizontalAlignment.Left;
                hyperlink.MarginY = baseMargin + (topLeftPosition * heightStep);
                topLeftPosition++;
            }
        }

        /// <summary>
        /// Static, so it builds a widget with fixed margin and size and the colors from
        /// SetZoomWidgetColors without needing an instance.
        /// </summary>
        internal static ZoomInOutWidget CreateZoomInOutWidget()
        {
            var ret = new ZoomInOutWidget
            {
                MarginX = 12,
                Size = 30,
            };

            SetZoomWidgetColors(ret);

            return ret;
        }

        #endregion
    }
}
