/*
 * Drives a two-pane georeferencing window. ImageControl shows the loaded picture in pixel units,
 * and MapControl shows clones of the parent GIS map's layers in EPSG:3857. Mouse and touch input
 * from both controls feeds one shared state machine that adds, drags or removes Gcp entries
 * depending on Mode; each Gcp pairs an image position with a WGS84 map position. UpdateFeatures
 * redraws both GCP layers from the Gcps collection. CreateWorldFile fits a four-parameter Helmert
 * similarity transform to those pairs by least squares, and both the preview layer and the saved
 * world file use it. The view must be attached first, because most members dereference MapControl
 * and ImageControl without further checks.
 */
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Georeferencing;
using iSiMAN5.App.Controls.Map.Providers.Raster;
using iSiMAN5.App.Controls.Map.Rendering;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.Views.InventoryItem.Detail.Map;
using iSiMAN5.ViewModels.Base;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Rendering;
using Mapsui.Styles;
using Mapsui.UI.Wpf;
using Mapsui.Utilities;
using Mapsui.Widgets;
using Mapsui.Widgets.Zoom;
using Microsoft.Win32;
using Nominatim.API.Geocoders;
using Nominatim.API.Models;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ConversionExtensions = CalroNia.Wpf.Extensions.ConversionExtensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    /// <summary>
    /// The dialog result set by StartGeoreferencing carries a RasterLayer for the saved image.
    /// Closing by any other path returns no layer.
    /// </summary>
    internal class GeoreferencingViewModel : WindowViewModelBase
    {
        /// <summary>
        /// CreateMap skips any parent layer whose Name is in this list when it clones the parent
        /// map. The comparison is exact and case-sensitive, so a renamed layer would be cloned.
        /// </summary>
        private static readonly List<string> _excludedLayers = new List<string> {
            "$VertexLayer$",
            "$GpsLayer$",
            "$InventoryItemsLabelLayer$",
            "$DrawLayer$",
            "$InventoryItemsLayer$"
        };

        private readonly GisViewModel _parent;
        /// <summary>
        /// Holds the single Raster feature created by OpenImage. Its Envelope, from 0,0 to image
        /// width and height, is the image's pixel extent. ValidateGcpLocations, MouseUp and
        /// CreateWorldFile all read that extent.
        /// </summary>
        private readonly WritableLayer _imageLayer = new WritableLayer();

        /// <summary>
        /// Shows the image-side GCP markers. IsMapInfoLayer lets control.GetMapInfo in MouseDown
        /// hit these features in Move and Remove modes.
        /// </summary>
        private readonly WritableLayer _imageGcpLayer = new WritableLayer
        {
            Style = CreateGcpLayerStyle(),
            IsMapInfoLayer = true
        };

        /// <summary>
        /// Shows the map-side GCP markers in EPSG:3857. CreateMap adds it after the cloned layers
        /// and after Layers is captured, so it never appears in the Layers list.
        /// </summary>
        private readonly WritableLayer _mapGcpLayer = new WritableLayer
        {
            Style = CreateGcpLayerStyle(),
            IsMapInfoLayer = true
        };

        /// <summary>
        /// Every MouseMove and TouchMove from either control is routed through this aggregator's
        /// Run instead of being handled directly.
        /// </summary>
        private readonly CalroNia.Wpf.Tools.EventAggregator _mouseMoveAggregator = new CalroNia.Wpf.Tools.EventAggregator(100);
        /// <summary>
        /// Debounces viewport changes. Each Center or Resolution change restarts the 200 ms
        /// countdown, and because AutoReset is false, ViewportChanged fires once, 200 ms after the
        /// last change.
        /// </summary>
        private readonly System.Timers.Timer _viewportChangedTimer = new System.Timers.Timer(200) { AutoReset = false };
        /// <summary>
        /// Holds the cloned map layers in reverse order, so the topmost layer comes first. The GCP
        /// and preview layers are not included.
        /// </summary>
        private List<ILayer> _layers = new List<ILayer>();
        /// <summary>
        /// Set while the Latitude or Longitude setters rewrite the string fields. The constructor's
        /// PropertyChanged handler then does not treat programmatic updates as user edits.
        /// </summary>
        private bool _locationChanging;
        private ObservableCollection<Gcp> _gcps = new ObservableCollection<Gcp>();
        private GeoreferencingView? _view;
        /// <summary>
        /// Screen position of the last press, in Mapsui screen units. IsClick compares later
        /// positions against it.
        /// </summary>
        private Point? _mouseDownLocation;
        /// <summary>
        /// World position from the previous drag step. DoDragging uses it to compute each
        /// incremental delta.
        /// </summary>
        private Point? _lastMovedLocation;
        /// <summary>
        /// GCP feature hit at the last press. It stays null in Add mode or when nothing was hit.
        /// </summary>
        private IFeature? _mouseDownItem;
        private Modes _modeIndex;
        private string _imagePath;
        private string? _latitudeString;
        private string? _longitudeString;
        private string? _locationSearchText;
        /// <summary>
        /// Preview opacity as a percentage from 0 to 100. It is divided by 100 when applied, so the
        /// default 70 gives a layer opacity of 0.7.
        /// </summary>
        private int _previewOpacity = 70;
        private bool _locationChanged;
        private MouseState _mouseState;
        private ILayer? _previewLayer;

        public GeoreferencingViewModel(GisViewModel parent)
        {
            Title = LocalizationHelper.GetLocalized("GeoreferencingManager");
            _parent = parent;
            ViewAttached += ViewAttachedHandler;

            // One handler keeps the derived flags in sync. A user edit of either coordinate string
            // sets LocationChanged, which enables LocationGoTo. A change to CanStartGeoreferencing
            // is forwarded as CanShowPreview. A new PreviewOpacity is pushed into the live preview
            // layer.
            PropertyChanged += (_, e) =>
            {
                // The Latitude and Longitude setters raise LatitudeString and LongitudeString with
                // this flag set. Viewport syncing therefore never marks the location as changed.
                if (!_locationChanging)
                {
                    if (e.PropertyName == nameof(LatitudeString) || e.PropertyName == nameof(LongitudeString))
                    {
                        LocationChanged = true;
                    }
                }

                if (e.PropertyName == nameof(CanStartGeoreferencing))
                {
                    OnPropertyChanged(nameof(CanShowPreview));
                }
                else if (e.PropertyName == nameof(PreviewOpacity) && PreviewLayer != null)
                {
                    PreviewLayer.Opacity = PreviewOpacity / 100d;
                }
            };

            // The timer is subscribed here, but it only starts once the map viewport in
            // ViewAttachedHandler begins raising changes.
            _viewportChangedTimer.Elapsed += ViewportChanged;
        }

        /// <summary>
        /// MapControl and ImageControl are read through this view, so replacing it also raises
        /// change notifications for both controls.
        /// </summary>
        private GeoreferencingView? View
        {
            get => _view;
            set
            {
                if (Equals(_view, value))
                {
                    return;
                }
                _view = value;

                OnPropertyChanged(nameof(MapControl));
                OnPropertyChanged(nameof(ImageControl));
                OnPropertyChanged(nameof(View));
            }
        }

        public List<ILayer> Layers
        {
            get => _layers;
            private set
            {
                if (Equals(Layers, value))
                {
                    return;
                }
                _layers = value;
                OnPropertyChanged(nameof(Layers));
            }
        }

        /// <summary>
        /// Integer face of Mode, cast directly to the Modes enum. Values 0, 1 and 2 select Add,
        /// Move and Remove. Changing it also refreshes Cursor.
        /// </summary>
        public int ModeIndex
        {
            get => (int)_modeIndex;
            set
            {
                if ((int)_modeIndex == value)
                {
                    return;
                }
                _modeIndex = (Modes)value;
                OnPropertyChanged(nameof(Mode));
                OnPropertyChanged(nameof(Cursor));
                OnPropertyChanged(nameof(ModeIndex));
            }
        }

        public bool ImageReady => !string.IsNullOrEmpty(ImagePath);

        public ObservableCollection<Gcp> Gcps
        {
            get => _gcps;
            set
            {
                if (Equals(Gcps, value))
                {
                    return;
                }
                _gcps = value;
                OnPropertyChanged(nameof(CanStartGeoreferencing));
                OnPropertyChanged(nameof(CanShowPreview));
                OnPropertyChanged(nameof(Gcps));
            }
        }

        /// <summary>
        /// Shows a cross in Add mode and a hand in Move mode, but only once an image is loaded.
        /// Remove mode and the no-image state both show the arrow.
        /// </summary>
        public Cursor Cursor
        {
            get
            {
                if (ImageReady)
                {
                    switch (Mode)
                    {
                        case Modes.Add:
                            return Cursors.Cross;
                        case Modes.Move:
                            return Cursors.Hand;
                    }
                }
                return Cursors.Arrow;
            }
        }

        public bool IsPreviewVisible => PreviewLayer != null;

        public int PreviewOpacity
        {
            get => _previewOpacity;
            set
            {
                if (_previewOpacity == value)
                {
                    return;
                }
                _previewOpacity = value;
                OnPropertyChanged(nameof(PreviewOpacity));
            }
        }

        [iSiMAN5.App.Attributes.Decimal]
        public string? LatitudeString
        {
            get => _latitudeString;
            set
            {
                if (string.Equals(_latitudeString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _latitudeString = value;
                OnPropertyChanged(nameof(Latitude));
                OnPropertyChanged(nameof(CanLocationGoTo));
                OnPropertyChanged(nameof(LatitudeString));
            }
        }

        /// <summary>
        /// Parsed on every read from LatitudeString with TryConvert. The setter writes the decimal
        /// back as a string with ToString, inside the _locationChanging guard, so viewport syncing
        /// does not enable LocationGoTo.
        /// </summary>
        public decimal? Latitude
        {
            get => LatitudeString == null ? null : ConversionExtensions.TryConvert<decimal?>(LatitudeString);
            set
            {
                if (Latitude == value)
                {
                    return;
                }
                _locationChanging = true;
                LatitudeString = value?.ToString();
                _locationChanging = false;

                OnPropertyChanged(nameof(CanLocationGoTo));
                OnPropertyChanged(nameof(Latitude));
            }
        }

        [iSiMAN5.App.Attributes.Decimal]
        public string? LongitudeString
        {
            get => _longitudeString;
            set
            {
                if (string.Equals(_longitudeString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _longitudeString = value;
                OnPropertyChanged(nameof(Longitude));
                OnPropertyChanged(nameof(CanLocationGoTo));
                OnPropertyChanged(nameof(LongitudeString));
            }
        }

        /// <summary>
        /// Longitude counterpart of Latitude. The string is the stored state and the decimal is
        /// derived from it on each read.
        /// </summary>
        public decimal? Longitude
        {
            get => LongitudeString == null ? null : ConversionExtensions.TryConvert<decimal?>(LongitudeString);
            set
            {
                if (Longitude == value)
                {
                    return;
                }
                _locationChanging = true;
                LongitudeString = value?.ToString();
                _locationChanging = false;

                OnPropertyChanged(nameof(CanLocationGoTo));
                OnPropertyChanged(nameof(Longitude));
            }
        }

        public string? LocationSearchText
        {
            get => _locationSearchText;
            set
            {
                if (string.Equals(_locationSearchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _locationSearchText = value;
                OnPropertyChanged(nameof(CanLocationSearch));
                OnPropertyChanged(nameof(LocationSearchText));
            }
        }

        /// <summary>
        /// True only after the user types a coordinate. ViewportChanged and LocationGoTo reset it
        /// to false, so the Go To action is enabled only for coordinates that have not been applied
        /// yet.
        /// </summary>
        private bool LocationChanged
        {
            get => _locationChanged;
            set
            {
                if (_locationChanged == value)
                {
                    return;
                }
                _locationChanged = value;
                OnPropertyChanged(nameof(CanLocationGoTo));
                OnPropertyChanged(nameof(LocationChanged));
            }
        }

        /// <summary>
        /// Setting this refreshes every flag that depends on ImageReady. OpenImage sets it before
        /// loading and resets it to null when loading fails.
        /// </summary>
        private string ImagePath
        {
            get => _imagePath;
            set
            {
                if (string.Equals(_imagePath, value, StringComparison.Ordinal))
                {
                    return;
                }
                _imagePath = value;

                OnPropertyChanged(nameof(ImageReady));
                OnPropertyChanged(nameof(Cursor));
                OnPropertyChanged(nameof(CanStartGeoreferencing));
                OnPropertyChanged(nameof(CanShowPreview));
                OnPropertyChanged(nameof(ImagePath));
            }
        }

        /// <summary>
        /// Routes through ModeIndex so both faces stay consistent. Cursor and Mode notifications
        /// are raised by both setters.
        /// </summary>
        private Modes Mode
        {
            get => _modeIndex;
            set
            {
                if (Mode == value)
                {
                    return;
                }
                ModeIndex = (int)value;

                OnPropertyChanged(nameof(Cursor));
                OnPropertyChanged(nameof(Mode));
            }
        }

        private Mapsui.UI.Wpf.MapControl? MapControl => View?.MapControl;
        private Mapsui.UI.Wpf.MapControl? ImageControl => View?.ImageControl;

        private MouseState MouseState
        {
            get => _mouseState;
            set
            {
                if (_mouseState == value)
                {
                    return;
                }
                _mouseState = value;
                OnPropertyChanged(nameof(MouseState));
            }
        }

        private ILayer? PreviewLayer
        {
            get => _previewLayer;
            set
            {
                if (Equals(_previewLayer, value))
                {
                    return;
                }
                _previewLayer = value;

                OnPropertyChanged(nameof(IsPreviewVisible));
                OnPropertyChanged(nameof(CanHidePreview));
                OnPropertyChanged(nameof(PreviewLayer));
            }
        }

        /// <summary>
        /// Wires both Mapsui controls once the Caliburn view is attached. Both controls share the
        /// same mouse and touch handlers, which tell the panes apart by comparing the sender with
        /// MapControl or ImageControl.
        /// </summary>
        private void ViewAttachedHandler(object? sender, Caliburn.Micro.ViewAttachedEventArgs e)
        {
            if (e.View is GeoreferencingView v)
            {
                View = v;
                // These registrations are made on the reference map's renderer only. The image
                // pane uses the default renderers.
                MapControl!.Renderer.WidgetRenders[typeof(Hyperlink)] = new HyperlinkRenderer();
                MapControl.Renderer.StyleRenderers[typeof(iSiMAN5.App.Controls.Map.Styles.RasterStyle)] = new RasterRenderer();
                MapControl.Viewport.ViewportChanged += (_, b) =>
                {
                    // Only panning and zooming restart the debounce timer. Other viewport property
                    // changes leave the coordinate fields alone.
                    if (b.PropertyName is nameof(MapControl.Viewport.Center) or nameof(MapControl.Viewport.Resolution))
                    {
                        _viewportChangedTimer.Stop();
                        _viewportChangedTimer.Start();
                    }
                };
                MapControl.MouseMove += MouseMove;
                MapControl.MouseDown += MouseDown;
                MapControl.MouseUp += MouseUp;
                MapControl.TouchDown += TouchDown;
                MapControl.TouchUp += TouchUp;
                MapControl.TouchMove += TouchMove;
                // CreateMap runs only after MapControl exists, because its Home action reads the
                // parent's MapControl viewport.
                MapControl.Map = CreateMap();

                ImageControl!.MouseMove += MouseMove;
                ImageControl.MouseDown += MouseDown;
                ImageControl.MouseUp += MouseUp;
                ImageControl.TouchDown += TouchDown;
                ImageControl.TouchUp += TouchUp;
                ImageControl.TouchMove += TouchMove;
                ImageControl.Map = CreateImage();
            }
        }

        /// <summary>
        /// Runs when a cloned layer is toggled. It re-adds the last layer at the end of the
        /// collection, recomputes zoom limits for the current layer set, and refreshes data only
        /// when the layer was switched on.
        /// </summary>
        private void MapsuiLayerPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (View != null && MapControl.Map != null && e.PropertyName == nameof(Layer.Enabled))
            {
                if (MapControl.Map.Layers.Count > 0)
                {
                    // push attributions
                    ILayer attributions = MapControl.Map.Layers.Last();
                    MapControl.Map.Layers.Remove(attributions);
                    MapControl.Map.Layers.Add(attributions);
                }
                GisViewModel.SetMapZoomLimits(MapControl.Map, MapControl);
                if (sender is ILayer layer && layer.Enabled)
                {
                    MapControl.RefreshData();
                }
            }
        }

        /// <summary>
        /// Copies the debounced map centre into the coordinate fields. The centre is converted from
        /// spherical mercator to WGS84 longitude (X) and latitude (Y). NaN results are skipped, so
        /// unprojectable centres leave the fields unchanged. System.Timers.Timer raises Elapsed on
        /// a thread-pool thread.
        /// </summary>
        private void ViewportChanged(object? sender, System.Timers.ElapsedEventArgs e)
        {
            Mapsui.UI.Wpf.MapControl? control = MapControl;
            control?.Dispatcher.InvokeAsync(() =>
            {
                if (View != null)
                {
                    Point wgsPosition = Program.Transformation.SmToWgs((Point)MapControl!.Viewport.Center);
                    if (!double.IsNaN(wgsPosition.X) && !double.IsNaN(wgsPosition.Y))
                    {
                        Longitude = (decimal)wgsPosition.X;
                        Latitude = (decimal)wgsPosition.Y;
                        // Coordinates taken from the viewport already match the map, so Go To is
                        // disabled again.
                        LocationChanged = false;
                    }
                }
            });
        }

        /// <summary>
        /// The handlers below forward mouse and touch input to the shared position-based handlers.
        /// All input is ignored until an image is loaded.
        /// </summary>
        private void MouseDown(object? sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ImageReady && sender is Mapsui.UI.Wpf.MapControl mapControl)
            {
                MouseDown(e.GetPosition(mapControl), mapControl);
            }
        }

        private void TouchDown(object? sender, System.Windows.Input.TouchEventArgs e)
        {
            if (ImageReady && sender is Mapsui.UI.Wpf.MapControl mapControl)
            {
                MouseDown(e.GetTouchPoint(mapControl).Position, mapControl);
            }
        }

        private void MouseUp(object? sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ImageReady && sender is Mapsui.UI.Wpf.MapControl mapControl)
            {
                MouseUp(e.GetPosition(mapControl), mapControl);
            }
        }

        private void TouchUp(object? sender, System.Windows.Input.TouchEventArgs e)
        {
            if (ImageReady && sender is Mapsui.UI.Wpf.MapControl mapControl)
            {
                MouseUp(e.GetTouchPoint(mapControl).Position, mapControl);
            }
        }

        private void MouseMove(object? sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ImageReady && sender is Mapsui.UI.Wpf.MapControl mapControl)
            {
                _mouseMoveAggregator.Run(() => MouseMove(e.GetPosition(mapControl), mapControl));
            }
        }

        private void TouchMove(object? sender, System.Windows.Input.TouchEventArgs e)
        {
            if (ImageReady && sender is Mapsui.UI.Wpf.MapControl mapControl)
            {
                _mouseMoveAggregator.Run(() => MouseMove(e.GetTouchPoint(mapControl).Position, mapControl));
            }
        }

        /// <summary>
        /// After a grid cell edit, clamps the edited Gcp into the valid ranges. For a MapLocation
        /// column it also updates the map feature geometry. Both GCP layers are then rebuilt so the
        /// markers and CanStartGeoreferencing follow the edited values.
        /// </summary>
        public void CurrentCellEndEdit(CurrentCellEndEditEventArgs e)
        {
            if (e.OriginalSender is SfDataGrid grid)
            {
                // Grid row indices include header rows, so they are converted to a record index
                // before the bound Gcp is fetched. Rows without a Gcp are ignored.
                Gcp? gcp = grid.View.GetRecordAt(GridIndexResolver.ResolveToRecordIndex(grid, e.RowColumnIndex.RowIndex))?.Data as Gcp;
                if (gcp != null)
                {
                    ValidateGcpLocations(gcp);
                    if (grid.Columns[GridIndexResolver.ResolveToGridVisibleColumnIndex(grid, e.RowColumnIndex.ColumnIndex)].MappingName.Contains("MapLocation"))
                    {
                        gcp.UpdateMapFeatureGeometry();
                    }
                    UpdateFeatures();
                }
            }
        }

        /// <summary>
        /// Gives a Gcp a new Point before a location column is edited, so an unset location has an
        /// object for the grid to edit. Column indices are resolved to visible grid columns first.
        /// </summary>
        public void CurrentCellBeginEdit(CurrentCellBeginEditEventArgs e)
        {
            if (e.OriginalSender is SfDataGrid grid)
            {
                Gcp? gcp = grid.View.GetRecordAt(GridIndexResolver.ResolveToRecordIndex(grid, e.RowColumnIndex.RowIndex))?.Data as Gcp;
                if (gcp != null)
                {
                    GridColumn column = grid.Columns[GridIndexResolver.ResolveToGridVisibleColumnIndex(grid, e.RowColumnIndex.ColumnIndex)];
                    if (column.MappingName.Contains("MapLocation") && gcp.MapLocation == null)
                    {
                        gcp.MapLocation = new Point();
                    }
                    if (column.MappingName.Contains("ImageLocation") && gcp.ImageLocation == null)
                    {
                        gcp.ImageLocation = new Point();
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick an image, discards any previous preview, GCPs and mouse state, then
        /// decodes the file off the UI thread. Order matters: the preview and GCPs belong to the
        /// old image, and ImagePath must be set before ImageReady can enable input.
        /// </summary>
        public async void OpenImage()
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Filter = $"{LocalizationHelper.GetLocalized("ImageFiles")}|*.jpg;*.jpeg;*.png;*.tif;*.tiff"
                };
                if (dialog.ShowDialog() == true)
                {
                    Loading = true;

                    await HidePreview();
                    ImagePath = dialog.FileName;
                    _imageLayer.Clear();
                    ClearGcps();
                    ResetMouseState();

                    await Task.Run(() =>
                    {
                        using System.Drawing.Image image = System.Drawing.Image.FromFile(dialog.FileName);
                        MemoryStream ms = new MemoryStream();
                        image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                        Mapsui.Geometries.BoundingBox envelope = new Mapsui.Geometries.BoundingBox(
                            0, 0,
                            image.Width,
                            image.Height);
                        Feature feature = new Feature
                        {
                            Geometry = new Raster(ms, envelope)
                        };
                        _imageLayer.Add(feature);

                        ImageControl!.Navigator.NavigateTo(envelope);
                    });
                }
            }
            catch (Exception ex)
            {
                // Clearing the path turns ImageReady off, which disables all pointer handling and
                // the start and preview actions.
                ImagePath = null!;
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Writes the world file next to the image and closes the window with a RasterLayer for it.
        /// Nothing happens for an unsupported extension, for a declined overwrite of an existing
        /// world file, or for a cancelled CRS choice. Any exception is logged and shown, and the
        /// window stays open.
        /// </summary>
        public async void StartGeoreferencing()
        {
            if (CanStartGeoreferencing)
            {
                try
                {
                    string? worldFilePath = GetWorldFilePath(ImagePath);
                    if (worldFilePath != null)
                    {
                        if (File.Exists(worldFilePath))
                        {
                            DialogResult worldResult = await ShowConfirmDialog(
                                LocalizationHelper.GetLocalized("Messages.WorldFileExistsTitle"),
                                LocalizationHelper.GetLocalized("Messages.WorldFileExists"));
                            if (worldResult.Type != DialogResultType.Yes)
                            {
                                return;
                            }
                        }

                        ChooseCrsViewModel crsVm = new ChooseCrsViewModel();
                        DialogResult crsResult = await ShowDialog(crsVm);
                        if (crsResult.Type == DialogResultType.Ok)
                        {
                            CoordinateSystem crs = crsVm.CoordinateSystem;

                            // The fit is computed in the chosen CRS, so the map positions, stored
                            // in WGS84, are transformed into that EPSG code before solving.
                            WorldFile wf = CreateWorldFile(crs.EpsgCode);
                            wf.Write(worldFilePath);

                            RasterLayer rasterLayer = new RasterLayer
                            {
                                Crs = crs.EpsgCode,
                                IsEnabled = true,
                                Files = new List<string> { ImagePath },
                                Name = Path.GetFileNameWithoutExtension(ImagePath)
                            };
                            Close(new DialogResult
                            {
                                Type = DialogResultType.Ok,
                                Data = rasterLayer
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        /// <summary>
        /// Two pairs are the minimum because the Helmert fit has four unknowns and each pair adds
        /// two equations. Every Gcp must also report IsComplete.
        /// </summary>
        public bool CanStartGeoreferencing =>
            ImageReady && Gcps.Count >= 2
            && Gcps.All(x => x.IsComplete);

        /// <summary>
        /// Replaces any existing preview with a new layer that draws the image through a world file
        /// fitted in EPSG:3857, the reference map's CRS. The layer is appended last, so it draws
        /// above the GCP markers.
        /// </summary>
        public async void ShowPreview()
        {
            if (CanShowPreview)
            {
                try
                {
                    await HidePreview();

                    WorldFile wf = CreateWorldFile(3857);
                    PreviewLayer = new Layer
                    {
                        DataSource = new iSiMAN5.App.Controls.Map.Providers.Raster.MemoryProvider(ImagePath, wf, 3857),
                        Enabled = true,
                        Opacity = PreviewOpacity / 100d,
                        Style = null
                    };
                    MapControl!.Map.Layers.Add(PreviewLayer);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanShowPreview => CanStartGeoreferencing;

        /// <summary>
        /// Removes the current preview layer from the reference map. ShowPreview and OpenImage
        /// await this, so at most one preview layer exists at a time.
        /// </summary>
        public async Task HidePreview()
        {
            if (CanHidePreview)
            {
                try
                {
                    MapControl!.Map.Layers.Remove(PreviewLayer!);
                    PreviewLayer = null;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanHidePreview => PreviewLayer != null;

        /// <summary>
        /// Jumps to the typed coordinates at zoom level 14 and clears LocationChanged. NavigateTo
        /// keeps the current resolution if the map has no resolution at that index.
        /// </summary>
        public void LocationGoTo()
        {
            if (CanLocationGoTo)
            {
                NavigateTo((double)Latitude!.Value, (double)Longitude!.Value, 14);
                LocationChanged = false;
            }
        }

        public bool CanLocationGoTo => LocationChanged && Latitude.HasValue && Longitude.HasValue;

        /// <summary>
        /// The search text is cleared only when Search reports that a result was shown. A failed or
        /// cancelled search keeps the text for another try.
        /// </summary>
        public async Task LocationSearch()
        {
            if (CanLocationSearch)
            {
                if (await Search(LocationSearchText!))
                {
                    LocationSearchText = null;
                }
            }
        }

        public bool CanLocationSearch => !string.IsNullOrWhiteSpace(LocationSearchText);

        public void LocationCoordinatesEnterPressed()
        {
            LocationGoTo();
        }

        public async void LocationSearchEnterPressed()
        {
            await LocationSearch();
        }

        /// <summary>
        /// Builds the reference map in EPSG:3857 from clones of the parent map's layers, leaving
        /// out the excluded ones. Each clone is hooked to MapsuiLayerPropertyChanged. Home returns
        /// to the parent's current centre and resolution.
        /// </summary>
        private Mapsui.Map CreateMap()
        {
            Mapsui.Map map = new Mapsui.Map
            {
                CRS = "EPSG:3857",
                Transformation = Program.Transformation,
                RotationLock = true
            };
            map.Home = n => n.NavigateTo(_parent.MapControl!.Viewport.Center!, _parent.MapControl.Viewport.Resolution);
            foreach (ILayer layer in _parent.Map.Layers)
            {
                if (!_excludedLayers.Contains(layer.Name))
                {
                    ILayer l = layer.Clone();
                    l.PropertyChanged += MapsuiLayerPropertyChanged;
                    map.Layers.Add(l);
                }
            }
            // Captured before the GCP layer is added, so Layers lists only the cloned map layers,
            // topmost first.
            Layers = map.Layers.Reverse().ToList();
            map.Layers.Add(_mapGcpLayer);

            GisViewModel.RepositionAttributions(map.Layers);
            GisViewModel.SetMapZoomLimits(map, null);

            // zoom widget
            ZoomInOutWidget w = GisViewModel.CreateZoomInOutWidget();
            w.MarginY = w.MarginX;
            map.Widgets.Add(w);

            return map;
        }

        /// <summary>
        /// The image pane has no CRS. Its world coordinates are the pixel coordinates set by
        /// OpenImage, and the zoom widget is placed on the left.
        /// </summary>
        private Mapsui.Map CreateImage()
        {
            Mapsui.Map map = new Mapsui.Map
            {
                RotationLock = true
            };
            map.Layers.Add(_imageLayer);
            map.Layers.Add(_imageGcpLayer);

            // zoom widget
            ZoomInOutWidget w = GisViewModel.CreateZoomInOutWidget();
            w.MarginY = w.MarginX;
            w.HorizontalAlignment = HorizontalAlignment.Left;
            map.Widgets.Add(w);

            return map;
        }

        /// <summary>
        /// WgsToSm takes longitude first, so the arguments are swapped here. A zoomLevel is used
        /// only when it indexes an existing entry of Map.Resolutions; otherwise the current
        /// resolution is kept. Duration 0 jumps without animation.
        /// </summary>
        private void NavigateTo(double latitude, double longitude, int? zoomLevel = null)
        {
            try
            {
                if (View != null && MapControl!.Map != null)
                {
                    Point point = Program.Transformation.WgsToSm(longitude, latitude);
                    double resolution = MapControl.Viewport.Resolution;
                    if (zoomLevel.HasValue && MapControl.Map.Resolutions != null && MapControl.Map.Resolutions.Count > zoomLevel.Value)
                    {
                        resolution = MapControl.Map.Resolutions[zoomLevel.Value];
                    }
                    MapControl.Navigator.NavigateTo(point, resolution, duration: 0);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Sends the text to the Nominatim forward geocoder, asking for at most 40 deduplicated
        /// results, and returns true once a result has been navigated to. If filtering leaves
        /// nothing, the first raw result is used. One filtered result is used directly. Several
        /// open a picker dialog, where cancelling returns false.
        /// </summary>
        private async Task<bool> Search(string text)
        {
            bool ret = false;
            try
            {
                StartLoading();

                ForwardGeocoder geocoder = new ForwardGeocoder();
                GeocodeResponse[]? response = await geocoder.Geocode(new ForwardGeocodeRequest
                {
                    queryString = text,
                    DedupeResults = true,
                    LimitResults = 40
                });
                if (response != null && response.Length > 0)
                {
                    List<GeocodeResponse?> ge = GisViewModel.FilterSearchResults(response);
                    if (ge.Count == 0)
                    {
                        GeocodeResponse r = response.First();
                        ShowSearchResponse(r);
                        ret = true;
                    }
                    else if (ge.Count == 1)
                    {
                        GeocodeResponse r = ge.First()!;
                        ShowSearchResponse(r);
                        ret = true;
                    }
                    else
                    {
                        // Loading ends before the picker dialog opens. It is stopped again in
                        // finally for every other path.
                        StopLoading();

                        SearchResultsViewModel vm = new SearchResultsViewModel(ge);
                        DialogResult result = await ShowDialog(vm);
                        if (result.Type == DialogResultType.Ok)
                        {
                            ShowSearchResponse(vm.SelectedResponse!);
                            ret = true;
                        }
                    }
                }
                else
                {
                    await ShowWarningDialog(LocalizationHelper.GetLocalized("Messages.NothingFound"));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                StopLoading();
            }
            return ret;
        }

        /// <summary>
        /// With a bounding box, first fits the box into view, then centres on the result point
        /// while keeping the resolution that fit produced. Without a box, centres on the point at
        /// zoom level 17.
        /// </summary>
        private void ShowSearchResponse(GeocodeResponse r)
        {
            if (r.BoundingBox.HasValue)
            {
                Nominatim.API.Models.BoundingBox? bb = r.BoundingBox;
                NavigateTo(bb.Value.minLatitude, bb.Value.maxLatitude, bb.Value.minLongitude, bb.Value.maxLongitude);
                NavigateTo(r.Latitude, r.Longitude);
            }
            else
            {
                NavigateTo(r.Latitude, r.Longitude, 17);
            }
        }

        /// <summary>
        /// Converts the WGS84 corners to spherical mercator, bottom-left from the minima and
        /// top-right from the maxima, and lets GisViewModel fit that envelope into MapControl.
        /// </summary>
        private void NavigateTo(double minLatitude, double maxLatitude, double minLongitude, double maxLongitude)
        {
            try
            {
                if (View != null)
                {
                    Point bl = Program.Transformation.WgsToSm(minLongitude, minLatitude);
                    Point tr = Program.Transformation.WgsToSm(maxLongitude, maxLatitude);
                    Mapsui.Geometries.BoundingBox envelope = new Mapsui.Geometries.BoundingBox(bl, tr);
                    GisViewModel.NavigateTo(MapControl!, envelope);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Seeds _lastMovedLocation with the world position of the original press, so the first
        /// drag step moves the point by everything travelled since the press, not just since the
        /// drag threshold was crossed.
        /// </summary>
        private void StartDragging(Point location, Mapsui.UI.Wpf.MapControl control)
        {
            MouseState = MouseState.Dragging;
            _lastMovedLocation = control.Viewport.ScreenToWorld(_mouseDownLocation!);
            DoDragging(location, control);
        }

        /// <summary>
        /// Moves the pressed GCP by the world-space delta of this step. Map points are stored in
        /// WGS84 but MapControl works in spherical mercator, so the point is converted to mercator,
        /// shifted and converted back. Image points are shifted in pixels directly. Both are
        /// clamped afterwards.
        /// </summary>
        private void DoDragging(Point location, Mapsui.UI.Wpf.MapControl control)
        {
            Point pos = control.Viewport.ScreenToWorld(location);
            Point delta = pos - _lastMovedLocation!;
            _lastMovedLocation = pos;

            bool isMap = control == MapControl;
            // _mouseDownItem came from GetMapInfo on this same control, so its layer always
            // matches the isMap branch taken.
            if (_mouseDownItem!["GCP"] is Gcp gcp)
            {
                if (isMap)
                {
                    Point mousePos = Program.Transformation.WgsToSm(gcp.MapLocation!);
                    mousePos.Move(delta);
                    gcp.MapLocation = Program.Transformation.SmToWgs(mousePos);
                    ValidateGcpLocations(gcp);
                    gcp.UpdateMapFeatureGeometry();
                    _mapGcpLayer.DataHasChanged();
                }
                else
                {
                    Point mousePos = gcp.ImageLocation!.Clone();
                    mousePos.Move(delta);
                    gcp.ImageLocation = mousePos;
                    ValidateGcpLocations(gcp);
                    _imageGcpLayer.DataHasChanged();
                }
            }
        }

        /// <summary>
        /// Records a press unless it landed on the zoom widget. Such presses leave MouseState
        /// unchanged, so the following MouseUp is not treated as a click. In Move and Remove modes
        /// it hit-tests only the two GCP layers, and it locks panning when a point is hit so
        /// dragging moves the point instead of the map.
        /// </summary>
        private void MouseDown(System.Windows.Point location, Mapsui.UI.Wpf.MapControl control)
        {
            Point screenPosition = location.ToMapsui();
            ZoomInOutWidget? widget = control.Map.GetWidgetsOfMapAndLayers().OfType<ZoomInOutWidget>().FirstOrDefault();
            if (widget != null && widget.Envelope != null && widget.Envelope.Contains(screenPosition))
            {
                return;
            }

            MouseState = MouseState.Down;
            _mouseDownLocation = screenPosition;
            _mouseDownItem = null;
            if (Mode == Modes.Move || Mode == Modes.Remove)
            {
                Mapsui.UI.MapInfo? e = control.GetMapInfo(_mouseDownLocation);
                if (e != null)
                {
                    _mouseDownItem = e.MapInfoRecords
                        .Where(x => x.Layer == _mapGcpLayer || x.Layer == _imageGcpLayer)
                        .Select(x => x.Feature)
                        .FirstOrDefault();
                    if (_mouseDownItem != null)
                    {
                        control.Map.PanLock = true;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on clicks. A drag or a press that started on the zoom widget fails IsClick. In
        /// Add mode the click must fall inside the image's pixel envelope or the reference map's
        /// envelope. In Remove mode the point hit at press time is removed. Mouse state and pan
        /// locks are reset after every release.
        /// </summary>
        private void MouseUp(System.Windows.Point location, Mapsui.UI.Wpf.MapControl control)
        {
            Point screenPosition = location.ToMapsui();
            if (IsClick(screenPosition))
            {
                if (Mode == Modes.Add)
                {
                    if (control == ImageControl)
                    {
                        Point world = control.Viewport.ScreenToWorld(screenPosition);
                        if (!_imageLayer.Envelope.Contains(world))
                        {
                            return;
                        }
                    }
                    if (control == MapControl)
                    {
                        Point world = control.Viewport.ScreenToWorld(screenPosition);
                        if (!MapControl.Map.Envelope.Contains(world))
                        {
                            return;
                        }
                    }
                    AddGcp(screenPosition, control);
                }
                else if (Mode == Modes.Remove)
                {
                    if (_mouseDownItem != null)
                    {
                        RemoveGcp(_mouseDownItem);
                    }
                }
            }
            ResetMouseState();
        }

        /// <summary>
        /// Only Move mode with a hit point reacts. The first movement beyond the system drag
        /// distance switches from Down to Dragging, and later moves continue the drag.
        /// </summary>
        private void MouseMove(System.Windows.Point position, Mapsui.UI.Wpf.MapControl control)
        {
            if (Mode == Modes.Move && _mouseDownItem != null)
            {
                Point screenPosition = position.ToMapsui();
                if (MouseState == MouseState.Dragging)
                {
                    DoDragging(screenPosition, control);
                }
                else if (MouseState == MouseState.Down && !IsClick(screenPosition))
                {
                    StartDragging(screenPosition, control);
                }
            }
        }

        private void ClearGcps()
        {
            Gcps.Clear();
            UpdateFeatures();
        }

        /// <summary>
        /// Also unlocks panning on both maps, undoing the PanLock set in MouseDown. Both controls
        /// must exist when this runs.
        /// </summary>
        private void ResetMouseState()
        {
            MouseState = MouseState.Default;
            _mouseDownLocation = null;
            _mouseDownItem = null;
            _lastMovedLocation = null;
            ImageControl!.Map.PanLock = false;
            MapControl!.Map.PanLock = false;
        }

        /// <summary>
        /// A release counts as a click only while MouseState is Down and the pointer moved less
        /// than the system drag distances on both axes. With a 4-pixel threshold, for example, a
        /// 3-pixel move is a click and a 4-pixel move is not.
        /// </summary>
        private bool IsClick(Point? screenPosition)
        {
            if (MouseState != MouseState.Down || _mouseDownLocation == null || screenPosition == null)
            {
                return false;
            }
            return Math.Abs(screenPosition.X - _mouseDownLocation.X) < System.Windows.SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(screenPosition.Y - _mouseDownLocation.Y) < System.Windows.SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>
        /// Fills the first Gcp still missing a location on the clicked side, or appends a new one,
        /// so points pair up in click order. After three image clicks, for example, the first map
        /// click completes Gcp 1 and the next completes Gcp 2. Map clicks are stored in WGS84,
        /// image clicks in pixels.
        /// </summary>
        private void AddGcp(Point point, Mapsui.UI.Wpf.MapControl control)
        {
            bool isMap = control == MapControl;
            Point p = control.Viewport.ScreenToWorld(point);
            Gcp? gcp = Gcps.FirstOrDefault(x => isMap ? x.MapLocation == null : x.ImageLocation == null);
            if (gcp == null)
            {
                gcp = new Gcp();
            }

            if (isMap)
            {
                gcp.MapLocation = Program.Transformation.SmToWgs(p);
            }
            else
            {
                gcp.ImageLocation = p;
            }

            if (!Gcps.Contains(gcp))
            {
                Gcps.Add(gcp);
            }

            UpdateIds();
            UpdateFeatures();
        }

        /// <summary>
        /// Removes the Gcp attached to the feature under its GCP key. Ids are then renumbered, so
        /// removing point 2 of 3 relabels the old point 3 as 2.
        /// </summary>
        private void RemoveGcp(IFeature feature)
        {
            if (feature["GCP"] is Gcp gcp)
            {
                Gcps.Remove(gcp);
                UpdateIds();
                UpdateFeatures();
            }
        }

        /// <summary>
        /// Rebuilds both marker layers from each Gcp's ImageFeature and MapFeature, skipping
        /// missing ones. It also raises CanStartGeoreferencing, whose change the constructor
        /// handler forwards as CanShowPreview.
        /// </summary>
        private void UpdateFeatures()
        {
            _imageGcpLayer.Clear();
            _mapGcpLayer.Clear();

            _imageGcpLayer.AddRange(Gcps.Where(x => x.ImageFeature != null).Select(x => x.ImageFeature!));
            _mapGcpLayer.AddRange(Gcps.Where(x => x.MapFeature != null).Select(x => x.MapFeature!));

            _imageGcpLayer.DataHasChanged();
            _mapGcpLayer.DataHasChanged();

            OnPropertyChanged(nameof(CanStartGeoreferencing));
        }

        /// <summary>
        /// Numbers the points 1..n in collection order. GetFeatureLabel shows these numbers on the
        /// markers.
        /// </summary>
        private void UpdateIds()
        {
            int i = 1;
            foreach (Gcp gcp in Gcps)
            {
                gcp.Id = i++;
            }
        }

        /// <summary>
        /// Clamps positions in place. Image positions are kept within the image's pixel envelope,
        /// which must exist because an image is loaded. Map positions are kept to longitude
        /// −180..180 and latitude −85..85, so a typed latitude of 89 becomes 85.
        /// </summary>
        private void ValidateGcpLocations(Gcp gcp)
        {
            if (gcp.ImageLocation != null)
            {
                if (gcp.ImageLocation.X < _imageLayer.Envelope!.MinX)
                {
                    gcp.ImageLocation.X = _imageLayer.Envelope.MinX;
                }
                if (gcp.ImageLocation.X > _imageLayer.Envelope.MaxX)
                {
                    gcp.ImageLocation.X = _imageLayer.Envelope.MaxX;
                }
                if (gcp.ImageLocation.Y < _imageLayer.Envelope.MinY)
                {
                    gcp.ImageLocation.Y = _imageLayer.Envelope.MinY;
                }
                if (gcp.ImageLocation.Y > _imageLayer.Envelope.MaxY)
                {
                    gcp.ImageLocation.Y = _imageLayer.Envelope.MaxY;
                }
            }
            if (gcp.MapLocation != null)
            {
                if (gcp.MapLocation.X < -180)
                {
                    gcp.MapLocation.X = -180;
                }
                if (gcp.MapLocation.X > 180)
                {
                    gcp.MapLocation.X = 180;
                }
                if (gcp.MapLocation.Y < -85)
                {
                    gcp.MapLocation.Y = -85;
                }
                if (gcp.MapLocation.Y > 85)
                {
                    gcp.MapLocation.Y = 85;
                }
            }
        }

        /// <summary>
        /// Chooses a raster provider by lower-cased extension, so .JPG and .jpg both match. Its
        /// GetWorldFilePath result is used, falling back to GuessWorldFilePath when that returns
        /// null. Any other extension yields null, which makes StartGeoreferencing do nothing.
        /// </summary>
        private string? GetWorldFilePath(string imagePath)
        {
            string ext = Path.GetExtension(imagePath).ToLower();
            WorldFileRasterProvider? provider = null;
            if (ext == ".jpg" || ext == ".jpeg")
            {
                provider = new JpegProvider(new List<string>(), 0);
            }
            else if (ext == ".png")
            {
                provider = new PngProvider(new List<string>(), 0);
            }
            else if (ext == ".tif" || ext == ".tiff")
            {
                provider = new TiffProvider(new List<string>(), 0);
            }
            if (provider != null)
            {
                string? worldFilePath = provider.GetWorldFilePath(imagePath);
                return worldFilePath ?? provider.GuessWorldFilePath(imagePath);
            }
            return null;
        }

        /// <summary>
        /// Least-squares fit of a similarity transform: mapX = a1·x − a2·y + b1 and mapY = a2·x +
        /// a1·y + b2. The four normal equations are built from point sums and solved with MathNet.
        /// The tuple holds the translation (b1, b2), then sqrt(a1²+a2²) as the scale, then
        /// atan2(a2, a1) as the angle in radians.
        /// </summary>
        private (Point LowerLeftPoint, double RotationAroundXAxis, double RotationAroundYAxis) Helmert(List<Point> imageCoordinates, List<Point> mapCoordinates)
        {
            // Check if the number of points in imageCoordinates and mapCoordinates is equal
            if (imageCoordinates.Count != mapCoordinates.Count || imageCoordinates.Count < 2)
            {
                // Both lists must be the same length and index-aligned, with at least two pairs,
                // because the four unknowns need at least four equations.
                throw new ArgumentException("Helmert transform requires at least 2 points.");
            }

            int numPoints = imageCoordinates.Count;

            // Initialize variables to store sums
            double sumX1 = 0, sumY1 = 0, sumX2 = 0, sumY2 = 0;
            // Here X1/Y1 are image coordinates and X2/Y2 are map coordinates. sumX1_2 and sumY1_2
            // are products of matching axes. sumX1Y1 is mapX·imageY and sumX2Y1 is imageX·mapY,
            // which together form the right-hand side of the angle equation.
            double sumX1_2 = 0, sumY1_2 = 0, sumX1Squared = 0, sumY1Squared = 0, sumX1Y1 = 0, sumX2Y1 = 0;

            // Calculate sums
            for (int i = 0; i < numPoints; i++)
            {
                sumX1 += imageCoordinates[i].X;
                sumY1 += imageCoordinates[i].Y;
                sumX2 += mapCoordinates[i].X;
                sumY2 += mapCoordinates[i].Y;
                sumX1_2 += mapCoordinates[i].X * imageCoordinates[i].X;
                sumY1_2 += mapCoordinates[i].Y * imageCoordinates[i].Y;
                sumX1Squared += Math.Pow(imageCoordinates[i].X, 2);
                sumY1Squared += Math.Pow(imageCoordinates[i].Y, 2);
                sumX1Y1 += mapCoordinates[i].X * imageCoordinates[i].Y;
                sumX2Y1 += imageCoordinates[i].X * mapCoordinates[i].Y;
            }

            // Create matrix A for the Helmert transformation matrix
            MathNet.Numerics.LinearAlgebra.Matrix<double> aMat = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfArray(new double[,]
            {
                { sumX1, -sumY1, numPoints, 0 },
                { sumY1, sumX1, 0, numPoints },
                { sumX1Squared + sumY1Squared, 0, sumX1, sumY1 },
                { 0, sumX1Squared + sumY1Squared, -sumY1, sumX1 }
            });

            // Create vector V
            MathNet.Numerics.LinearAlgebra.Vector<double> vVec = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(new double[]
            {
                sumX2,
                sumY2,
                sumX1_2 + sumY1_2,
                sumX2Y1 - sumX1Y1
            });

            // Solve for Helmert parameters
            MathNet.Numerics.LinearAlgebra.Vector<double> helmertParams = aMat.Solve(vVec);


            // Worked case: image points (0,0) and (1,0) mapped to (10,20) and (12,20) give a1=2,
            // a2=0, b1=10 and b2=20. That is a scale of 2, an angle of 0 and an origin at (10,20).
            if (helmertParams != null && helmertParams.Count == 4)
            {
                // Helmert parameters
                double a1 = helmertParams[0];
                double a2 = helmertParams[1];
                double b1 = helmertParams[2];
                double b2 = helmertParams[3];

                // Calculate lower left point
                Point lowerLeftPoint = new Point(b1, b2);

                // Calculate rotation around X-axis
                double rotationAroundXAxis = Math.Sqrt(Math.Pow(a1, 2) + Math.Pow(a2, 2));

                // Calculate rotation around Y-axis (rotation about Z-axis)
                double rotationAroundYAxis = Math.Atan2(a2, a1);

                return new(lowerLeftPoint, rotationAroundXAxis, rotationAroundYAxis);
            }
            else
            {
                return new(new Point(), 0, 0);
            }
        }

        private WorldFile CreateWorldFile(int epsgCode)
        {
            // Shifts image Y down by the image height, so the top-left corner becomes the origin
            // and rows run to negative Y. The fitted translation is then the map position of the
            // upper-left corner. In an 800-pixel-high image, world (100,700) becomes (100,−100).
            List<Point> imgs = Gcps.Select(x => new Point(x.ImageLocation!.X, x.ImageLocation.Y - _imageLayer.Envelope!.Height)).ToList();
            // Map positions are transformed from WGS84 into the target CRS in the same order as
            // the image list, keeping each pair index-aligned for the fit.
            List<Point> polys = Gcps.Select(x => Program.Transformation.Transform(4326, epsgCode, x.MapLocation!.Clone())).ToList();
            var (lowerLeftPoint, rotationAroundXAxis, rotationAroundYAxis) = Helmert(imgs, polys);

            double xPixel = 0;
            double yPixel = 0;
            double xRot = rotationAroundXAxis;
            double yRot = rotationAroundXAxis;
            // For a nonzero angle θ with scale s, both pixel sizes become s·cosθ and both rotation
            // terms s·sinθ. For s=2 and θ=30°, that gives about 1.732 and 1. At an angle of zero,
            // which the threshold effectively singles out, the result is the same as with the
            // branch, because sin0=0 and cos0=1.
            if (Math.Abs(rotationAroundYAxis - 0) > 2e-323)
            {
                xPixel = xRot * Math.Sin(rotationAroundYAxis);
                yPixel = yRot * Math.Sin(rotationAroundYAxis);
                xRot *= Math.Cos(rotationAroundYAxis);
                yRot *= Math.Cos(rotationAroundYAxis);
            }
            // PixelSizeY is negated because image rows run downward while map Y increases upward.
            return new WorldFile
            {
                PixelSizeX = xRot,
                RotationAroundYAxis = yPixel,
                RotationAroundXAxis = xPixel,
                PixelSizeY = -yRot,
                XCenterOfUpperLeftPixel = lowerLeftPoint.X,
                YCenterOfUpperLeftPixel = lowerLeftPoint.Y
            };
        }

        /// <summary>
        /// Label callback for the GCP markers. It returns the Id of the Gcp stored under the
        /// feature's GCP key, or null when there is none.
        /// </summary>
        private static string? GetFeatureLabel(IFeature feature)
        {
            if (feature != null)
            {
                if (feature["GCP"] is Gcp gcp)
                {
                    return gcp.Id.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Each call builds a new style: a red, partly transparent symbol scaled to 0.7 with the
        /// point's Id drawn centred on it in white.
        /// </summary>
        private static IStyle CreateGcpLayerStyle()
        {
            StyleCollection styles = new StyleCollection();

            // point
            styles.Add(new SymbolStyle
            {
                Fill = new Brush(Color.Red),
                Outline = new Pen(Color.Transparent, 1),
                Opacity = 0.7f,
                SymbolScale = 0.7
            });

            // text
            styles.Add(new LabelStyle
            {
                LabelMethod = GetFeatureLabel,
                BackColor = new Brush(Color.Transparent),
                ForeColor = Color.White,
                VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Center,
                HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Center
            });

            return styles;
        }

        /// <summary>
        /// The numeric values matter because ModeIndex casts integers straight to this enum.
        /// </summary>
        private enum Modes
        {
            Add = 0,
            Move = 1,
            Remove = 2
        }
    }
}
