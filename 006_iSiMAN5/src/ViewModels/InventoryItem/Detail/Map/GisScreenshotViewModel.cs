/*
 * Builds a separate snapshot map by cloning the parent GIS view's layers once the view attaches.
 * The user can then reorder, toggle and rotate those layers, mark a region and choose an output
 * size before rendering. Property setters only store values and raise notifications, and one
 * handler in the constructor turns those notifications into actions such as rotating the map,
 * toggling the region selection or recalculating sizes. Viewport and selection events call
 * SetImageDimensions, which keeps the on-screen pixel size and the aspect ratio current. Each
 * export runs GetMapStream on a worker task: it sizes a viewport to the selection or the custom
 * size, waits for the layers to load, and renders a bitmap or PDF stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Controls.Map.Rendering;
using iSiMAN5.App.Controls.Map.Styles;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using static iSiMAN5.App.Program;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.InventoryItem.Detail.Map;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.UI;
using Mapsui.Utilities;
using Mapsui.Widgets;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using SkiaSharp;
using CalroNia.Wpf.Extensions;
using Color = Mapsui.Styles.Color;
using RasterStyle = iSiMAN5.App.Controls.Map.Styles.RasterStyle;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
   internal class GisScreenshotViewModel : WindowViewModelBase
   {
      #region Constants and Fields

      /// <summary>
      /// Parent layers with these names are skipped when cloning. The label layer is rebuilt in
      /// CreateMap for the cloned inventory layer, so the parent's own label layer is not copied.
      /// </summary>
      private static readonly List<string> _excludedLayers = new List<string> { "$VertexLayer$", "$GpsLayer$", "$InventoryItemsLabelLayer$" };

      /// <summary>
      /// Supplies the source layers, the home position and the draw manager. The selection flag set
      /// by this window is written to that draw manager as well.
      /// </summary>
      private readonly GisViewModel _parent;
      /// <summary>
      /// The same renderer instances are registered with the map control, so toggling
      /// IgnoreSelection on these fields affects the drawn map.
      /// </summary>
      private readonly TagMarkerRenderer _tagMarkerRenderer = new TagMarkerRenderer();

      private readonly TreeMarkerRenderer _treeMarkerRenderer = new TreeMarkerRenderer();

      /// <summary>
      /// Created only in ViewAttachedHandler. Until then, selection toggling, SelectedArea and
      /// RemoveSelection treat it as absent.
      /// </summary>
      private RegionSelectionManager _regionSelectionManager;

      /// <summary>
      /// Layers in display order, topmost first, which is the reverse of the map's own order. The
      /// map's list is rebuilt from this collection whenever it changes.
      /// </summary>
      private ObservableCollection<ILayer> _layers = new ObservableCollection<ILayer>();

      private ObservableCollection<ILayer> _selectedLayers = new ObservableCollection<ILayer>();

      /// <summary>
      /// Cloned layers recognised by their reserved names in CreateMap. Each stays null when the
      /// parent has no such layer.
      /// </summary>
      private ILayer _inventoryItemLayer;

      private ILayer _drawLayer;

      private GisScreenshotView _view;

      private int _selectedLayersCount;

      private bool _ignoreInventoryItemSelection;

      private int _mapRotation;

      private bool _isSelectionActive;

      /// <summary>
      /// Raw text from the width box. It is returned only while ImageWidth is null, that is, while
      /// the text cannot be parsed.
      /// </summary>
      private string _imageWidthString;

      private int? _imageWidth;

      private string _imageHeightString;

      private int? _imageHeight;

      /// <summary>
      /// True exports at the on-screen size of the viewport or selection; false uses ImageWidth and
      /// ImageHeight.
      /// </summary>
      private bool _useImageRealSize = true;

      /// <summary>
      /// On-screen pixel size of the current viewport or selected region, written only by
      /// SetImageDimensions.
      /// </summary>
      private int _imageSizeRealWidth;

      private int _imageSizeRealHeight;

      #endregion

      #region Constructors and Destructors

      public GisScreenshotViewModel(GisViewModel parent)
      {
         this.Title = LocalizationHelper.GetLocalized("MapScreenshotManager");
         this._parent = parent;

         // The map control exists only after the view attaches, so all map setup waits for this
         // event.
         this.ViewAttached += this.ViewAttachedHandler;

         // Central dispatcher for side effects, so that setters can stay plain store-and-notify
         // code.
         this.PropertyChanged += (o, e) =>
         {

            switch (e.PropertyName)
            {
               case nameof(this.IgnoreInventoryItemSelection):

                  this.SetInventoryItemSelectionIgnoreState();
                  break;
               case nameof(this.MapRotation):

                  this.RotateMap();
                  break;
               case nameof(this.IsSelectionActive):

                  if (this._regionSelectionManager != null)
                  {
                     if (this.IsSelectionActive)
                        this._regionSelectionManager.Activate();
                     else
                     {
                        this._regionSelectionManager.Deactivate();
                     }
                  }
                  break;
               // In either direction the size fields are reset to the real screen size. When
               // switching to a custom size, this gives the user starting values to edit.
               case nameof(this.UseImageRealSize):

                  this.ImageWidth = this.ImageSizeRealWidth;
                  this.ImageHeight = this.ImageSizeRealHeight;
                  break;
               // ImageAspectRatio is notified whenever the real size changes. With a custom size,
               // the height is then recomputed from the width to keep the screen's proportions: a
               // width of 1000 with ratio 1.6 gives height 625.
               case nameof(this.ImageAspectRatio):

                  if (!this.UseImageRealSize)
                  {
                     if (this.ImageWidth != null)
                        this.ImageHeight = (int)Math.Round((double)this.ImageWidth / this.ImageAspectRatio, 0);
                  }
                  break;
            }
         };

         // Copies the count into a notifying property so that the CanLayerMove guards are
         // re-evaluated whenever the selection changes.
         this.SelectedLayers.CollectionChanged += (o, e) =>
         {
            this.SelectedLayersCount = this.SelectedLayers.Count;
         };
      }

      #endregion

      #region Public Properties

      private GisScreenshotView View
      {
         get
         {
            return this._view;
         }

         set
         {
            if (Equals(this._view, value))
               return;

            this._view = value;
            this.OnPropertyChanged();
         }
      }

      public ObservableCollection<ILayer> Layers
      {
         get
         {
            return this._layers;
         }

         private set
         {
            if (Equals(this.Layers, value))
               return;

            this._layers = value;
            this.OnPropertyChanged();
         }
      }

      public ObservableCollection<ILayer> SelectedLayers
      {
         get
         {
            return this._selectedLayers;
         }

         set
         {
            if (Equals(this.SelectedLayers, value))
               return;

            this._selectedLayers = value;
            this.OnPropertyChanged();
         }
      }

      public int SelectedLayersCount
      {
         get
         {
            return this._selectedLayersCount;
         }

         private set
         {
            if (this._selectedLayersCount == value)
               return;

            this._selectedLayersCount = value;

            this.OnPropertyChanged(nameof(this.CanLayerMoveUp));
            this.OnPropertyChanged(nameof(this.CanLayerMoveDown));
            this.OnPropertyChanged();
         }
      }

      public bool IgnoreInventoryItemSelection
      {
         get
         {
            return this._ignoreInventoryItemSelection;
         }

         set
         {
            if (this._ignoreInventoryItemSelection == value)
               return;

            this._ignoreInventoryItemSelection = value;
            this.OnPropertyChanged();
         }
      }

      public int MapRotation
      {
         get
         {
            return this._mapRotation;
         }

         set
         {
            if (this._mapRotation == value)
               return;

            this._mapRotation = value;
            this.OnPropertyChanged();
         }
      }

      public bool IsSelectionActive
      {
         get
         {
            return this._isSelectionActive;
         }

         set
         {
            if (this._isSelectionActive == value)
               return;

            this._isSelectionActive = value;
            this.OnPropertyChanged();
         }
      }

      /// <summary>
      /// Bound to the width text box. It shows the parsed number when there is one and otherwise
      /// shows the raw text.
      /// </summary>
      [Int]
      public string ImageWidthString
      {
         get
         {
            if (this.ImageWidth != null)
               return this.ImageWidth.Value.ToString();

            return this._imageWidthString;
         }

         set
         {
            if (string.Equals(this._imageWidthString, value, StringComparison.Ordinal))
               return;

            this._imageWidthString = value;
            this.OnPropertyChanged();

            // Unparseable text sets ImageWidth to null and leaves the height as it was.
            this.ImageWidth = value.TryConvert<int?>();

            // A valid width drives the height: 800 with ratio 2.0 gives 400. Setting ImageHeight
            // does not go through ImageHeightString's setter, so the two boxes do not update each
            // other in a loop.
            if (this.ImageWidth != null)
               this.ImageHeight = (int)Math.Round((double)this.ImageWidth / this.ImageAspectRatio, 0);
         }
      }

      public int? ImageWidth
      {
         get
         {
            return this._imageWidth;
         }

         // Also notifies the string property, so the text box shows values that were computed from
         // the other dimension.
         set
         {
            if (this.ImageWidth == value)
               return;

            this._imageWidth = value;

            this.OnPropertyChanged(nameof(this.ImageWidthString));
            this.OnPropertyChanged();
         }
      }

      [Int]
      public string ImageHeightString
      {
         get
         {
            if (this.ImageHeight != null)
               return this.ImageHeight.Value.ToString();

            return this._imageHeightString;
         }

         set
         {
            if (string.Equals(this._imageHeightString, value, StringComparison.Ordinal))
               return;

            this._imageHeightString = value;
            this.OnPropertyChanged();

            this.ImageHeight = value.TryConvert<int?>();

            // Inverse of the width case: a height of 400 with ratio 2.0 gives a width of 800.
            if (this.ImageHeight != null)
               this.ImageWidth = (int)Math.Round(this.ImageHeight.Value * this.ImageAspectRatio, 0);
         }
      }

      public int? ImageHeight
      {
         get
         {
            return this._imageHeight;
         }

         set
         {
            if (this.ImageHeight == value)
               return;

            this._imageHeight = value;

            this.OnPropertyChanged(nameof(this.ImageHeightString));
            this.OnPropertyChanged();
         }
      }

      public bool UseImageRealSize
      {
         get
         {
            return this._useImageRealSize;
         }

         set
         {
            if (this._useImageRealSize == value)
               return;

            this._useImageRealSize = value;

            this.OnPropertyChanged(nameof(this.UseImageRealSizeLabel));
            this.OnPropertyChanged();
         }
      }

      public int ImageSizeRealWidth
      {
         get
         {
            return this._imageSizeRealWidth;
         }

         private set
         {
            if (this._imageSizeRealWidth == value)
               return;

            this._imageSizeRealWidth = value;

            // The label and the aspect ratio are both derived from the real size. Notifying
            // ImageAspectRatio triggers the height recalculation in the constructor's handler.
            this.OnPropertyChanged(nameof(this.UseImageRealSizeLabel));
            this.OnPropertyChanged(nameof(this.ImageAspectRatio));
            this.OnPropertyChanged();
         }
      }

      public int ImageSizeRealHeight
      {
         get
         {
            return this._imageSizeRealHeight;
         }

         private set
         {
            if (this._imageSizeRealHeight == value)
               return;

            this._imageSizeRealHeight = value;

            this.OnPropertyChanged(nameof(this.UseImageRealSizeLabel));
            this.OnPropertyChanged(nameof(this.ImageAspectRatio));
            this.OnPropertyChanged();
         }
      }

      public string UseImageRealSizeLabel
      {
         get
         {
            // For a real size of 1024 by 768, this yields the localized screen-size text followed
            // by " (1024 x 768)".
            return this.UseImageRealSize ? LocalizationHelper.GetLocalized("ScreenSize") + " (" + this.ImageSizeRealWidth + " x " + this.ImageSizeRealHeight + ")" : LocalizationHelper.GetLocalized("CustomSize");
         }
      }

      public double ImageAspectRatio
      {
         get
         {
            // Returns 0 while the real height is still 0, which avoids a division by zero.
            if (this.ImageSizeRealHeight != 0)
               return (double)this.ImageSizeRealWidth / this.ImageSizeRealHeight;

            return 0;
         }
      }

      public bool IsSelection
      {
         get
         {
            // True only when a selection manager exists and reports an area.
            return this.SelectedArea != null;
         }
      }

      public Quad SelectedArea
      {
         get
         {
            return this._regionSelectionManager?.SelectedArea;
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Custom renderers are registered before the map is assigned, so the cloned styles and
      /// widgets are drawn with them. The tree and tag renderers are the shared instances that
      /// SetInventoryItemSelectionIgnoreState toggles.
      /// </summary>
      private void ViewAttachedHandler(object sender, ViewAttachedEventArgs e)
      {
         if (!(e.View is GisScreenshotView gsw))
            return;

         this.View = gsw;

         this.View.MapControl.Renderer.WidgetRenders[typeof(CenterMarkerWidget)] = new CenterMarkerWidgetSkiaRenderer();
         this.View.MapControl.Renderer.WidgetRenders[typeof(ScaleWidget)] = new ScaleWidgetSkiaRenderer();
         this.View.MapControl.Renderer.WidgetRenders[typeof(Hyperlink)] = new HyperlinkRenderer();
         this.View.MapControl.Renderer.StyleRenderers[typeof(TreeMarkerStyle)] = this._treeMarkerRenderer;
         this.View.MapControl.Renderer.StyleRenderers[typeof(TagMarkerStyle)] = this._tagMarkerRenderer;
         this.View.MapControl.Renderer.StyleRenderers[typeof(RasterStyle)] = new RasterRenderer();
         this.View.MapControl.Renderer.StyleRenderers[typeof(RotatingLabelStyle)] = new RotatingLabelRenderer();

         this.View.MapControl.Map = this.CreateMap();

         // The selection manager and the viewport handler are attached after the map is set, so
         // both act on the control that shows the cloned map.
         this._regionSelectionManager = new RegionSelectionManager(this.View.MapControl);
         this._regionSelectionManager.SelectionChanged += this.SelectionManagerSelectionChanged;
         this.View.MapControl.Viewport.ViewportChanged += this.MapControlViewportChanged;
      }

      #region Map

      private Mapsui.Map CreateMap()
      {
         var map = new Mapsui.Map { CRS = "EPSG:3857", Transformation = App.Program.Transformation };

         // Home goes to the parent map's centre and resolution as they are when Home runs, not as
         // they were when this map was built.
         map.Home = n =>
         {
            n.NavigateTo(this._parent.MapControl.Viewport.Center, this._parent.MapControl.Viewport.Resolution);
         };

         // Parent layers are cloned in order. The reserved inventory and drawing layers are
         // renamed to localized names, and references to them are kept.
         foreach (var ml in this._parent.Map.Layers)
         {
            if (_excludedLayers.Contains(ml.Name))
               continue;

            var l = ml.Clone();

            if (l.Name == "$InventoryItemsLayer$")
            {
               this._inventoryItemLayer = l;
               l.Name = LocalizationHelper.GetLocalized("InventoryItemsLayer");
            }
            else if (l.Name == "$DrawLayer$")
            {
               l.Name = LocalizationHelper.GetLocalized("DrawingLayer");
               this._drawLayer = l;
            }

            // Enabling or disabling any cloned layer reaches MapsuiLayerPropertyChanged.
            l.PropertyChanged += this.MapsuiLayerPropertyChanged;
            map.Layers.Add(l);

            // The label layer is inserted directly after the inventory layer. The check uses the
            // parent layer's name because the clone has just been renamed.
            if (ml.Name == "$InventoryItemsLayer$" && this._inventoryItemLayer != null)
            {
               var label = new LabelLayer(this._inventoryItemLayer as MemoryLayer) { Name = "$InventoryItemsLabelLayer$" };
               map.Layers.Add(label);
            }
         }

         // Label layers are left out, and the list is reversed so that the topmost map layer
         // appears first. On every change, the handler below refills map.Layers from this list in
         // reverse.
         var labelLayers = map.Layers.OfType<LabelLayer>().ToList();
         this.Layers = map.Layers.Where(x => !(x is LabelLayer)).Reverse().ToObservableCollection();
         this.Layers.CollectionChanged += (o, e) =>
         {
            map.Layers.Clear();

            foreach (var l in this.Layers.Reverse())
            {
               map.Layers.Add(l);

               if (l == this._inventoryItemLayer)
                  foreach (var label in labelLayers)
                     map.Layers.Add(label);
            }
         };

         // Reuses GisViewModel's static helpers for attribution placement and zoom limits on the
         // cloned layer list.
         GisViewModel.RepositionAttributions(map.Layers);
         GisViewModel.SetMapZoomLimits(map);

         var zoomWidget = GisViewModel.CreateZoomInOutWidget();
         zoomWidget.MarginY = zoomWidget.MarginX;
         map.Widgets.Add(zoomWidget);

         return map;
      }

      private enum StreamType
      {
         Image,
         Pdf
      }

      /// <summary>
      /// Works on a new Viewport built from the control's viewport, and changes only that object's
      /// centre, size and resolution.
      /// </summary>
      private async Task<Stream> GetMapStream(StreamType streamType)
      {
         var viewport = new Viewport(this.View.MapControl.Viewport);

         // With a selection, the render viewport is centred on it and sized to its on-screen
         // pixels at the current resolution.
         if (this.IsSelection)
            this.SetRenderViewport(viewport, this.SelectedArea);

         // A custom size applies only when both width and height parse. It keeps the same world
         // area (the selection or the visible extent) and fits it into the requested pixels
         // through a new resolution.
         if (!this.UseImageRealSize)
         {
            if (this.ImageWidth != null)
            {
               if (this.ImageHeight != null)
               {
                  var box = this.IsSelection
                          ? this.SelectedArea
                          : this.View.MapControl.Viewport.WindowExtent;

                  // Corner-to-corner distances give the world size even when the map is rotated
                  // and the box edges are not axis aligned.
                  var w = box.TopLeft.Distance(box.TopRight);
                  var h = box.TopLeft.Distance(box.BottomLeft);

                  double resolution = ZoomHelper.DetermineResolution(w, h, (double)this.ImageWidth, (double)this.ImageHeight);
                  viewport.Width = (double)this.ImageWidth;
                  viewport.Height = (double)this.ImageHeight;
                  viewport.SetResolution(resolution);
               }
            }
         }

         // Data is loaded for the exact extent and resolution to be rendered, which may differ
         // from what the control currently shows.
         await this.PreloadLayers(viewport.Resolution, viewport.Extent);

         if (streamType == StreamType.Image)
            return this.View.MapControl.Renderer.RenderToBitmapStream(viewport, this.View.MapControl.Map.Layers, null, Color.White);

         var md = new SKDocumentPdfMetadata
         {
            Author = "iSiMAN5",
            Creation = DateTime.Now,
            Creator = "iSiMAN5",
            Modified = DateTime.Now,
            Producer = "iSiMAN5",
            Subject = "Map export",
            Title = "Map export",
            RasterDpi = 300,
            EncodingQuality = 100
         };

         return this.View.MapControl.Renderer.RenderToPdfStream(md, viewport, this.View.MapControl.Map.Layers, null, Color.White, 0.74999994F);
      }

      /// <summary>
      /// Projects the selected quad's corners to screen pixels, so the render keeps the current
      /// resolution. For example, corners at screen (100, 50) and (500, 350) give a 400 by 300
      /// viewport centred on the quad's centroid.
      /// </summary>
      private void SetRenderViewport(Viewport viewport, Quad selectedArea)
      {
         var polygon = selectedArea.ToPolygon();

         var topLeft = this.View.MapControl.Viewport.WorldToScreen(selectedArea.TopLeft);
         var bottomRight = this.View.MapControl.Viewport.WorldToScreen(selectedArea.BottomRight);

         int w = (int)Math.Ceiling(Math.Abs(bottomRight.X - topLeft.X));
         int h = (int)Math.Ceiling(Math.Abs(topLeft.Y - bottomRight.Y));

         viewport.SetCenter(polygon.GetCentroid());
         viewport.Width = w;
         viewport.Height = h;
      }

      /// <summary>
      /// Navigation failures are logged only, so a map button cannot end in an unhandled exception.
      /// </summary>
      private void NavigateTo(BoundingBox boundingBox)
      {
         try
         {
            GisViewModel.NavigateTo(this.View.MapControl, boundingBox);
         }
         catch (Exception e)
         {
            Log.Error(e);
         }
      }

      /// <summary>
      /// Sets the flag on both marker renderers and on the parent's draw manager. It then marks the
      /// inventory and drawing layers as changed so that they redraw with the new setting.
      /// </summary>
      private void SetInventoryItemSelectionIgnoreState()
      {
         this._treeMarkerRenderer.IgnoreSelection = this.IgnoreInventoryItemSelection;
         this._tagMarkerRenderer.IgnoreSelection = this.IgnoreInventoryItemSelection;

         this._inventoryItemLayer?.DataHasChanged();

         this._parent.DrawManager.IgnoreSelection = this.IgnoreInventoryItemSelection;

         this._drawLayer?.DataHasChanged();
      }

      /// <summary>
      /// Values outside 0 to 360, or a call before the view exists, are ignored. The rotation is
      /// animated over 200.
      /// </summary>
      private void RotateMap()
      {
         if (this.MapRotation >= 0 && this.MapRotation <= 360 && this.View != null)
            this.View.MapControl.Navigator.RotateTo(this.MapRotation, 200);
      }

      #endregion

      #region Map events

      /// <summary>
      /// On an Enabled change, the last map layer is removed and added again. Zoom limits are then
      /// recomputed for the current set of layers, and a layer that has just been enabled gets a
      /// data refresh.
      /// </summary>
      private void MapsuiLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (this.View?.MapControl.Map != null && e.PropertyName == nameof(ILayer.Enabled))
         {
            if (this.View.MapControl.Map.Layers.Count > 0)
            {
               var lastLayer = this.View.MapControl.Map.Layers.Last();
               this.View.MapControl.Map.Layers.Remove(lastLayer);
               this.View.MapControl.Map.Layers.Add(lastLayer);
            }

            GisViewModel.SetMapZoomLimits(this.View.MapControl.Map, this.View.MapControl);

            if (sender is ILayer l && l.Enabled)
               this.View.MapControl.RefreshData(ChangeType.Continuous);
         }
      }

      /// <summary>
      /// Any size or resolution change of the on-screen viewport recomputes the real image size,
      /// which also refreshes the label and the aspect ratio.
      /// </summary>
      private void MapControlViewportChanged(object sender, PropertyChangedEventArgs e)
      {
         string name = e.PropertyName;

         switch (name)
         {
            case nameof(Viewport.SetSize):
               this.SetImageDimensions();
               break;
            case nameof(Viewport.Width):
               this.SetImageDimensions();
               break;
            case nameof(Viewport.Height):
               this.SetImageDimensions();
               break;
            case nameof(Viewport.Resolution):
               this.SetImageDimensions();
               break;
         }
      }

      /// <summary>
      /// A selection change switches the real size between the selected region and the whole
      /// viewport.
      /// </summary>
      private void SelectionManagerSelectionChanged()
      {
         this.SetImageDimensions();
      }

      #endregion
      #region Image and PDF rendering and export

      /// <summary>
      /// This is async void, so no caller can observe a failure. Every exception is therefore
      /// logged and shown here.
      /// </summary>
      public async void SaveImage()
      {
         try
         {
            var dialog = new SaveFileDialog
            {
               Filter = "PNG (*.png)|*.png" +
                        "|JPEG (*.jpg, *.jpeg)|*.jpg;*.jpeg" +
                        "|Bitmap (*.bmp)|*.bmp" +
                        "|GIF (*.gif)|*.gif" +
                        "|TIFF (*.tif, *.tiff)|*.tif;*.tiff",
               FileName = "Map.png"
            };

            if (dialog.ShowDialog() == true)
            {
               var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

               // Rendering and writing run on a worker task while the progress dialog is open. The
               // stream is written through the SaveImage extension with the chosen file name.
               await Task.Run(async () =>
               {
                  using (var mapStream = await this.GetMapStream(StreamType.Image))
                     mapStream.SaveImage(dialog.FileName);
               });

               pd.CloseDialog(null);
               await this.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
            }
         }
         catch (Exception e)
         {
            Log.Error(e);
            await this.ShowErrorDialog(e.Message);
         }
      }

      public async void SavePdf()
      {
         try
         {
            var dialog = new SaveFileDialog
            {
               Filter = "PDF (*.pdf)|*.pdf",
               FileName = "Map.pdf"
            };

            if (dialog.ShowDialog() == true)
            {
               var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

               // Same flow as SaveImage, but the PDF stream is written through Save.
               await Task.Run(async () =>
               {
                  using (var mapStream = await this.GetMapStream(StreamType.Pdf))
                     mapStream.Save(dialog.FileName);
               });

               pd.CloseDialog(null);
               await this.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
            }
         }
         catch (Exception e)
         {
            Log.Error(e);
            await this.ShowErrorDialog(e.Message);
         }
      }

      public async void CopyToClipboard()
      {
         try
         {
            var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

            await Task.Run(async () =>
            {
               using (var mapStream = await this.GetMapStream(StreamType.Image))
               {
                  // The bitmap is built on the worker task and handed to the UI thread, because
                  // WPF's clipboard must be used from an STA thread.
                  var image = mapStream.ToImageFactory().ToBitmapImage();

                  Execute.OnUIThread(() =>
                   {
                      System.Windows.Clipboard.SetImage(image);
                   });
               }
            });

            pd.CloseDialog(null);
            await this.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImageCopied"));
         }
         catch (Exception e)
         {
            Log.Error(e);
            await this.ShowErrorDialog(e.Message);
         }
      }

      #endregion
      #region Map Buttons

      /// <summary>
      /// Fits the view to the inventory layer's envelope, but only when that layer exists and is
      /// enabled.
      /// </summary>
      public void ZoomAllInventoryItems()
      {
         if (this._inventoryItemLayer != null && this._inventoryItemLayer.Enabled)
         {
            this.NavigateTo(this._inventoryItemLayer.Envelope);
         }
      }

      public void RemoveSelection()
      {
         if (this._regionSelectionManager != null)
            this._regionSelectionManager.Clear();
      }

      #endregion

      #region Layer moving

      /// <summary>
      /// Moves each selected layer one place, starting with the layer nearest the edge it moves
      /// toward, so that a block of neighbouring layers shifts together. The offset is a layer's
      /// rank in that order and stops it from passing the selected layers ahead of it. For example,
      /// with indices 0 and 2 selected and moving up, index 0 stays (0 &gt; 0 fails) and index 2
      /// moves to 1 (2 &gt; 1).
      /// </summary>
      private async Task DoLayerMove(bool up)
      {
         try
         {
            var selectedLayers = this.SelectedLayers.OrderBy(x => this.Layers.IndexOf(x)).ToList();

            if (!up)
               selectedLayers.Reverse();

            foreach (var layer in selectedLayers)
            {
               int index = this.Layers.IndexOf(layer);
               int offset = selectedLayers.IndexOf(layer);

               if (up && index > 0 && index > offset)
               {
                  // Each Move fires Layers.CollectionChanged, which rebuilds the map's layer list,
                  // so the map order follows every single step.
                  this.Layers.Move(index, index - 1);
               }
               else if (!up && index < this.Layers.Count - 1 && index < this.Layers.Count - offset - 1)
               {
                  this.Layers.Move(index, index + 1);
               }
            }
         }
         catch (Exception e)
         {
            Log.Error(e);
            await this.ShowErrorDialog(e.Message);
         }
      }

      public async void LayerMoveUp()
      {
         if (this.CanLayerMoveUp)
            await this.DoLayerMove(true);
      }

      /// <summary>
      /// Both moves need at least one selected layer. These values are re-notified whenever
      /// SelectedLayersCount changes.
      /// </summary>
      public bool CanLayerMoveUp
      {
         get
         {
            return this.SelectedLayersCount > 0;
         }
      }

      public async void LayerMoveDown()
      {
         if (this.CanLayerMoveDown)
            await this.DoLayerMove(false);
      }

      public bool CanLayerMoveDown
      {
         get
         {
            return this.SelectedLayersCount > 0;
         }
      }

      #endregion
      #region Width/height calculations

      /// <summary>
      /// With a selection, the real size is the selection's on-screen extent at the current
      /// resolution; without one, it is the viewport size. Both are rounded up, so a 640.3 by 480.0
      /// viewport gives 641 by 480.
      /// </summary>
      private void SetImageDimensions()
      {
         if (this.IsSelection)
         {
            var topLeft = this.View.MapControl.Viewport.WorldToScreen(this.SelectedArea.TopLeft);
            var bottomRight = this.View.MapControl.Viewport.WorldToScreen(this.SelectedArea.BottomRight);

            this.ImageSizeRealWidth = (int)Math.Ceiling(Math.Abs(bottomRight.X - topLeft.X));
            this.ImageSizeRealHeight = (int)Math.Ceiling(Math.Abs(topLeft.Y - bottomRight.Y));
            return;
         }

         this.ImageSizeRealWidth = (int)Math.Ceiling(this.View.MapControl.Viewport.Width);
         this.ImageSizeRealHeight = (int)Math.Ceiling(this.View.MapControl.Viewport.Height);
      }

      #endregion
      #region Preload layers

      /// <summary>
      /// Requests data for each enabled layer in turn and polls Busy every 500 ms. After 240 polls,
      /// about 120 seconds for a single layer, it throws a localized error, which the export's
      /// catch block logs and shows.
      /// </summary>
      private async Task PreloadLayers(double resolution, BoundingBox extent)
      {
         foreach (var layer in this.View.MapControl.Map.Layers)
         {
            if (!layer.Enabled)
               continue;

            layer.RefreshData(extent, resolution, ChangeType.Continuous);

            int counter = 0;

            while (layer.Busy)
            {
               await Task.Delay(500);
               counter++;

               if (counter == 240)
                  throw new ISiManException(LocalizationHelper.GetLocalized("Messages.LoadingLayerDataLong"));
            }
         }
      }

      #endregion

      #endregion
   }
}
