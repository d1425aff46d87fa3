/*
 * Lays out a printable map page and turns it into a PDF, an image or a clipboard picture. It
 * builds its own Mapsui map from the parent GIS view's layers and places it as a background
 * MapItem on a page canvas, with labels, images, scale bars, compass roses and legends on top.
 * Page geometry flows from PaperSize and PaperOrientation through PageWidth, PageHeight and the
 * margins into derived designer sizes. The constructor's PropertyChanged handler reacts to those
 * notifications by resizing the page, rescaling items or rotating the map. Draw renders
 * DesignerItems onto a SkiaSharp canvas shared by all outputs. PrintLayout snapshots of this state
 * live in the project's map settings, are saved through the repository and are exchanged as XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Caliburn.Micro;
using ExtendedXmlSerializer;
using ExtendedXmlSerializer.Configuration;
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Controls.Map.PrintItems;
using iSiMAN5.App.Controls.Map.Rendering;
using iSiMAN5.App.Controls.Map.Styles;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.UI;
using Mapsui.UI.Wpf;
using Mapsui.Utilities;
using Mapsui.Widgets;
using Mapsui.Widgets.Zoom;
using Microsoft.Win32;
using NaturalSort.Extension;
using SkiaSharp;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Designer;
using CalroNia.Wpf.Designer.Enums;
using CalroNia.Wpf.Designer.Items;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal partial class GisPrintViewModel : WindowViewModelBase
    {
        /// <summary>
        /// Owning GIS view model. It supplies the source map and viewport for CreateMap, the
        /// DrawManager, the legend tools, the database and the project whose print layouts are
        /// stored.
        /// </summary>
        private readonly GisViewModel _parent;
        /// <summary>
        /// Layer names that CreateMap skips when copying the parent's layers. The label layer is
        /// then rebuilt over this map's own inventory layer instead of being copied.
        /// </summary>
        private static readonly List<string> _excludedLayers = new List<string> { "$VertexLayer$", "$GpsLayer$", "$InventoryItemsLabelLayer$" };

        /// <summary>
        /// Portrait width and height for each named size, in the same units as PageWidth,
        /// PageHeight and the margins; SetPaperSize swaps them for landscape. PaperSize.Custom has
        /// no entry, so a custom page keeps whatever size it holds.
        /// </summary>
        private static readonly List<(PaperSize Size, int Width, int Height)> _paperSizes = new List<(PaperSize Size, int Width, int Height)>
        {
            (PaperSize.A5, 148, 210),
            (PaperSize.A4, 210, 297),
            (PaperSize.A3, 297, 420),
            (PaperSize.A2, 420, 594),
            (PaperSize.A1, 594, 841),
            (PaperSize.A0, 841, 1188),
        };

        /// <summary>
        /// Content size seen by the previous AdjustDesignerItems call. Both are null until the
        /// first call, which only records the size; later calls scale items by the ratio of new to
        /// old.
        /// </summary>
        private double? _lastContentWidth;
        private double? _lastContentHeight;
        private readonly MapControl _mapControl;
        /// <summary>
        /// Kept as fields so SetInventoryItemSelectionIgnoreState can switch selection drawing on
        /// the same renderer instances that InitMapControl registers for the tree and tag marker
        /// styles.
        /// </summary>
        private readonly TreeMarkerRenderer _treeMarkerRenderer = new TreeMarkerRenderer();
        private readonly TagMarkerRenderer _tagMarkerRenderer = new TagMarkerRenderer();
        /// <summary>
        /// Set by CreateMap to the cloned inventory layer and drawing layer. They stay null when
        /// the parent map has no such layer, and every use checks for that.
        /// </summary>
        private ILayer _inventoryItemLayer;
        private ILayer _drawLayer;
        /// <summary>
        /// Name last saved, loaded or renamed; offered as the default name in the save dialog.
        /// </summary>
        private string _lastLayoutName;
        /// <summary>
        /// Timestamp of the last mouse wheel event that MapControl_PreviewMouseWheel let through.
        /// </summary>
        private int _lastWheelTimestamp = int.MinValue;

        public List<ListBoxTextItem<PaperSize>> PaperSizes { get; } = new List<ListBoxTextItem<PaperSize>>
        {
            new ListBoxTextItem<PaperSize>("A5", PaperSize.A5),
            new ListBoxTextItem<PaperSize>("A4", PaperSize.A4),
            new ListBoxTextItem<PaperSize>("A3", PaperSize.A3),
            new ListBoxTextItem<PaperSize>("A2", PaperSize.A2),
            new ListBoxTextItem<PaperSize>("A1", PaperSize.A1),
            new ListBoxTextItem<PaperSize>("A0", PaperSize.A0),
            new ListBoxTextItem<PaperSize>("CustomPaperSize", PaperSize.Custom, true),
        };

        /// <summary>
        /// Starts as A4 landscape, so the constructor's SetPaperSize sets PageWidth 297 and
        /// PageHeight 210.
        /// </summary>
        private PaperSize _paperSize = PaperSize.A4;

        public List<ListBoxTextItem<PaperOrientation>> PaperOrientations { get; } = new List<ListBoxTextItem<PaperOrientation>>
        {
            new ListBoxTextItem<PaperOrientation>("PaperPortrait", PaperOrientation.Portrait, true),
            new ListBoxTextItem<PaperOrientation>("PaperLandscape", PaperOrientation.Landscape, true),
        };

        private PaperOrientation _paperOrientation = PaperOrientation.Landscape;
        private ObservableCollection<ILayer> _layers = new ObservableCollection<ILayer>();
        private ObservableCollection<ILayer> _selectedLayers = new ObservableCollection<ILayer>();
        private int _selectedLayersCount;
        private bool _ignoreInventoryItemSelection;
        private int _mapRotation;
        private int? _pageWidth;
        private int? _pageHeight;
        private int? _leftMargin = 10;
        private int? _topMargin = 10;
        private int? _rightMargin = 10;
        private int? _bottomMargin = 10;
        /// <summary>
        /// Designer zoom as a percentage. PageMarginScaled divides it by 100, and ScaleIconClicked
        /// resets it to 100.
        /// </summary>
        private double _designerScaleFactor = 100;
        private double _screenActualWidth;
        private double _screenActualHeight;
        private GraphicalObjectCollection _designerItems = new GraphicalObjectCollection();
        private GraphicalObjectCollection _selectedDesignerItems = new GraphicalObjectCollection();
        private int _selectedDesignerItemsCount;
        private PrintItemBase _editedItem;
        private SortedObservableCollection<PrintLayout> _layouts;
        private ObservableCollection<PrintLayout> _selectedLayouts = new ObservableCollection<PrintLayout>();
        private int _selectedLayoutsCount;

        /// <summary>
        /// Layers in display order, topmost first. CreateMap fills it with the map's layers
        /// reversed, and its CollectionChanged handler rebuilds the map's layer list in reverse
        /// again after every change.
        /// </summary>
        public ObservableCollection<ILayer> Layers
        {
            get => _layers;
            private set
            {
                if (Equals(Layers, value))
                {
                    return;
                }

                _layers = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ILayer> SelectedLayers
        {
            get => _selectedLayers;
            set
            {
                if (Equals(SelectedLayers, value))
                {
                    return;
                }

                _selectedLayers = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors SelectedLayers.Count, kept current by the constructor's handler, so the layer
        /// move guards get property change notifications that the collection alone doesn't raise.
        /// </summary>
        public int SelectedLayersCount
        {
            get => _selectedLayersCount;
            private set
            {
                if (_selectedLayersCount == value)
                {
                    return;
                }

                _selectedLayersCount = value;
                OnPropertyChanged(nameof(CanLayerMoveUp));
                OnPropertyChanged(nameof(CanLayerMoveDown));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changes reach SetInventoryItemSelectionIgnoreState through the constructor's
        /// PropertyChanged handler.
        /// </summary>
        public bool IgnoreInventoryItemSelection
        {
            get => _ignoreInventoryItemSelection;
            set
            {
                if (_ignoreInventoryItemSelection == value)
                {
                    return;
                }

                _ignoreInventoryItemSelection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rotation in degrees. The constructor's handler passes changes to RotateMap, which acts
        /// only on values from 0 to 360.
        /// </summary>
        public int MapRotation
        {
            get => _mapRotation;
            set
            {
                if (_mapRotation == value)
                {
                    return;
                }

                _mapRotation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text binding for PageWidth, validated by the Int attribute. Input goes through
        /// TryConvert&lt;int?&gt;. PageWidth's setter raises this property too, so the text follows
        /// programmatic changes.
        /// </summary>
        [Int]
        public string PageWidthString
        {
            get => PageWidth?.ToString();
            set
            {
                if (string.Equals(PageWidthString, value, StringComparison.Ordinal))
                {
                    return;
                }

                PageWidth = value.TryConvert<int?>();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Page width in the units of _paperSizes, null while unset. Every derived size is raised
        /// here. DesignerContentWidth and DesignerContentHeight in turn make the constructor's
        /// handler run AdjustDesignerItems.
        /// </summary>
        public int? PageWidth
        {
            get => _pageWidth;
            set
            {
                if (PageWidth.Equals(value))
                {
                    return;
                }

                _pageWidth = value;
                OnPropertyChanged(nameof(PageWidthString));
                OnPropertyChanged(nameof(PdfWidth));
                OnPropertyChanged(nameof(DesignerWidth));
                OnPropertyChanged(nameof(DesignerContentWidth));
                OnPropertyChanged(nameof(PageMargin));
                OnPropertyChanged(nameof(DesignerContentHeight));
                OnPropertyChanged(nameof(PageMarginScaled));
                OnPropertyChanged();
            }
        }

        [Int]
        public string PageHeightString
        {
            get => PageHeight?.ToString();
            set
            {
                if (string.Equals(PageHeightString, value, StringComparison.Ordinal))
                {
                    return;
                }

                PageHeight = value.TryConvert<int?>();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Vertical counterpart of PageWidth. SetPaperSize assigns the width before the height, so
        /// when both change, items are rescaled in two separate steps.
        /// </summary>
        public int? PageHeight
        {
            get => _pageHeight;
            set
            {
                if (PageHeight.Equals(value))
                {
                    return;
                }

                _pageHeight = value;
                OnPropertyChanged(nameof(PageHeightString));
                OnPropertyChanged(nameof(PdfHeight));
                OnPropertyChanged(nameof(DesignerHeight));
                OnPropertyChanged(nameof(DesignerContentHeight));
                OnPropertyChanged(nameof(PageMargin));
                OnPropertyChanged(nameof(DesignerContentWidth));
                OnPropertyChanged(nameof(PageMarginScaled));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only for PaperSize.Custom. PaperSize's setter raises it, so bindings to it update
        /// when the size changes.
        /// </summary>
        public bool CustomPageSize => PaperSize == PaperSize.Custom;

        /// <summary>
        /// The constructor's handler reacts to a new size by reloading width and height from
        /// _paperSizes and then calling FitPage(false).
        /// </summary>
        public PaperSize PaperSize
        {
            get => _paperSize;
            set
            {
                if (_paperSize == value)
                {
                    return;
                }

                _paperSize = value;
                OnPropertyChanged(nameof(CustomPageSize));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// For named sizes the constructor's handler reloads the table values in the new
        /// orientation. For Custom there is no table entry, so it swaps the current width and
        /// height.
        /// </summary>
        public PaperOrientation PaperOrientation
        {
            get => _paperOrientation;
            set
            {
                if (_paperOrientation == value)
                {
                    return;
                }

                _paperOrientation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Page size in designer units, found by dividing by 0.26458332. For A4 landscape, 297 /
        /// 0.26458332 ≈ 1122.5 and 210 / 0.26458332 ≈ 793.7. Both are zero while the page size is
        /// unset.
        /// </summary>
        public double PdfWidth => PageWidth.HasValue ? PageWidth.Value / 0.26458332f : 0;
        public double PdfHeight => PageHeight.HasValue ? PageHeight.Value / 0.26458332f : 0;
        /// <summary>
        /// Whole-unit page size used by the designer, the clip in Draw and the bitmap. Flooring
        /// gives 1122 × 793 for A4 landscape. The content size subtracts the clamped margins, for
        /// example 1122 − 37 − 37 = 1048.
        /// </summary>
        public double DesignerWidth => Math.Floor(PdfWidth);
        public double DesignerHeight => Math.Floor(PdfHeight);
        public double DesignerContentWidth => DesignerWidth - PageMargin.Left - PageMargin.Right;
        public double DesignerContentHeight => DesignerHeight - PageMargin.Top - PageMargin.Bottom;

        /// <summary>
        /// Text binding for LeftMargin. The attributes require an integer of at least 0; the other
        /// margin strings follow the same pattern.
        /// </summary>
        [Int]
        [MinLocalized(0)]
        public string LeftMarginString
        {
            get => LeftMargin?.ToString();
            set
            {
                if (string.Equals(LeftMarginString, value, StringComparison.Ordinal))
                {
                    return;
                }

                LeftMargin = value.TryConvert<int?>();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Margin in page units. Its setter raises PageMargin and both content sizes because the
        /// margins feed those values, and the content sizes drive AdjustDesignerItems.
        /// </summary>
        public int? LeftMargin
        {
            get => _leftMargin;
            set
            {
                if (LeftMargin.Equals(value))
                {
                    return;
                }

                _leftMargin = value;
                OnPropertyChanged(nameof(LeftMarginString));
                OnPropertyChanged(nameof(PageMargin));
                OnPropertyChanged(nameof(DesignerContentWidth));
                OnPropertyChanged(nameof(DesignerContentHeight));
                OnPropertyChanged(nameof(PageMarginScaled));
                OnPropertyChanged();
            }
        }

        [Int]
        [MinLocalized(0)]
        public string TopMarginString
        {
            get => TopMargin?.ToString();
            set
            {
                if (string.Equals(TopMarginString, value, StringComparison.Ordinal))
                {
                    return;
                }

                TopMargin = value.TryConvert<int?>();
                OnPropertyChanged();
            }
        }

        public int? TopMargin
        {
            get => _topMargin;
            set
            {
                if (TopMargin.Equals(value))
                {
                    return;
                }

                _topMargin = value;
                OnPropertyChanged(nameof(TopMarginString));
                OnPropertyChanged(nameof(PageMargin));
                OnPropertyChanged(nameof(DesignerContentWidth));
                OnPropertyChanged(nameof(DesignerContentHeight));
                OnPropertyChanged(nameof(PageMarginScaled));
                OnPropertyChanged();
            }
        }

        [Int]
        [MinLocalized(0)]
        public string RightMarginString
        {
            get => RightMargin?.ToString();
            set
            {
                if (string.Equals(RightMarginString, value, StringComparison.Ordinal))
                {
                    return;
                }

                RightMargin = value.TryConvert<int?>();
                OnPropertyChanged();
            }
        }

        public int? RightMargin
        {
            get => _rightMargin;
            set
            {
                if (RightMargin.Equals(value))
                {
                    return;
                }

                _rightMargin = value;
                OnPropertyChanged(nameof(RightMarginString));
                OnPropertyChanged(nameof(PageMargin));
                OnPropertyChanged(nameof(DesignerContentWidth));
                OnPropertyChanged(nameof(DesignerContentHeight));
                OnPropertyChanged(nameof(PageMarginScaled));
                OnPropertyChanged();
            }
        }

        [Int]
        [MinLocalized(0)]
        public string BottomMarginString
        {
            get => BottomMargin?.ToString();
            set
            {
                if (string.Equals(BottomMarginString, value, StringComparison.Ordinal))
                {
                    return;
                }

                BottomMargin = value.TryConvert<int?>();
                OnPropertyChanged();
            }
        }

        public int? BottomMargin
        {
            get => _bottomMargin;
            set
            {
                if (BottomMargin.Equals(value))
                {
                    return;
                }

                _bottomMargin = value;
                OnPropertyChanged(nameof(BottomMarginString));
                OnPropertyChanged(nameof(PageMargin));
                OnPropertyChanged(nameof(DesignerContentWidth));
                OnPropertyChanged(nameof(DesignerContentHeight));
                OnPropertyChanged(nameof(PageMarginScaled));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each margin is converted like the page size and floored, so 10 gives floor(37.8) = 37. A
        /// pair is dropped to zero when it would fill its direction. A custom page 19 wide is 71
        /// units wide; 37 + 37 = 74 ≥ 71, so left and right become 0, while top and bottom are
        /// checked on their own.
        /// </summary>
        public Thickness PageMargin
        {
            get
            {
                var left = LeftMargin.HasValue ? Math.Floor(LeftMargin.Value / 0.26458332f) : 0;
                var top = TopMargin.HasValue ? Math.Floor(TopMargin.Value / 0.26458332f) : 0;
                var right = RightMargin.HasValue ? Math.Floor(RightMargin.Value / 0.26458332f) : 0;
                var bottom = BottomMargin.HasValue ? Math.Floor(BottomMargin.Value / 0.26458332f) : 0;
                if (left + right >= DesignerWidth)
                {
                    left = 0;
                    right = 0;
                }

                if (top + bottom >= DesignerHeight)
                {
                    top = 0;
                    bottom = 0;
                }

                return new Thickness(left, top, right, bottom);
            }
        }

        /// <summary>
        /// Margin at the current designer zoom. At DesignerScaleFactor 150 the factor is 1.5, and a
        /// margin of 37 becomes 55.5.
        /// </summary>
        public Thickness PageMarginScaled
        {
            get
            {
                var pageMargin = PageMargin;
                var factor = DesignerScaleFactor / 100;
                return new Thickness(pageMargin.Left * factor, pageMargin.Top * factor, pageMargin.Right * factor,
                    pageMargin.Bottom * factor);
            }
        }

        public double DesignerScaleFactor
        {
            get => _designerScaleFactor;
            set
            {
                if (_designerScaleFactor == value)
                {
                    return;
                }

                _designerScaleFactor = value;
                OnPropertyChanged(nameof(PageMarginScaled));
                OnPropertyChanged();
            }
        }

        public double ScreenActualWidth
        {
            get => _screenActualWidth;
            set
            {
                if (_screenActualWidth == value)
                {
                    return;
                }

                _screenActualWidth = value;
                OnPropertyChanged();
            }
        }

        public double ScreenActualHeight
        {
            get => _screenActualHeight;
            set
            {
                if (_screenActualHeight == value)
                {
                    return;
                }

                _screenActualHeight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Print items in z-order, with index 0 at the front. New items are inserted at 0 and Draw
        /// paints the list in reverse, so the MapItem added first by LoadDesignerItems stays behind
        /// everything.
        /// </summary>
        public GraphicalObjectCollection DesignerItems
        {
            get => _designerItems;
            set
            {
                if (Equals(_designerItems, value))
                {
                    return;
                }

                _designerItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selection bound to the designer. Its first item becomes EditedItem through the
        /// constructor's CollectionChanged handler.
        /// </summary>
        public GraphicalObjectCollection SelectedDesignerItems
        {
            get => _selectedDesignerItems;
            set
            {
                if (Equals(_selectedDesignerItems, value))
                {
                    return;
                }

                _selectedDesignerItems = value;
                OnPropertyChanged(nameof(CanDeleteItem));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Count mirror that refreshes CanDeleteItem and both item move guards when the selection
        /// size changes.
        /// </summary>
        public int SelectedDesignerItemsCount
        {
            get => _selectedDesignerItemsCount;
            private set
            {
                if (_selectedDesignerItemsCount == value)
                {
                    return;
                }

                _selectedDesignerItemsCount = value;
                OnPropertyChanged(nameof(CanDeleteItem));
                OnPropertyChanged(nameof(CanItemMoveUp));
                OnPropertyChanged(nameof(CanItemMoveDown));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Item whose properties are being edited: the first selected item, or null when nothing is
        /// selected.
        /// </summary>
        public PrintItemBase EditedItem
        {
            get => _editedItem;
            private set
            {
                if (Equals(_editedItem, value))
                {
                    return;
                }

                _editedItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Saved layouts, sorted naturally by name. It wraps the project's PrintLayouts at
        /// construction, and SaveLayouts writes it back as a whole.
        /// </summary>
        public SortedObservableCollection<PrintLayout> Layouts
        {
            get => _layouts;
            set
            {
                if (Equals(Layouts, value))
                {
                    return;
                }

                _layouts = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<PrintLayout> SelectedLayouts
        {
            get => _selectedLayouts;
            set
            {
                if (Equals(SelectedLayouts, value))
                {
                    return;
                }

                _selectedLayouts = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Count mirror for the layout command guards. Load and edit need exactly one layout;
        /// delete and export-selected need at least one.
        /// </summary>
        public int SelectedLayoutsCount
        {
            get => _selectedLayoutsCount;
            private set
            {
                if (_selectedLayoutsCount == value)
                {
                    return;
                }

                _selectedLayoutsCount = value;
                OnPropertyChanged(nameof(CanLayoutLoad));
                OnPropertyChanged(nameof(CanLayoutEdit));
                OnPropertyChanged(nameof(CanLayoutDelete));
                OnPropertyChanged(nameof(CanLayoutExportSelected));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Order matters here. _parent is set before InitMapControl because CreateMap reads the
        /// parent's map and viewport. The handlers are attached before SetPaperSize, so its
        /// property changes already pass through them.
        /// </summary>
        public GisPrintViewModel(GisViewModel parent)
        {
            Title = LocalizationHelper.GetLocalized("MapPrintManager");
            _parent = parent;

            _mapControl = InitMapControl();

            // Central reaction to property changes. A paper change sets PageWidth and then
            // PageHeight, and each raises DesignerContentWidth and DesignerContentHeight. As a
            // result AdjustDesignerItems runs several times per change, each time rescaling by
            // that step's ratio.
            PropertyChanged += (o, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(IgnoreInventoryItemSelection):
                        SetInventoryItemSelectionIgnoreState();
                        break;
                    case nameof(MapRotation):
                        RotateMap();
                        break;
                    case nameof(PaperSize):
                        SetPaperSize();
                        FitPage(false);
                        break;
                    case nameof(PaperOrientation):
                        // A custom size is swapped in place, while a named size is read again. A
                        // custom 100 × 50 page becomes 50 × 100, and A4 goes from 297 × 210 to 210
                        // × 297.
                        if (PaperSize == PaperSize.Custom)
                        {
                            SwapPaperSize();
                        }
                        else
                        {
                            SetPaperSize();
                        }

                        FitPage(false);
                        break;
                    case nameof(DesignerContentWidth):
                    case nameof(DesignerContentHeight):
                        AdjustDesignerItems();
                        break;
                }
            };

            // Keeps the count and EditedItem in step with the selection. When several items are
            // selected, only the first one is edited.
            SelectedDesignerItems.CollectionChanged += (o, e) =>
            {
                SelectedDesignerItemsCount = SelectedDesignerItems.Count;
                EditedItem = SelectedDesignerItemsCount > 0 ? SelectedDesignerItems.Cast<PrintItemBase>().First() : null;
            };

            SelectedLayouts.CollectionChanged += (o, e) =>
            {
                SelectedLayoutsCount = SelectedLayouts.Count;
            };

            SelectedLayers.CollectionChanged += (o, e) =>
            {
                SelectedLayersCount = SelectedLayers.Count;
            };

            // Layouts wraps the project's stored list, sorted naturally by Name, so "Layout 2"
            // sorts before "Layout 10".
            Layouts = new SortedObservableCollection<PrintLayout>(_parent.Parent.Project.MapSettings.PrintLayouts, new NaturalComparer<PrintLayout>(x => x.Name));
            // LoadDesignerItems runs after SetPaperSize. This way the MapItem is created at the
            // final content size and isn't rescaled through the intermediate sizes produced while
            // width and height are set one at a time.
            SetPaperSize();
            LoadDesignerItems();
        }

        /// <summary>
        /// Reacts only to a layer's Enabled flag. The map's last layer is removed and appended
        /// again, zoom limits are recomputed for the current layer set, and data is refreshed only
        /// when a layer was switched on.
        /// </summary>
        private void MapsuiLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_mapControl?.Map != null && e.PropertyName == "Enabled")
            {
                if (_mapControl.Map.Layers.Count > 0)
                {
                    var drawLayer = _mapControl.Map.Layers.Last();
                    _mapControl.Map.Layers.Remove(drawLayer);
                    _mapControl.Map.Layers.Add(drawLayer);
                }

                GisViewModel.SetMapZoomLimits(_mapControl.Map, _mapControl);

                if (sender is ILayer layer && layer.Enabled)
                {
                    _mapControl.RefreshData();
                }
            }
        }

        /// <summary>
        /// Builds the print map from the parent's layers in their order, skipping _excludedLayers.
        /// It keeps references to the cloned inventory and drawing layers under localized names. A
        /// new LabelLayer over the cloned inventory layer is added right after that layer.
        /// </summary>
        private Mapsui.Map CreateMap()
        {
            var map = new Mapsui.Map { CRS = "EPSG:3857", Transformation = Program.Transformation };
            map.Home = n => n.NavigateTo(_parent.MapControl.Viewport.Center, _parent.MapControl.Viewport.Resolution); //we need to set this default home, so setting the zoom lock works properly
            foreach (var orgLayer in _parent.Map.Layers)
            {
                if (_excludedLayers.Contains(orgLayer.Name))
                {
                    continue;
                }

                var layer = orgLayer.Clone();
                if (layer.Name == "$InventoryItemsLayer$")
                {
                    _inventoryItemLayer = layer;
                    layer.Name = LocalizationHelper.GetLocalized("InventoryItemsLayer");
                }
                else if (layer.Name == "$DrawLayer$")
                {
                    layer.Name = LocalizationHelper.GetLocalized("DrawingLayer");
                    _drawLayer = layer;
                }

                layer.PropertyChanged += MapsuiLayerPropertyChanged;
                map.Layers.Add(layer);
                // Tested on orgLayer because the clone has just been given its localized name.
                if (orgLayer.Name == "$InventoryItemsLayer$" && _inventoryItemLayer != null)
                {
                        var labelLayer = new LabelLayer(_inventoryItemLayer as MemoryLayer) { Name = "$InventoryItemsLabelLayer$"};
                        map.Layers.Add(labelLayer);
                }
            }

            // LabelLayer instances are left out of Layers, so they are not listed for reordering.
            // Reversing the list puts the topmost layer first.
            Layers = map.Layers.Where(x => !(x is LabelLayer)).Reverse().ToObservableCollection();
            // Every change, including each Move from DoLayerMove, clears map.Layers and refills it
            // from Layers reversed, so Layers[0] ends up drawn last.
            Layers.CollectionChanged += (o, e) =>
            {
                var labelLayer = map.Layers.OfType<LabelLayer>().FirstOrDefault();
                map.Layers.Clear();
                foreach (var item in Layers.Reverse())
                {
                    map.Layers.Add(item);
                    if (item == _inventoryItemLayer && labelLayer != null)
                    {
                        map.Layers.Add(labelLayer);
                    }
                }
            };
            // SetMapZoomLimits receives no control here because this map is being built inside
            // InitMapControl's initializer, before the control exists.
            GisViewModel.RepositionAttributions(map.Layers);
            GisViewModel.SetMapZoomLimits(map, null);
            var widget = GisViewModel.CreateZoomInOutWidget();
            widget.MarginY = widget.MarginX;
            map.Widgets.Add(widget);
            return map;
        }

        /// <summary>
        /// An exception from GisViewModel.NavigateTo is only logged and is not shown to the user.
        /// </summary>
        private void NavigateTo(BoundingBox boundingBox)
        {
            try
            {
                GisViewModel.NavigateTo(_mapControl, boundingBox);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// The constructor never calls FitPage, because its SetPaperSize changes only the page
        /// width and height, not PaperSize. The first fit therefore happens here.
        /// </summary>
        public void Init()
        {
            FitPage(false);
        }

        private void MapControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //disable zooming by using mouse wheel
            e.Handled = true;
        }

        /// <summary>
        /// Throttles wheel input: an event less than 100 ms from the last accepted one is marked
        /// handled. With a last timestamp of 5000, an event at 5080 is swallowed, and one at 5120
        /// passes and becomes the new reference.
        /// </summary>
        private void MapControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Math.Abs(e.Timestamp - _lastWheelTimestamp) < 100)
            {
                // If not enough time has been passed (milliseconds)
                // Then ignore event. Mark it as handled.
                e.Handled = true;
                return;
            }

            _lastWheelTimestamp = e.Timestamp;
        }

        /// <summary>
        /// Applies the flag to both marker renderers and the parent's DrawManager. It then marks
        /// the inventory and drawing layers as changed, so they are drawn again with or without
        /// selection highlighting.
        /// </summary>
        private void SetInventoryItemSelectionIgnoreState()
        {
            _treeMarkerRenderer.IgnoreSelection = IgnoreInventoryItemSelection;
            _tagMarkerRenderer.IgnoreSelection = IgnoreInventoryItemSelection;
            _inventoryItemLayer?.DataHasChanged();

            _parent.DrawManager.IgnoreSelection = IgnoreInventoryItemSelection;
            if (_drawLayer != null)
            {
                _drawLayer.DataHasChanged();
            }
        }

        /// <summary>
        /// Rotates the view to MapRotation with a duration of 200 and turns every compass rose to
        /// match. Values outside 0 to 360 change neither the map nor the roses.
        /// </summary>
        private void RotateMap()
        {
            if (MapRotation >= 0 && MapRotation <= 360)
            {
                _mapControl.Navigator.RotateTo(MapRotation, 200);
                foreach (var compassRoseItem in DesignerItems.OfType<CompassRoseItem>())
                {
                    compassRoseItem.SetRotation(MapRotation);
                }
            }
        }

        /// <summary>
        /// Custom has no table entry and is left untouched. In landscape the table pair is swapped,
        /// so A3 becomes 420 × 297; in portrait it is used as is, giving 297 × 420.
        /// </summary>
        private void SetPaperSize()
        {
            if (_paperSizes.Exists(x => x.Size == PaperSize))
            {
                var paperSize = _paperSizes.First(x => x.Size == PaperSize);
                if (PaperOrientation == PaperOrientation.Portrait)
                {
                    PageWidth = paperSize.Width;
                    PageHeight = paperSize.Height;
                    return;
                }

                PageWidth = paperSize.Height;
                PageHeight = paperSize.Width;
            }
        }

        /// <summary>
        /// Swaps through a local copy. A null side carries over, so width null and height 50 become
        /// width 50 and height null.
        /// </summary>
        private void SwapPaperSize()
        {
            var width = PageWidth;
            PageWidth = PageHeight;
            PageHeight = width;
        }

        /// <summary>
        /// Scale bars depend on the viewport resolution, so they are redrawn only when Resolution
        /// changes; other viewport changes are ignored here.
        /// </summary>
        private void MapControl_ViewportChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_mapControl.Viewport.Resolution))
            {
                foreach (var scaleBarItem in DesignerItems.OfType<ScaleBarItem>())
                {
                    scaleBarItem.Redraw();
                }
            }
        }

        /// <summary>
        /// On a double-click over empty map, the left button zooms in and the right button zooms
        /// out, at the cursor and without animation; double-clicks that hit a feature do nothing
        /// here. A single click only takes keyboard focus.
        /// </summary>
        private void MapControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                //We need to take mouse position because some actions performed on double click can break the actual object positioning or viewport is changed.
                var screenPosition = e.GetPosition(_mapControl).ToMapsui();
                var mapInfo = _mapControl.GetMapInfo(screenPosition);
                if (mapInfo == null || mapInfo.MapInfoRecords.Count == 0)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        _mapControl.Navigator.ZoomIn(screenPosition, 0);
                    }
                    else if (e.RightButton == MouseButtonState.Pressed)
                    {
                        _mapControl.Navigator.ZoomOut(screenPosition, 0);
                    }
                }
            }
            else
            {
                //set keyboard focus if it wasn't set before. This is required for example for working CTRL+C and CTRL+V
                if (!_mapControl.IsKeyboardFocused)
                {
                    _mapControl.Focus();
                }
            }
        }

        /// <summary>
        /// Builds the PDF on a worker thread behind a progress dialog and shows it in
        /// PdfPreviewViewModel. The stream is disposed once the preview window returns.
        /// </summary>
        public async void Preview()
        {
            try
            {
                var pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing"));
                Stream stream = null;
                await Task.Run(() =>
                {
                    stream = CreatePdf();
                });
                pd.CloseDialog();
                if (stream != null)
                {
                    using (var vm = new PdfPreviewViewModel(stream))
                    {
                        await vm.ShowDialogWindow();
                        stream.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// The file name is chosen before any work starts, so cancelling skips rendering. Rendering
        /// and writing happen off the UI thread, and the using block disposes the stream.
        /// </summary>
        public async void SavePdf()
        {
            try
            {
                var dialog = new SaveFileDialog {Filter = "PDF (*.pdf)|*.pdf", FileName = "Print.pdf"};
                if (dialog.ShowDialog() == true)
                {
                    var pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing"));
                    await Task.Run(() =>
                    {
                        using (var stream = CreatePdf())
                        {
                            stream.Save(dialog.FileName);
                        }
                    });
                    pd.CloseDialog();
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Renders a one-page PDF into a memory stream that the caller owns. The page is PdfWidth
        /// and PdfHeight times 0.74999994, about 841.9 × 595.3 for A4 landscape. The canvas is
        /// scaled by the same factor, so Draw keeps working in designer units. RasterDpi 300 sets
        /// the resolution for rasterised content.
        /// </summary>
        private Stream CreatePdf()
        {
            var metaData = new SKDocumentPdfMetadata
            {
                Author = "iSiMAN5",
                Creation = DateTime.Now,
                Creator = "iSiMAN5",
                Modified = DateTime.Now,
                Producer = "iSiMAN5",
                Subject = "Map print",
                Title = "Map print",
                RasterDpi = 300,
                EncodingQuality = 100,
            };
            var stream = new MemoryStream();
            using var document = SKDocument.CreatePdf(stream, metaData);
            const float scale = 0.74999994f;
            using var canvas = document.BeginPage((float)PdfWidth * scale, (float)PdfHeight * scale);
            canvas.Scale(scale);
            Draw(canvas);
            // EndPage and Close run before returning, so the stream holds a complete document. The
            // canvas is disposed afterwards by its using declaration.
            document.EndPage();
            document.Close();
            return stream;
        }

        /// <summary>
        /// Renders the page at one pixel per designer unit, for example 1122 × 793 for A4
        /// landscape. It encodes the image with the Encode() defaults and returns the bytes in a
        /// new MemoryStream. Returns null when SKSurface.Create fails, for example for a zero-sized
        /// page.
        /// </summary>
        private Stream CreateBitmap()
        {
            using var surface = SKSurface.Create(new SKImageInfo((int)DesignerWidth, (int)DesignerHeight, SKImageInfo.PlatformColorType, SKAlphaType.Unpremul));
            if (surface == null)
            {
                return null;
            }

            // The white fill gives the image an opaque background. Any area no item covers,
            // including the margins outside the clip, stays white.
            surface.Canvas.Clear(SKColors.White);
            Draw(surface.Canvas);
            using var image = surface.Snapshot();
            using var saveData = image.Encode();
            var stream = new MemoryStream();
            saveData.SaveTo(stream);
            return stream;
        }

        /// <summary>
        /// Shared by PDF and bitmap output. Clipping to the content rectangle and moving the origin
        /// to its top-left makes item coordinates relative to the margins, as in the designer.
        /// Items are painted from the end of a snapshot of DesignerItems back to index 0, so front
        /// items paint last. Save and Restore keep each item's transforms and clips from carrying
        /// over to the next item.
        /// </summary>
        private void Draw(SKCanvas canvas)
        {
            var pageMargin = PageMargin;
            canvas.ClipRect(new SKRect((float)pageMargin.Left, (float)pageMargin.Top,
                (float)(DesignerWidth - pageMargin.Right), (float)(DesignerHeight - pageMargin.Bottom)));
            canvas.Translate((float)pageMargin.Left, (float)pageMargin.Top);
            foreach (var item in DesignerItems.Reverse().ToList())
            {
                if (item is PrintItemBase printItem)
                {
                    canvas.Save();
                    var rect = new SKRect((float)printItem.Left, (float)printItem.Top, (float)(printItem.Left + printItem.Width),
                        (float)(printItem.Top + printItem.Height));
                    printItem.Draw(canvas, rect);
                    canvas.Restore();
                }
            }
        }

        /// <summary>
        /// Seeds the page with the MapItem as the background, filling the content area. Its movable
        /// mode is Moving, the same mode LoadLayout forces on loaded map items.
        /// </summary>
        private void LoadDesignerItems()
        {
            var mapItem = new MapItem
            {
                MapControl = _mapControl,
                Left = 0,
                Top = 0,
                Width = DesignerContentWidth,
                Height = DesignerContentHeight,
                MovableMode = MovableModes.Moving,
            };
            DesignerItems.Add(mapItem);
        }

        /// <summary>
        /// Fits the view to the inventory layer's envelope, but only while that layer exists and is
        /// enabled.
        /// </summary>
        public void ZoomAllInventoryItems()
        {
            if (_inventoryItemLayer != null && _inventoryItemLayer.Enabled)
            {
                NavigateTo(_inventoryItemLayer.Envelope);
            }
        }

        public void ScaleIconClicked()
        {
            DesignerScaleFactor = 100;
        }

        /// <summary>
        /// Sets the designer zoom so the whole page fits the visible area; without allowEnlarge it
        /// stays at most 100. Nothing changes while the area has not been measured yet.
        /// </summary>
        private void FitPage(bool allowEnlarge)
        {
            if (ScreenActualWidth <= 0 || ScreenActualHeight <= 0 || DesignerWidth <= 0 || DesignerHeight <= 0)
                return;
            var factor = Math.Min(ScreenActualWidth / DesignerWidth, ScreenActualHeight / DesignerHeight) * 100;
            DesignerScaleFactor = allowEnlarge ? factor : Math.Min(factor, 100);
        }

        /// <summary>
        /// Follows the same flow as SavePdf, but uses the encoded bitmap from CreateBitmap and
        /// writes it to the chosen file.
        /// </summary>
        public async void SaveImage()
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter = "PNG (*.png)|*.png|JPEG (*.jpg, *.jpeg)|*.jpg;*.jpeg|Bitmap (*.bmp)|*.bmp|GIF (*.gif)|*.gif|TIFF (*.tif, *.tiff)|*.tif;*.tiff",
                    FileName = "Print.png",
                };
                if (dialog.ShowDialog() == true)
                {
                    var pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing"));
                    await Task.Run(() =>
                    {
                        using (var stream = CreateBitmap())
                        {
                            stream.SaveImage(dialog.FileName);
                        }
                    });
                    pd.CloseDialog();
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// The bitmap is built and converted on the worker thread, and only the Clipboard call is
        /// sent to the UI thread. The WPF clipboard needs an STA thread, which Task.Run threads are
        /// not. The stream is disposed when its using block ends, after that call.
        /// </summary>
        public async void CopyToClipboard()
        {
            try
            {
                var pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.Processing"));
                await Task.Run(() =>
                {
                    BitmapImage image;
                    using (var stream = CreateBitmap())
                    {
                        image = stream.ToImageFactory().ToBitmapImage(); //this is required, must be converted to BitmapImage
                        Execute.OnUIThread(() =>
                        {
                            //BitmapImage inherits BitmapSource and can be copied to clipboard - when created directly from MemoryStream there is an ugly exception
                            Clipboard.SetImage(image);
                        });
                    }
                });
                pd.CloseDialog();
                await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImageCopied"));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Converts the current resolution to a scale at 96 DPI for the dialog. The entered scale
        /// is turned back into a resolution at the viewport centre in the map CRS, then the map
        /// zooms over 200. Cancelling or leaving the value empty keeps the current zoom.
        /// </summary>
        public async void SetMapScale()
        {
            try
            {
                var scale = iSiMAN5.App.Controls.Map.GlobalSphericalMercator.ResolutionToScale(_mapControl.Map, _mapControl.Viewport, 96);
                var vm = new MapScaleViewModel {Value = scale};
                if ((await ShowDialog(vm)).Type == DialogResultType.Ok)
                {
                    if (vm.Value.HasValue)
                    {
                        double resolution = iSiMAN5.App.Controls.Map.GlobalSphericalMercator.ScaleToResolution(vm.Value.Value,
                            ((Mapsui.Geometries.Point)_mapControl.Viewport.Center).Clone(), _mapControl.Map.CRS);
                        _mapControl.Navigator.ZoomTo(resolution, 200);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Each Add method inserts its item at index 0, in front of all others, and makes it the
        /// only selection. Through the constructor's handler, that also makes it EditedItem.
        /// </summary>
        public async void AddLabel()
        {
            try
            {
                var labelItem = new LabelItem
                {
                    Text = LocalizationHelper.GetLocalized("LabelItemDefaultText"),
                };
                DesignerItems.Insert(0, labelItem);
                SelectedDesignerItems.Clear();
                SelectedDesignerItems.Add(labelItem);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Only the file path is stored on the item; CheckFileExists makes the dialog reject names
        /// that don't exist.
        /// </summary>
        public async void AddImage()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = LocalizationHelper.GetLocalized("Images") + "|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
                    CheckFileExists = true,
                };

                if (dialog.ShowDialog() == true)
                {
                    var imageItem = new ImageItem
                    {
                        Path = dialog.FileName,
                    };
                    DesignerItems.Insert(0, imageItem);
                    SelectedDesignerItems.Clear();
                    SelectedDesignerItems.Add(imageItem);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Scale bars get the map control so they can read its viewport, and
        /// MapControl_ViewportChanged redraws them when the resolution changes.
        /// </summary>
        public async void AddScaleBar()
        {
            try
            {
                var scaleBarItem = new ScaleBarItem
                {
                    MapControl = _mapControl,
                };
                DesignerItems.Insert(0, scaleBarItem);
                SelectedDesignerItems.Clear();
                SelectedDesignerItems.Add(scaleBarItem);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Starts at the current MapRotation. Later, RotateMap and LoadLayout keep existing roses
        /// turned with the map.
        /// </summary>
        public async void AddCompassRose()
        {
            try
            {
                var compassRoseItem = new CompassRoseItem(MapRotation);
                DesignerItems.Insert(0, compassRoseItem);
                SelectedDesignerItems.Clear();
                SelectedDesignerItems.Add(compassRoseItem);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Legend entries are taken once, from the legend currently chosen in the parent's tools.
        /// They are refreshed only when a layout is loaded.
        /// </summary>
        public async void AddLegend()
        {
            try
            {
                var legendItem = new LegendItem
                {
                    TreeItems = GetLegendItems(),
                    TagItems = GetTagLegendItems(),
                };
                DesignerItems.Insert(0, legendItem);
                SelectedDesignerItems.Clear();
                SelectedDesignerItems.Add(legendItem);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation, naming the item when one is selected and giving a count
        /// otherwise. On yes, the whole selection is cleared first, and only the items marked
        /// Removable are taken out of DesignerItems.
        /// </summary>
        public async void DeleteItem()
        {
            if (CanDeleteItem)
            {
                try
                {
                    string message;
                    if (SelectedDesignerItemsCount == 1)
                    {
                        message = LocalizationHelper.GetLocalized("PrintItemPlusName", SelectedDesignerItems.Cast<PrintItemBase>().First().Name);
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("PrintItemPlusCount", SelectedDesignerItemsCount.ToString());
                    }

                    if ((await ShowDeleteDialog(message)).Type == DialogResultType.Yes)
                    {
                        var removable = SelectedDesignerItems.Cast<PrintItemBase>().Where(x => x.Removable).ToList();
                        if (removable.Count > 0)
                        {
                            SelectedDesignerItems.Clear();
                            DesignerItems.RemoveRange(removable);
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
        /// Needs at least one Removable item in the selection, not just any selection.
        /// </summary>
        public bool CanDeleteItem => SelectedDesignerItemsCount > 0 && SelectedDesignerItems.Cast<PrintItemBase>().Any(x => x.Removable);

        public async void ItemMoveUp()
        {
            if (CanItemMoveUp)
            {
                await DoItemMove(up: true);
            }
        }

        public bool CanItemMoveUp => SelectedDesignerItemsCount > 0;

        public async void ItemMoveDown()
        {
            if (CanItemMoveDown)
            {
                await DoItemMove(up: false);
            }
        }

        public bool CanItemMoveDown => SelectedDesignerItemsCount > 0;

        public async void LayerMoveUp()
        {
            if (CanLayerMoveUp)
            {
                await DoLayerMove(up: true);
            }
        }

        public bool CanLayerMoveUp => SelectedLayersCount > 0;

        public async void LayerMoveDown()
        {
            if (CanLayerMoveDown)
            {
                await DoLayerMove(up: false);
            }
        }

        public bool CanLayerMoveDown => SelectedLayersCount > 0;

        /// <summary>
        /// Moves every selected item one step toward index 0 (up, to the front) or toward the end.
        /// The i-th selected item stops at position i from that end, so a block already at the edge
        /// keeps its order. With items at 0 and 2 moving up, 0 stays and 2 moves to 1; with items
        /// at 0 and 1, nothing moves.
        /// </summary>
        private async Task DoItemMove(bool up)
        {
            try
            {
                // Sorting by current index handles the selection in list order, whatever order it
                // was selected in. Reversing the list for down lets the item nearest the end move
                // first.
                var items = SelectedDesignerItems.OrderBy(x => DesignerItems.IndexOf(x)).ToList();
                if (!up)
                {
                    items.Reverse();
                }

                foreach (var item in items)
                {
                    var index = DesignerItems.IndexOf(item);
                    var i = items.IndexOf(item);
                    if (up && index > 0 && index > i)
                    {
                        DesignerItems.Move(index, index - 1);
                    }
                    else if (!up && index < DesignerItems.Count - 1 && index < DesignerItems.Count - i - 1)
                    {
                        DesignerItems.Move(index, index + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Applies the same stepping rule as DoItemMove to Layers, where index 0 is the topmost
        /// layer. Each Move raises Layers.CollectionChanged, which rebuilds the map's layer order.
        /// </summary>
        private async Task DoLayerMove(bool up)
        {
            try
            {
                var items = SelectedLayers.OrderBy(x => Layers.IndexOf(x)).ToList();
                if (!up)
                {
                    items.Reverse();
                }

                foreach (var item in items)
                {
                    var index = Layers.IndexOf(item);
                    var i = items.IndexOf(item);
                    if (up && index > 0 && index > i)
                    {
                        Layers.Move(index, index - 1);
                    }
                    else if (!up && index < Layers.Count - 1 && index < Layers.Count - i - 1)
                    {
                        Layers.Move(index, index + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Saves the current state under the name from the dialog, replacing any layout with the
        /// same name. It then selects the new layout and persists the whole list. The map position
        /// is stored only when the dialog's SaveMapLocation is set.
        /// </summary>
        public async void LayoutSave()
        {
            try
            {
                var vm = new PrintLayoutSaveViewModel(this) {LayoutName = _lastLayoutName};
                if ((await ShowDialog(vm)).Type == DialogResultType.Ok)
                {
                    var layout = CreateCurrentLayout(vm.LayoutName, vm.SaveMapLocation);
                    _lastLayoutName = vm.LayoutName;
                    Layouts.Remove(x => x.Name == layout.Name);
                    Layouts.Add(layout);
                    SelectedLayouts.Clear();
                    SelectedLayouts.Add(layout);
                    SaveLayouts();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Returns a Task so LayoutDoubleClick can await it. The guard needs exactly one selected
        /// layout.
        /// </summary>
        public async Task LayoutLoad()
        {
            if (CanLayoutLoad)
            {
                try
                {
                    var layout = SelectedLayouts.First();
                    LoadLayout(layout);
                    _lastLayoutName = layout.Name;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanLayoutLoad => SelectedLayoutsCount == 1;

        public async void LayoutDoubleClick()
        {
            await LayoutLoad();
        }

        /// <summary>
        /// Only renames. Any other layout already using the new name is removed first, so names
        /// stay unique. The edited layout then takes the name, which also becomes the default for
        /// the next save.
        /// </summary>
        public async void LayoutEdit()
        {
            if (CanLayoutEdit)
            {
                try
                {
                    var layout = SelectedLayouts.First();
                    var vm = new PrintLayoutSaveViewModel(this, layout);
                    if ((await ShowDialog(vm)).Type == DialogResultType.Ok)
                    {
                        Layouts.Remove(x => x.Name == vm.LayoutName && x != layout);
                        layout.Name = _lastLayoutName = vm.LayoutName;
                        SaveLayouts();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanLayoutEdit => SelectedLayoutsCount == 1;

        /// <summary>
        /// The selection is copied with ToList before removing, so the loop walks a fixed list
        /// while removals from Layouts go on.
        /// </summary>
        public async void LayoutDelete()
        {
            if (CanLayoutDelete)
            {
                try
                {
                    string message;
                    if (SelectedLayouts.Count == 1)
                    {
                        message = LocalizationHelper.GetLocalized("LayoutPlusName", SelectedLayouts.First().Name);
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("SelectedLayoutsPlusCount", SelectedLayouts.Count.ToString());
                    }

                    if ((await ShowDeleteDialog(message)).Type == DialogResultType.Yes)
                    {
                        SelectedLayouts.ToList().ForEach(x => Layouts.Remove(x));
                        SaveLayouts();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanLayoutDelete => SelectedLayoutsCount > 0;

        public async void LayoutExportAll()
        {
            await DoExport(false);
        }

        public async void LayoutExportSelected()
        {
            if (CanLayoutExportSelected)
            {
                await DoExport(true);
            }
        }

        public bool CanLayoutExportSelected => SelectedLayoutsCount > 0;

        /// <summary>
        /// Reads the whole XML file and deserializes a list of PrintLayout, set up the same way
        /// DoExport writes, so exported files load back. Imported layouts are added on the UI
        /// thread as they are, even when a name already exists, and the list is then persisted. An
        /// empty file adds nothing but still reports success.
        /// </summary>
        public async void LayoutImport()
        {
            try
            {
                var dialog = new OpenFileDialog {Filter = LocalizationHelper.GetLocalized("XmlFile") + "|*.xml"};
                if (dialog.ShowDialog() == true)
                {
                    var pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.ImportingData"));
                    await Task.Run(() =>
                    {
                        string xml = null;
                        using (var sr = new StreamReader(dialog.FileName))
                        {
                            xml = sr.ReadToEnd();
                        }

                        if (!string.IsNullOrEmpty(xml))
                        {
                            var configurationContainer = new ConfigurationContainer();
                            configurationContainer.EnableAllConstructors();
                            var layouts = xml.ExtendedXMLDeserialize<List<PrintLayout>>(configurationContainer);
                            Execute.OnUIThread(() =>
                            {
                                foreach (var layout in layouts)
                                {
                                    Layouts.Add(layout);
                                }
                            });
                            SaveLayouts();
                        }
                    });
                    pd.CloseDialog();
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull"));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Registers the custom widget and style renderers, including the two marker renderer
        /// fields, and hooks the viewport, mouse and wheel events. CreateMap runs inside the
        /// initializer, before _mapControl is assigned.
        /// </summary>
        private MapControl InitMapControl()
        {
            var mapControl = new MapControl
            {
                FocusVisualStyle = null,
                Renderer =
                {
                    WidgetRenders =
                    {
                        [typeof(CenterMarkerWidget)] = new CenterMarkerWidgetSkiaRenderer(),
                        [typeof(ScaleWidget)] = new ScaleWidgetSkiaRenderer(),
                        [typeof(Hyperlink)] = new HyperlinkRenderer(),
                    },
                    StyleRenderers =
                    {
                        [typeof(TreeMarkerStyle)] = _treeMarkerRenderer,
                        [typeof(TagMarkerStyle)] = _tagMarkerRenderer,
                        [typeof(RasterStyle)] = new RasterRenderer(),
                        [typeof(RotatingLabelStyle)] = new RotatingLabelRenderer()
                    }
                },
                Map = CreateMap(),
            };
            mapControl.Viewport.ViewportChanged += MapControl_ViewportChanged;
            mapControl.MouseDown += MapControl_MouseDown;
            mapControl.MouseWheel += MapControl_MouseWheel;
            mapControl.PreviewMouseWheel += MapControl_PreviewMouseWheel;
            return mapControl;
        }

        /// <summary>
        /// Scales every item's position and size by the ratio of new to previous content size, per
        /// axis. From A4 landscape (1048 × 719) to portrait, PageWidth 210 first gives 719 × 719,
        /// so x values shrink by 719/1048. PageHeight 297 then gives 719 × 1048, so y values grow
        /// by 1048/719. The first call only records the size.
        /// </summary>
        private void AdjustDesignerItems()
        {
            var width = DesignerContentWidth;
            var height = DesignerContentHeight;
            if (width <= 0 || height <= 0)
            {
                return;
            }

            if (_lastContentHeight.HasValue && _lastContentWidth.HasValue)
            {
                var adjustWidth = width / _lastContentWidth.Value;
                var adjustHeight = height / _lastContentHeight.Value;
                foreach (var item in DesignerItems)
                {
                    item.Top *= adjustHeight;
                    item.Height *= adjustHeight;
                    item.Left *= adjustWidth;
                    item.Width *= adjustWidth;
                }
            }

            _lastContentWidth = width;
            _lastContentHeight = height;
        }

        /// <summary>
        /// Captures all settings plus Clone() results of the print items. Width and height are
        /// stored only for Custom, since named sizes are rebuilt from _paperSizes on load. The map
        /// centre and resolution are stored only when saveLocation is true; otherwise both stay
        /// null.
        /// </summary>
        private PrintLayout CreateCurrentLayout(string name, bool saveLocation)
        {
            var layout = new PrintLayout
            {
                Name = name,
                IgnoreInventoryItemSelection = IgnoreInventoryItemSelection,
                MapRotation = MapRotation,
                MapLocation = saveLocation ? ((Mapsui.Geometries.Point)_mapControl.Viewport.Center).Clone() : null,
                MapResolution = saveLocation ? _mapControl.Viewport.Resolution : (double?)null,
                PaperSize = PaperSize,
                PageWidth = PaperSize == PaperSize.Custom ? PageWidth : null,
                PageHeight = PaperSize == PaperSize.Custom ? PageHeight : null,
                PaperOrientation = PaperOrientation,
                LeftMargin = LeftMargin,
                TopMargin = TopMargin,
                RightMargin = RightMargin,
                BottomMargin = BottomMargin,
                DesignerItems = DesignerItems.OfType<PrintItemBase>().Select(x => (ICanvasItem)x.Clone()).ToList(),
            };
            return layout;
        }

        /// <summary>
        /// Items are cleared first and added last, so the rescaling set off by the size and margin
        /// setters finds nothing to move, and each item keeps its saved geometry. The view moves
        /// only when both a location and a resolution were saved. PaperSize and orientation are
        /// set before the custom width and height.
        /// </summary>
        private void LoadLayout(PrintLayout layout)
        {
            DesignerItems.Clear();
            if (layout.MapLocation != null)
            {
                if (layout.MapResolution.HasValue)
                {
                    _mapControl.Navigator.NavigateTo(layout.MapLocation, layout.MapResolution.Value, 0);
                }
            }

            IgnoreInventoryItemSelection = layout.IgnoreInventoryItemSelection;
            MapRotation = layout.MapRotation;
            PaperSize = layout.PaperSize;
            PaperOrientation = layout.PaperOrientation;
            if (layout.PaperSize == PaperSize.Custom)
            {
                PageWidth = layout.PageWidth;
                PageHeight = layout.PageHeight;
            }

            LeftMargin = layout.LeftMargin;
            TopMargin = layout.TopMargin;
            RightMargin = layout.RightMargin;
            BottomMargin = layout.BottomMargin;
            // The designer receives Clone() results, not the stored instances. Each clone is
            // reattached to this window: map and scale bar items get the live control, compass
            // roses get the loaded rotation, and legends get the current legend data.
            foreach (var item in layout.DesignerItems)
            {
                if (item is PrintItemBase printItem)
                {
                    var printItemClone = printItem.Clone();
                    switch (printItemClone)
                    {
                        case MapItem mapItem:
                            mapItem.MapControl = _mapControl;
                            mapItem.MovableMode = MovableModes.Moving; //be sure to lock it, it is a background after all
                            break;
                        case ScaleBarItem scaleBarItem:
                            scaleBarItem.MapControl = _mapControl;
                            break;
                        case CompassRoseItem compassRoseItem:
                            compassRoseItem.SetRotation(MapRotation);
                            break;
                        case LegendItem legendItem:
                            legendItem.TreeItems = GetLegendItems();
                            legendItem.TagItems = GetTagLegendItems();
                            break;
                    }

                    DesignerItems.Add(printItemClone);
                }
            }
        }

        /// <summary>
        /// Writes the full Layouts list into the project's map settings on a worker thread. It
        /// loads the project entity with its settings by Guid, lets UpdateMapSettings apply the
        /// settings to it and saves. The task isn't awaited, so callers continue immediately.
        /// </summary>
        private void SaveLayouts()
        {
            try
            {
                Task.Run(() =>
                {
                    using (var rep = _parent.Database.GetRepository())
                    {
                        var projectDto = _parent.Parent.Project;
                        iSiMAN5.Data.Models.Project project =
                            rep.GetQueryable<iSiMAN5.Data.Models.Project>().Where(x => x.Guid == projectDto.Guid)
                                .Include(x => x.ProjectSettings).FirstOrDefault();
                        projectDto.MapSettings.PrintLayouts = Layouts.ToList();
                        projectDto.UpdateMapSettings(project);
                        rep.Save();
                    }
                }).ContinueWith(t => Log.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Exports either every layout or only the selected ones to the chosen XML file, with the
        /// same ConfigurationContainer setup that LayoutImport reads with.
        /// </summary>
        private async Task DoExport(bool selectedOnly)
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter = LocalizationHelper.GetLocalized("XmlFile") + "|*.xml",
                    FileName = LocalizationHelper.GetLocalized("LayoutsXmlFile") + ".xml",
                };
                if (dialog.ShowDialog() == true)
                {
                    var pd = await ShowProgressDialog(description: LocalizationHelper.GetLocalized("Messages.ExportingData"));
                    await Task.Run(() =>
                    {
                        var layouts = Layouts.ToList();
                        if (selectedOnly)
                        {
                            layouts = SelectedLayouts.ToList();
                        }

                        using (var sw = new StreamWriter(dialog.FileName))
                        {
                            var configurationContainer = new ConfigurationContainer();
                            configurationContainer.EnableAllConstructors();
                            sw.Write(layouts.ExtendedXMLSerialize(configurationContainer));
                        }
                    });
                    pd.CloseDialog();
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Builds tree legend entries from the legend picked in the parent's tools, using the tree
        /// marker colours from settings. Values are loaded for non-UDF drop-down columns and for
        /// the Level table. Entries without a colour are dropped, and the rest are sorted naturally
        /// in the current culture, so "Class 2" precedes "Class 10". Returns an empty list when no
        /// legend is picked or it isn't found.
        /// </summary>
        private List<ColorItem> GetLegendItems()
        {
            var items = new List<ColorItem>();
            if (!string.IsNullOrEmpty(_parent.Tools.LegendItem))
            {
                var legendItem = _parent.Tools.LegendItems.FirstOrDefault(x => x.Id == _parent.Tools.LegendItem);
                if (legendItem != null)
                {
                    var loadValues = legendItem.ColumnType == TableColumn.ColumnTypes.DropDown &&
                                     legendItem.DatabaseTable != TableColumn.Tables.Udf ||
                                     legendItem.DatabaseTable == TableColumn.Tables.Level;
                    items = LegendSetupViewModel.GetLegendItems(legendItem, Program.Settings.MapTreeMarkersLegendColors, _parent.Parent.Project, loadValues)
                        .Where(x => x.Color.HasValue).OrderBy(x => x.Text, StringComparer.CurrentCulture.WithNaturalSort()).ToList();
                }
            }

            return items;
        }

        /// <summary>
        /// Works like GetLegendItems, but for the tree work tag legend and its own colour set.
        /// </summary>
        private List<ColorItem> GetTagLegendItems()
        {
            var items = new List<ColorItem>();
            if (!string.IsNullOrEmpty(_parent.Tools.TreeWorkTagLegendItem))
            {
                var legendItem = _parent.Tools.TreeWorkTagLegendItems.FirstOrDefault(x => x.Id == _parent.Tools.TreeWorkTagLegendItem);
                if (legendItem != null)
                {
                    var loadValues = legendItem.ColumnType == TableColumn.ColumnTypes.DropDown &&
                                     legendItem.DatabaseTable != TableColumn.Tables.Udf ||
                                     legendItem.DatabaseTable == TableColumn.Tables.Level;
                    items = LegendSetupViewModel.GetLegendItems(legendItem, Program.Settings.MapTreeWorkTagLegendColors, _parent.Parent.Project, loadValues)
                        .Where(x => x.Color.HasValue).OrderBy(x => x.Text, StringComparer.CurrentCulture.WithNaturalSort()).ToList();
                }
            }

            return items;
        }
    }
}
