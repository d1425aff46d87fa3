/*
 * Backs the map tools panel: it holds the state behind the panel's expanders, icon pickers, label
 * and legend choices, coordinate and place search, GPS actions, layer list and drawn features, and
 * passes actions to the parent GisViewModel, its DrawManager and its GpsManager. The constructor
 * must set Parent first, because the label, legend and layer lists are built from Parent.Parent
 * data and the project. Label, legend and icon choices are written straight into Program.Settings.
 * Layer list edits and IsEnabled or Opacity changes are saved to the project row in a background
 * task, and the parent then reloads its layers or repositions attributions. A batch operation can
 * switch _layerChangesAutosave off so that it saves once at the end. The count properties copy the
 * sizes of the selection and drawing collections, and their setters raise the Can* properties that
 * enable the panel's commands.
 */
using System;
using MahApps.Metro.IconPacks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Icons;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Drawing;
using iSiMAN5.App.Controls.Map.Features;
using static iSiMAN5.App.Controls.TableColumn;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers;
using Mapsui.Geometries;
using Mapsui.Geometries.Utilities;
using Mapsui.Layers;
using Mapsui.Styles;
using NaturalSort.Extension;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using Color = System.Windows.Media.Color;
using Execute = Caliburn.Micro.Execute;
using FillStyle = Mapsui.Styles.FillStyle;
using PenStyle = Mapsui.Styles.PenStyle;
using Point = Mapsui.Geometries.Point;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    using BaseLayer = iSiMAN5.App.Model.Settings.Map.BaseLayer;

  /// <summary>
  /// Child of GisViewModel. Most commands check their matching Can* property again at the start, so
  /// calling one from code while it is disabled does nothing.
  /// </summary>
  internal class GisToolsViewModel : ViewModelBase, IChild<GisViewModel>
  {
    /// <summary>
    /// Fixed list of serial speeds offered for an external GPS receiver; nothing in this class
    /// reads a choice from it.
    /// </summary>
    public List<int> BaudRates { get; } = new List<int>
    {
      1200,
      2400,
      4800,
      9600,
      19200,
      38400,
      57600,
      115200,
      230400,
      460800,
      921600
    };
    /// <summary>
    /// When false, LayersCollectionChanged and LayerPropertyChanged return at once. Batch
    /// operations clear it, make all their edits, call LayersChanged once and set it back to true
    /// in a finally block. This way an edit that touches several layers gives one save and one
    /// reload instead of one for each change.
    /// </summary>
    private bool _layerChangesAutosave = true;
    /// <summary>
    /// Data items that can colour tree markers; filled once by InitLegendItems, and LegendItem
    /// holds the Id of one of them or null.
    /// </summary>
    public List<DataItem> LegendItems { get; } = new List<DataItem>();
    /// <summary>
    /// Data items that can colour work tag markers; TreeWorkTagLegendItem holds the Id of one of
    /// them or null.
    /// </summary>
    public List<DataItem> TreeWorkTagLegendItems { get; } = new List<DataItem>();
    /// <summary>
    /// Candidate data items for the custom tree and work tag label dialogs; filled once by
    /// InitLabelItems and never changed afterwards.
    /// </summary>
    private readonly List<DataItem> _treeLabelItems = new List<DataItem>();
    private readonly List<DataItem> _tagLabelItems = new List<DataItem>();

    /// <summary>
    /// Other code can set this to false to stop the next selection change from moving the map. The
    /// SelectedDrawingFeatures handler sets it back to true after every change, so it covers one
    /// change only.
    /// </summary>
    internal bool _navigateToSelectedDrawing = true;

    /// <summary>
    /// True only while the Latitude or Longitude setter writes the string form, so that the
    /// PropertyChanged handler does not treat that write as a user edit and set LocationChanged.
    /// </summary>
    private bool _locationChanging;
    private string _latitudeString;
    private string _longitudeString;
    private string _locationSearchText;
    private bool _gisToolsExpanded;
    private bool _gpsExpanded;
    private bool _locationExpanded;
    private bool _treeMarkersExpanded;
    private bool _treeWorkTagsExpanded;
    private bool _widgetsExpanded;
    private List<PackIconControlBase> _centerMarkerIcons;
    private List<PackIconControlBase> _gpsMarkerIcons;
    private List<TreeMarkerIcon> _treeMarkersIcons;
    private List<PackIconControlBase> _treeWorkTagIcons;
    private List<SerialPortInfo> _comPorts;
    private bool _treeMarkersVisible = true;
    private int _labelSelection;
    private int _treeWorkTagLabelSelection;
    private string _legendItem;
    private string _treeWorkTagLegendItem;
    private bool _layersExpanded = true;
    private ObservableCollection<BaseLayer> _layers;
    private readonly object _saveMapSettingsLock = new object();
    private ObservableCollection<BaseLayer> _selectedLayers = new ObservableCollection<BaseLayer>();
    private int _selectedLayersCount;
    private ObservableCollection<DrawFeature> _drawingFeatures = new ObservableCollection<DrawFeature>();
    private ObservableCollection<DrawFeature> _selectedDrawingFeatures = new ObservableCollection<DrawFeature>();
    private int _drawingFeaturesCount;
    private int _selectedDrawingFeaturesCount;
    private bool _drawExpanded;
    private int _drawModeIndex;
    private List<ListBoxTextItem<PenStyle>> _penStyles;
    private List<ListBoxTextItem<FillStyle>> _fillStyles;
    private DrawSegment _selectedSegment;
    private bool _locationChanged;
    private GisViewModel _parent;

    /// <summary>
    /// The order of steps matters. Parent must be assigned first, because the init methods read
    /// Parent.Parent.DataItems and Project. The PropertyChanged handler is attached only after
    /// InitLabelItems and InitLegendItems. Because of that, restoring LabelSelection and LegendItem
    /// from settings does not run SetTreeLabelItems and does not reset the saved legend colours.
    /// </summary>
    public GisToolsViewModel(GisViewModel parent)
    {
      Parent = parent;

      // Builds both label candidate lists, then sets LabelSelection and TreeWorkTagLabelSelection
      // from the saved label items.
      InitLabelItems();
      // Builds both legend lists and restores the saved legend Ids, but only those still present
      // in the lists.
      InitLegendItems();
      LoadComPorts();
      // Does nothing when the parent has no project, which leaves Layers null.
      LoadLayers();

      // The icons are WPF controls, so they are created on the UI thread, and the GetSelected
      // methods read them back on that thread. The list order matters, because Program.Settings
      // stores each chosen icon as an index into these lists.
      Execute.OnUIThread(() =>
      {
        CenterMarkerIcons = new List<PackIconControlBase>
        {
          new PackIconFontAwesome { Kind = PackIconFontAwesomeKind.BullseyeSolid },
          new PackIconModern { Kind = PackIconModernKind.LocationCircle },
          new PackIconOcticons { Kind = PackIconOcticonsKind.Target },
          new PackIconMaterial { Kind = PackIconMaterialKind.CrosshairsGps },
          new PackIconMaterial { Kind = PackIconMaterialKind.Target }
        };

        GpsMarkerIcons = new List<PackIconControlBase>
        {
          new PackIconFontAwesome { Kind = PackIconFontAwesomeKind.BullseyeSolid },
          new PackIconModern { Kind = PackIconModernKind.LocationCircle },
          new ISiIcon { Kind = ISiIconKind.CircleWithDot },
          new PackIconMaterial { Kind = PackIconMaterialKind.CrosshairsGps },
          new PackIconMaterial { Kind = PackIconMaterialKind.Target }
        };

        TreeMarkersIcons = new List<TreeMarkerIcon>
        {
          new TreeMarkerIcon(new ISiIcon { Kind = ISiIconKind.CircleWithDot }, new ISiIcon { Kind = ISiIconKind.DecagramWithDot }),
          new TreeMarkerIcon(new ISiIcon { Kind = ISiIconKind.CircleWithDotThin }, new ISiIcon { Kind = ISiIconKind.DecagramWithDotThin }),
          new TreeMarkerIcon(new PackIconMaterial { Kind = PackIconMaterialKind.Circle }, new PackIconMaterial { Kind = PackIconMaterialKind.CircleOutline }),
          new TreeMarkerIcon(new PackIconMaterial { Kind = PackIconMaterialKind.Square }, new PackIconMaterial { Kind = PackIconMaterialKind.SquareOutline }),
          new TreeMarkerIcon(new ISiIcon { Kind = ISiIconKind.MarkerWithDot }, new ISiIcon { Kind = ISiIconKind.MarkerWithDecagram }),
          new TreeMarkerIcon(new PackIconModern { Kind = PackIconModernKind.MapMarker }, new PackIconModern { Kind = PackIconModernKind.MapMarkerPartial })
        };

        TreeWorkTagIcons = new List<PackIconControlBase>
        {
          new ISiIcon { Kind = ISiIconKind.CircleWithDot },
          new ISiIcon { Kind = ISiIconKind.CircleWithDotThin },
          new PackIconMaterial { Kind = PackIconMaterialKind.Circle },
          new PackIconMaterial { Kind = PackIconMaterialKind.Square },
        };
      });

      // Central reaction to this view model's own property changes. The setters stay plain and the
      // side effects live here.
      PropertyChanged += (o, e) =>
      {
        // A user edit of either coordinate string sets LocationChanged and returns, which enables
        // the go-to command. A write from the Latitude or Longitude setter has _locationChanging
        // set, so it falls through and matches none of the branches below.
        if (!_locationChanging)
        {
          if (e.PropertyName == "LatitudeString" ||
              e.PropertyName == "LongitudeString")
          {
            LocationChanged = true;
            return;
          }
        }

        // Selection 0 or 1 replaces the saved tree label items with one fixed field; any other
        // value writes back the saved custom list unchanged.
        if (e.PropertyName == "LabelSelection")
        {
          SetTreeLabelItems();
        }
        else if (e.PropertyName == "TreeWorkTagLabelSelection")
        {
          SetTagLabelItems();
        }
        else if (e.PropertyName == "LegendItem")
        {
          // Choosing a new tree legend field also replaces its saved colours with the defaults
          // from GetDefaultLegendColors, which is null for most fields.
          Program.Settings.MapTreeMarkersLegendItem = LegendItem;
          Program.Settings.MapTreeMarkersLegendColors = GetDefaultLegendColors(LegendItem, LegendItems);
        }
        else if (e.PropertyName == "TreeWorkTagLegendItem")
        {
          // Work tag legend colours have no defaults and are reset to null on every change of the
          // field.
          Program.Settings.MapTreeWorkTagLegendItem = TreeWorkTagLegendItem;
          Program.Settings.MapTreeWorkTagLegendColors = null;
        }
        else if (e.PropertyName == "DrawMode")
        {
          // Mode None switches the parent out of draw mode. Any other mode turns draw mode on if
          // it is off; if draw mode is already on, the new mode goes straight to DrawManager.
          if (DrawMode == DrawManager.DrawModes.Disabled)
          {
            Parent.DrawMode = false;
          }
          else
          {
            if (!Parent.DrawMode)
            {
              Parent.DrawMode = true;
            }
            else
            {
              Parent.DrawManager.SetMode(DrawMode);
            }

            // Only the four shape-adding modes show the drawing tools; every other mode except
            // None hides them.
            if (DrawMode == DrawManager.DrawModes.AddLine ||
                DrawMode == DrawManager.DrawModes.AddPolyline ||
                DrawMode == DrawManager.DrawModes.AddPolygon ||
                DrawMode == DrawManager.DrawModes.AddCircle)
            {
              Parent.ShowDrawingTools();
            }
            else
            {
              Parent.DrawingToolsVisible = false;
            }
          }
        }
        else if (e.PropertyName == "SelectedSegment")
        {
          // Highlights the chosen segment on the map, or removes the highlight when the selection
          // is cleared.
          if (SelectedSegment == null)
          {
            Parent.DrawManager.HideSegmentHighlight();
          }
          else
          {
            Parent.DrawManager.HighlightSegment(SelectedSegment);
          }
        }
      };

      // The handlers are attached to the collection instances that exist at this point, so the
      // count properties follow only those instances.
      SelectedLayers.CollectionChanged += (o, e) =>
      {
        SelectedLayersCount = SelectedLayers.Count;
      };

      DrawingFeatures.CollectionChanged += (o, e) =>
      {
        DrawingFeaturesCount = DrawingFeatures.Count;
      };

      // Keeps FirstSelectedDrawingFeature and the map selection in step with the list. DrawManager
      // is checked for null before it is told about the change.
      SelectedDrawingFeatures.CollectionChanged += (o, e) =>
      {
        SelectedDrawingFeaturesCount = SelectedDrawingFeatures.Count;
        OnPropertyChanged(nameof(FirstSelectedDrawingFeature));

        if (Parent.DrawManager != null)
        {
          Parent.DrawManager.UpdateSelection();
        }

        // Joins the bounding boxes of all selected features. If Parent.IsInView reports that this
        // box is not in view, the map navigates to it.
        if (SelectedDrawingFeatures.Count > 0 && _navigateToSelectedDrawing)
        {
          var bbox = new BoundingBox(SelectedDrawingFeatures.Select(x => x.Geometry.BoundingBox));

          if (!Parent.IsInView(bbox))
          {
            Parent.NavigateTo(bbox);
          }
        }

        // Reset after every change, so a false value set elsewhere suppresses navigation for one
        // change only.
        _navigateToSelectedDrawing = true;
      };

      PenStyles = new List<ListBoxTextItem<PenStyle>>
      {
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.Solid"), Mapsui.Styles.PenStyle.Solid),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.Dash"), Mapsui.Styles.PenStyle.Dash),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.Dot"), Mapsui.Styles.PenStyle.Dot),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.DashDot"), Mapsui.Styles.PenStyle.DashDot),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.DashDotDot"), Mapsui.Styles.PenStyle.DashDotDot),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.LongDash"), Mapsui.Styles.PenStyle.LongDash),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.LongDashDot"), Mapsui.Styles.PenStyle.LongDashDot),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.ShortDash"), Mapsui.Styles.PenStyle.ShortDash),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.ShortDashDot"), Mapsui.Styles.PenStyle.ShortDashDot),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.ShortDashDotDot"), Mapsui.Styles.PenStyle.ShortDashDotDot),
        new ListBoxTextItem<PenStyle>(LocalizationHelper.GetLocalized("PenStyle.ShortDot"), Mapsui.Styles.PenStyle.ShortDot)
      };

      // Sorted by the localized text with a natural comparer, so the order of the list follows the
      // UI language.
      PenStyles.Sort(new NaturalComparer<ListBoxTextItem<PenStyle>>(x => x.Text));

      FillStyles = new List<ListBoxTextItem<FillStyle>>
      {
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Solid"), Mapsui.Styles.FillStyle.Solid),
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.BackwardDiagonal"), Mapsui.Styles.FillStyle.BackwardDiagonal),
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Dotted"), Mapsui.Styles.FillStyle.Dotted),
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Cross"), Mapsui.Styles.FillStyle.Cross),
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.DiagonalCross"), Mapsui.Styles.FillStyle.DiagonalCross),
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.ForwardDiagonal"), Mapsui.Styles.FillStyle.ForwardDiagonal),
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Hollow"), Mapsui.Styles.FillStyle.Hollow),
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Horizontal"), Mapsui.Styles.FillStyle.Horizontal),
        new ListBoxTextItem<FillStyle>(LocalizationHelper.GetLocalized("FillStyle.Vertical"), Mapsui.Styles.FillStyle.Vertical)
      };
      
      FillStyles.Sort(new NaturalComparer<ListBoxTextItem<FillStyle>>(x => x.Text));
    }


    /// <summary>
    /// Text bound to the latitude box; Latitude is its parsed form and is null when TryConvert
    /// fails. The setter also raises Latitude and CanLocationGoTo, because both are computed from
    /// this string.
    /// </summary>
    [Decimal]
    public string LatitudeString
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
    /// Each read parses the current string. A write stores value?.ToString(), and null clears the
    /// text.
    /// </summary>
    public decimal? Latitude
    {
      get => LatitudeString?.TryConvert<decimal?>();
      set
      {
        if (Equals(Latitude, value))
        {
          return;
        }

        // The flag wraps the string write so the PropertyChanged handler does not set
        // LocationChanged. A value set from code therefore does not enable LocationGoTo by itself.
        _locationChanging = true;
        LatitudeString = value?.ToString();
        _locationChanging = false;

        OnPropertyChanged(nameof(CanLocationGoTo));
        OnPropertyChanged(nameof(Latitude));
      }
    }

    /// <summary>
    /// Same pattern as LatitudeString, for longitude.
    /// </summary>
    [Decimal]
    public string LongitudeString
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
    /// Same as Latitude: setting it from code does not set LocationChanged.
    /// </summary>
    public decimal? Longitude
    {
      get => LongitudeString?.TryConvert<decimal?>();
      set
      {
        if (Equals(Longitude, value))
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

    /// <summary>
    /// Also raises CanLocationSearch, which is true only when the text has at least one non-space
    /// character.
    /// </summary>
    public string LocationSearchText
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

    public bool GisToolsExpanded
    {
      get => _gisToolsExpanded;
      set
      {
        if (_gisToolsExpanded == value)
        {
          return;
        }

        _gisToolsExpanded = value;
        OnPropertyChanged(nameof(GisToolsExpanded));
      }
    }

    public bool GpsExpanded
    {
      get => _gpsExpanded;
      set
      {
        if (_gpsExpanded == value)
        {
          return;
        }

        _gpsExpanded = value;
        OnPropertyChanged(nameof(GpsExpanded));
      }
    }

    public bool LocationExpanded
    {
      get => _locationExpanded;
      set
      {
        if (_locationExpanded == value)
        {
          return;
        }

        _locationExpanded = value;
        OnPropertyChanged(nameof(LocationExpanded));
      }
    }

    public bool TreeMarkersExpanded
    {
      get => _treeMarkersExpanded;
      set
      {
        if (_treeMarkersExpanded == value)
        {
          return;
        }

        _treeMarkersExpanded = value;
        OnPropertyChanged(nameof(TreeMarkersExpanded));
      }
    }

    public bool TreeWorkTagsExpanded
    {
      get => _treeWorkTagsExpanded;
      set
      {
        if (_treeWorkTagsExpanded == value)
        {
          return;
        }

        _treeWorkTagsExpanded = value;
        OnPropertyChanged(nameof(TreeWorkTagsExpanded));
      }
    }

    public bool WidgetsExpanded
    {
      get => _widgetsExpanded;
      set
      {
        if (_widgetsExpanded == value)
        {
          return;
        }

        _widgetsExpanded = value;
        OnPropertyChanged(nameof(WidgetsExpanded));
      }
    }

    /// <summary>
    /// The icon lists are filled once in the constructor, and Program.Settings stores indexes into
    /// them. Reordering a list therefore changes which icon an existing saved index points to.
    /// </summary>
    public List<PackIconControlBase> CenterMarkerIcons
    {
      get => _centerMarkerIcons;
      private set
      {
        if (Equals(CenterMarkerIcons, value))
        {
          return;
        }

        _centerMarkerIcons = value;
        OnPropertyChanged(nameof(CenterMarkerIcons));
      }
    }

    public List<PackIconControlBase> GpsMarkerIcons
    {
      get => _gpsMarkerIcons;
      private set
      {
        if (Equals(GpsMarkerIcons, value))
        {
          return;
        }

        _gpsMarkerIcons = value;
        OnPropertyChanged(nameof(GpsMarkerIcons));
      }
    }

    public List<TreeMarkerIcon> TreeMarkersIcons
    {
      get => _treeMarkersIcons;
      private set
      {
        if (Equals(TreeMarkersIcons, value))
        {
          return;
        }

        _treeMarkersIcons = value;
        OnPropertyChanged(nameof(TreeMarkersIcons));
      }
    }

    public List<PackIconControlBase> TreeWorkTagIcons
    {
      get => _treeWorkTagIcons;
      private set
      {
        if (Equals(TreeWorkTagIcons, value))
        {
          return;
        }

        _treeWorkTagIcons = value;
        OnPropertyChanged(nameof(TreeWorkTagIcons));
      }
    }

    /// <summary>
    /// Filled by LoadComPorts, sorted by port name in natural order.
    /// </summary>
    public List<SerialPortInfo> ComPorts
    {
      get => _comPorts;
      private set
      {
        if (Equals(ComPorts, value))
        {
          return;
        }

        _comPorts = value;
        OnPropertyChanged(nameof(ComPorts));
      }
    }

    public bool TreeMarkersVisible
    {
      get => _treeMarkersVisible;
      set
      {
        if (_treeMarkersVisible == value)
        {
          return;
        }

        _treeMarkersVisible = value;
        OnPropertyChanged(nameof(TreeMarkersVisible));
      }
    }

    /// <summary>
    /// 0 labels trees by Number, 1 by Tag, and 2 uses the custom list from the label dialog.
    /// LoadLabelItems derives the starting value from settings.
    /// </summary>
    public int LabelSelection
    {
      get => _labelSelection;
      set
      {
        if (_labelSelection == value)
        {
          return;
        }

        _labelSelection = value;
        OnPropertyChanged(nameof(LabelSelection));
      }
    }

    public int TreeWorkTagLabelSelection
    {
      get => _treeWorkTagLabelSelection;
      set
      {
        if (_treeWorkTagLabelSelection == value)
        {
          return;
        }

        _treeWorkTagLabelSelection = value;
        OnPropertyChanged(nameof(TreeWorkTagLabelSelection));
      }
    }

    /// <summary>
    /// Id of a LegendItems entry, or null for no legend colouring. The PropertyChanged handler
    /// copies the value into Program.Settings.
    /// </summary>
    public string LegendItem
    {
      get => _legendItem;
      set
      {
        if (string.Equals(_legendItem, value, StringComparison.Ordinal))
        {
          return;
        }

        _legendItem = value;
        OnPropertyChanged(nameof(LegendItem));
      }
    }

    public string TreeWorkTagLegendItem
    {
      get => _treeWorkTagLegendItem;
      set
      {
        if (string.Equals(_treeWorkTagLegendItem, value, StringComparison.Ordinal))
        {
          return;
        }

        _treeWorkTagLegendItem = value;
        OnPropertyChanged(nameof(TreeWorkTagLegendItem));
      }
    }

    public bool LayersExpanded
    {
      get => _layersExpanded;
      set
      {
        if (_layersExpanded == value)
        {
          return;
        }

        _layersExpanded = value;
        OnPropertyChanged(nameof(LayersExpanded));
      }
    }

    /// <summary>
    /// Holds the same layer instances as Project.MapSettings.Layers at load, wrapped in a new
    /// observable collection; SaveMapSettings copies the list back before it saves. Index 0 is the
    /// top of the list, and new layers are inserted there.
    /// </summary>
    public ObservableCollection<BaseLayer> Layers
    {
      get => _layers;
      set
      {
        if (Equals(Layers, value))
        {
          return;
        }

        _layers = value;
        OnPropertyChanged(nameof(Layers));
      }
    }

    public ObservableCollection<BaseLayer> SelectedLayers
    {
      get => _selectedLayers;
      set
      {
        if (Equals(SelectedLayers, value))
        {
          return;
        }

        _selectedLayers = value;
        OnPropertyChanged(nameof(SelectedLayers));
      }
    }

    /// <summary>
    /// Besides its own value, this setter raises the five layer Can* properties, which all depend
    /// only on the count.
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
        OnPropertyChanged(nameof(CanEditLayer));
        OnPropertyChanged(nameof(CanDeleteLayer));
        OnPropertyChanged(nameof(CanLayerMoveUp));
        OnPropertyChanged(nameof(CanLayerMoveDown));
        OnPropertyChanged(nameof(CanLayerZoom));
        OnPropertyChanged(nameof(SelectedLayersCount));
      }
    }

    public ObservableCollection<DrawFeature> DrawingFeatures
    {
      get => _drawingFeatures;
      set
      {
        if (Equals(DrawingFeatures, value))
        {
          return;
        }

        _drawingFeatures = value;
        OnPropertyChanged(nameof(DrawingFeatures));
      }
    }

    public ObservableCollection<DrawFeature> SelectedDrawingFeatures
    {
      get => _selectedDrawingFeatures;
      set
      {
        if (Equals(SelectedDrawingFeatures, value))
        {
          return;
        }

        _selectedDrawingFeatures = value;
        OnPropertyChanged(nameof(FirstSelectedDrawingFeature));
        OnPropertyChanged(nameof(SelectedDrawingFeatures));
      }
    }

    /// <summary>
    /// Computed on each read. The selection handler and the SelectedDrawingFeatures setter raise
    /// its notification.
    /// </summary>
    public DrawFeature FirstSelectedDrawingFeature => SelectedDrawingFeatures.FirstOrDefault();

    /// <summary>
    /// Raises CanDrawSave and CanDrawClear, which both need at least one feature.
    /// </summary>
    public int DrawingFeaturesCount
    {
      get => _drawingFeaturesCount;
      private set
      {
        if (_drawingFeaturesCount == value)
        {
          return;
        }

        _drawingFeaturesCount = value;
        OnPropertyChanged(nameof(CanDrawSave));
        OnPropertyChanged(nameof(CanDrawClear));
        OnPropertyChanged(nameof(DrawingFeaturesCount));
      }
    }

    public int SelectedDrawingFeaturesCount
    {
      get => _selectedDrawingFeaturesCount;
      private set
      {
        if (_selectedDrawingFeaturesCount == value)
        {
          return;
        }

        _selectedDrawingFeaturesCount = value;
        OnPropertyChanged(nameof(CanDrawRemove));
        OnPropertyChanged(nameof(CanDrawMoveUp));
        OnPropertyChanged(nameof(CanDrawMoveDown));
        OnPropertyChanged(nameof(SelectedDrawingFeaturesCount));
      }
    }

    public bool DrawExpanded
    {
      get => _drawExpanded;
      set
      {
        if (_drawExpanded == value)
        {
          return;
        }

        _drawExpanded = value;
        OnPropertyChanged(nameof(DrawExpanded));
      }
    }

    /// <summary>
    /// Stores the draw mode as an int for index binding. DrawMode is the same value cast to
    /// DrawManager.DrawModes, so the index order must match the enum values.
    /// </summary>
    public int DrawModeIndex
    {
      get => _drawModeIndex;
      set
      {
        if (_drawModeIndex == value)
        {
          return;
        }

        _drawModeIndex = value;
        OnPropertyChanged(nameof(DrawMode));
        OnPropertyChanged(nameof(DrawModeIndex));
      }
    }

    /// <summary>
    /// Setting this goes through DrawModeIndex. The resulting DrawMode notification triggers the
    /// draw mode branch of the constructor handler.
    /// </summary>
    public DrawManager.DrawModes DrawMode
    {
      get => (DrawManager.DrawModes)DrawModeIndex;
      set
      {
        if (DrawMode == value)
        {
          return;
        }

        DrawModeIndex = (int)value;
        OnPropertyChanged(nameof(DrawMode));
      }
    }

    public List<ListBoxTextItem<PenStyle>> PenStyles
    {
      get => _penStyles;
      set
      {
        if (Equals(PenStyles, value))
        {
          return;
        }

        _penStyles = value;
        OnPropertyChanged(nameof(PenStyles));
      }
    }

    public List<ListBoxTextItem<FillStyle>> FillStyles
    {
      get => _fillStyles;
      set
      {
        if (Equals(FillStyles, value))
        {
          return;
        }

        _fillStyles = value;
        OnPropertyChanged(nameof(FillStyles));
      }
    }

    /// <summary>
    /// The change notification makes the constructor handler highlight the segment, or hide the
    /// highlight when the value is null.
    /// </summary>
    public DrawSegment SelectedSegment
    {
      get => _selectedSegment;
      set
      {
        if (Equals(_selectedSegment, value))
        {
          return;
        }

        _selectedSegment = value;
        OnPropertyChanged(nameof(SelectedSegment));
      }
    }

    /// <summary>
    /// True after a user edits either coordinate string. LocationGoTo clears it, so the go-to
    /// command is enabled only between an edit and the next jump.
    /// </summary>
    internal bool LocationChanged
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

    internal WindowViewModelBase ParentWindow => Parent.ParentWindow;

    /// <summary>
    /// Project of the grandparent view model. When it is null, LoadLayers leaves Layers null.
    /// </summary>
    internal ProjectDto Project => Parent.Parent.Project;

    /// <summary>
    /// Set once in the constructor. It also raises ParentWindow and Project, because both are read
    /// through it.
    /// </summary>
    public GisViewModel Parent
    {
      get => _parent;
      private set
      {
        if (Equals(_parent, value))
        {
          return;
        }

        _parent = value;
        OnPropertyChanged(nameof(ParentWindow));
        OnPropertyChanged(nameof(Project));
        OnPropertyChanged(nameof(Parent));
      }
    }

    /// <summary>
    /// Clearing the Id goes through the PropertyChanged handler. The handler writes null to the
    /// settings and resets the colours through GetDefaultLegendColors, which returns null when no
    /// item matches.
    /// </summary>
    public void LegendClear()
    {
      LegendItem = null;
    }

    /// <summary>
    /// Opens the colour setup for the current tree legend field with the saved colours, and stores
    /// the dialog's setup only when the result is Ok. Errors are logged and shown in a dialog, so
    /// they do not escape this async void method.
    /// </summary>
    public async void LegendColors()
    {
      try
      {
        if (!string.IsNullOrEmpty(LegendItem))
        {
          // Does nothing when the saved Id no longer matches any legend item.
          var currentItem = LegendItems.Where(x => x.Id == LegendItem).FirstOrDefault();

          if (currentItem != null)
          {
            var vm = new LegendSetupViewModel(currentItem, Program.Settings.MapTreeMarkersLegendColors, Project);
            var result = await ParentWindow.ShowDialog(vm);

            if (result.Type == DialogResultType.Ok)
            {
              Program.Settings.MapTreeMarkersLegendColors = vm.GetSetup();
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
    }

    public void WorkTagLegendClear()
    {
      TreeWorkTagLegendItem = null;
    }

    /// <summary>
    /// Same flow as LegendColors, for the work tag legend and its own settings.
    /// </summary>
    public async void WorkTagLegendColors()
    {
      try
      {
        if (!string.IsNullOrEmpty(TreeWorkTagLegendItem))
        {
          var currentItem = TreeWorkTagLegendItems.Where(x => x.Id == TreeWorkTagLegendItem).FirstOrDefault();

          if (currentItem != null)
          {
            var vm = new LegendSetupViewModel(currentItem, Program.Settings.MapTreeWorkTagLegendColors, Project);
            var result = await ParentWindow.ShowDialog(vm);

            if (result.Type == DialogResultType.Ok)
            {
              Program.Settings.MapTreeWorkTagLegendColors = vm.GetSetup();
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
    }

    /// <summary>
    /// Passes latitude first, with both decimals cast to double for Parent.NavigateTo.
    /// LocationChanged is then cleared, so the command stays disabled until the next edit.
    /// </summary>
    public void LocationGoTo()
    {
      if (CanLocationGoTo)
      {
        Parent.NavigateTo((double)Latitude.Value, (double)Longitude.Value);
        LocationChanged = false;
      }
    }

    /// <summary>
    /// True only when the user has edited a coordinate since the last jump and both strings parse.
    /// </summary>
    public bool CanLocationGoTo
    {
      get
      {
        if (LocationChanged)
        {
          if (Latitude.HasValue)
          {
            if (Longitude.HasValue)
            {
              return true;
            }
          }
        }

        return false;
      }
    }

    /// <summary>
    /// The search text is cleared only when Parent.Search reports success, so a failed search keeps
    /// the query for correction.
    /// </summary>
    public async Task LocationSearch()
    {
      if (CanLocationSearch)
      {
        if (await Parent.Search(LocationSearchText))
        {
          LocationSearchText = null;
        }
      }
    }

    public bool CanLocationSearch => !string.IsNullOrWhiteSpace(LocationSearchText);

    /// <summary>
    /// Enter in the coordinate boxes acts like the go-to button, with the same CanLocationGoTo
    /// check.
    /// </summary>
    public void LocationCoordinatesEnterPressed()
    {
      LocationGoTo();
    }

    public async void LocationSearchEnterPressed()
    {
      await LocationSearch();
    }

    /// <summary>
    /// Navigates only while the GPS status is On and both coordinates are known; otherwise nothing
    /// happens.
    /// </summary>
    public void GpsGoTo()
    {
      if (Parent.GpsManager.Status == GpsStatus.On)
      {
        if (Parent.GpsManager.Longitude.HasValue)
        {
          if (Parent.GpsManager.Latitude.HasValue)
          {
            Parent.NavigateTo(Parent.GpsManager.Latitude.Value, Parent.GpsManager.Longitude.Value);
          }
        }
      }
    }

    /// <summary>
    /// The clipboard is cleared before the checks, so when there is no GPS fix it ends up empty
    /// instead of keeping older text. When there is a fix, it holds latitude and longitude on two
    /// separate lines, formatted by ToString.
    /// </summary>
    public void GpsCopy()
    {
      Clipboard.Clear();

      if (Parent.GpsManager.Status == GpsStatus.On)
      {
        if (Parent.GpsManager.Longitude.HasValue)
        {
          if (Parent.GpsManager.Latitude.HasValue)
          {
            Clipboard.SetText($"{Parent.GpsManager.Latitude.Value}{Environment.NewLine}{Parent.GpsManager.Longitude.Value}");
          }
        }
      }
    }

    /// <summary>
    /// NMEA logging is on only while the log dialog is open. The finally block turns it off even
    /// when opening the dialog fails.
    /// </summary>
    public async void GpsNmea()
    {
      try
      {
        Parent.GpsManager.LogNmeaMessages = true;

        var vm = new NmeaLogViewModel(Parent.GpsManager);
        await ParentWindow.ShowDialog(vm);
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
      finally
      {
        Parent.GpsManager.LogNmeaMessages = false;
      }
    }

    /// <summary>
    /// The dialog returns either one BaseLayer or a List&lt;BaseLayer&gt;. A single layer is saved
    /// by the normal autosave when it is inserted. For a list, autosave is off during the inserts,
    /// and one LayersChanged(true) saves and reloads once. Each layer gets its property handler
    /// before it enters Layers, so its IsEnabled and Opacity changes are saved from the start.
    /// </summary>
    public async void NewLayer()
    {
      if (CanNewLayer)
      {
        try
        {
          var vm = new LayerEditViewModel();
          var result = await ParentWindow.ShowDialog(vm);

          if (result.Type == DialogResultType.Ok)
          {
            var addedLayer = result.Data as BaseLayer;

            if (addedLayer != null)
            {
              SetLayerPropertyChangedHandler(addedLayer);
              // Inserting at 0 puts the new layer at the top. With autosave on,
              // LayersCollectionChanged saves and reloads.
              Layers.Insert(0, addedLayer);

              SelectedLayers.Clear();
              SelectedLayers.Add(addedLayer);
            }
            else if (result.Data is List<BaseLayer> layers)
            {
              _layerChangesAutosave = false;

              foreach (var layer in layers)
              {
                SetLayerPropertyChangedHandler(layer);
                // Each layer is inserted at 0, so the order is reversed: a dialog result of A, B,
                // C leaves Layers starting C, B, A, while the selection gets A, the first item of
                // the result.
                Layers.Insert(0, layer);
              }
              // One save and one reload for the whole list, made while autosave is still off.
              await LayersChanged(true);

              SelectedLayers.Clear();
              SelectedLayers.Add(layers.FirstOrDefault());
            }
          }
        }
        catch (Exception e)
        {
          Log.Error(e);
          await ParentWindow.ShowErrorDialog(e.Message);
        }
        finally
        {
          // Runs on every path, including the single-layer and cancel paths where autosave was
          // never switched off.
          _layerChangesAutosave = true;
        }
      }
    }

    public bool CanNewLayer => true;

    /// <summary>
    /// The dialog may change the selected layer in place or return a new instance. A new instance
    /// takes the old one's index, gets the property handler and becomes the selection. In both
    /// cases the layers are saved once. The Mapsui layers are reloaded only when the returned layer
    /// reports that its Mapsui layer has not been created.
    /// </summary>
    public async Task EditLayer()
    {
      if (CanEditLayer)
      {
        try
        {
          // Switched off before the dialog opens, so property changes made during the edit are not
          // saved one by one.
          _layerChangesAutosave = false;

          var selectedLayer = SelectedLayers.First();
          var vm = new LayerEditViewModel(selectedLayer);
          var result = await ParentWindow.ShowDialog(vm);

          if (result.Type == DialogResultType.Ok)
          {
            var changedLayer = result.Data as BaseLayer;

            if (changedLayer != null)
            {
              // Contains is false only when the dialog returned a different instance from the one
              // in the list.
              if (!Layers.Contains(changedLayer))
              {
                int index = Layers.IndexOf(selectedLayer);

                SetLayerPropertyChangedHandler(changedLayer);
                Layers[index] = changedLayer;

                SelectedLayers.Clear();
                SelectedLayers.Add(changedLayer);
              }

              await LayersChanged(!changedLayer.MapsuiLayerCreated);
            }
          }
        }
        catch (Exception e)
        {
          Log.Error(e);
          await ParentWindow.ShowErrorDialog(e.Message);
        }
        finally
        {
          _layerChangesAutosave = true;
        }
      }
    }

    /// <summary>
    /// Editing needs exactly one selected layer, because EditLayer takes SelectedLayers.First().
    /// </summary>
    public bool CanEditLayer => SelectedLayersCount == 1;

    public async void LayerDoubleClick()
    {
      await EditLayer();
    }

    /// <summary>
    /// The confirmation text names the layer when one is selected, and gives the count otherwise.
    /// On Yes, all selected layers are removed with autosave off, then saved and reloaded once.
    /// </summary>
    public async void DeleteLayer()
    {
      if (CanDeleteLayer)
      {
        try
        {
          string message;
          if (SelectedLayersCount == 1)
          {
            message = LocalizationHelper.GetLocalized("LayerPlusName", SelectedLayers.First().Name);
          }
          else
          {
            message = LocalizationHelper.GetLocalized("SelectedLayersPlusCount", SelectedLayersCount.ToString());
          }

          var result = await ParentWindow.ShowDeleteDialog(message);

          if (result.Type == DialogResultType.Yes)
          {
            _layerChangesAutosave = false;

            Layers.Remove(x => SelectedLayers.Contains(x));
            await LayersChanged(true);
          }
        }
        catch (Exception e)
        {
          Log.Error(e);
          await ParentWindow.ShowErrorDialog(e.Message);
        }
        finally
        {
          _layerChangesAutosave = true;
        }
      }
    }

    public bool CanDeleteLayer => SelectedLayersCount > 0;

    public async void LayerMoveUp()
    {
      if (CanLayerMoveUp)
      {
        await DoLayerMove(true);
      }
    }

    public bool CanLayerMoveUp => SelectedLayersCount > 0;

    public async void LayerMoveDown()
    {
      if (CanLayerMoveDown)
      {
        await DoLayerMove(false);
      }
    }

    public bool CanLayerMoveDown => SelectedLayersCount > 0;

    /// <summary>
    /// Collects the envelopes of the selected layers that are enabled, and zooms to a box that
    /// joins them. Layers with no Mapsui layer or no envelope are skipped, and if none is left, the
    /// view stays as it is.
    /// </summary>
    public async void LayerZoom()
    {
      if (CanLayerZoom)
      {
        try
        {
          // Disabled layers are left out, so a selection of disabled layers only does not move the
          // map.
          var selectedLayers = SelectedLayers.Where(x => x.IsEnabled);
          var boundingBoxes = new List<BoundingBox>();

          foreach (var layer in selectedLayers)
          {
            var mapsuiLayer = await layer.GetMapsuiLayer();

            if (mapsuiLayer?.Envelope != null)
            {
              boundingBoxes.Add(mapsuiLayer.Envelope);
            }
          }

          if (boundingBoxes.Count > 0)
          {
            Parent.NavigateTo(new BoundingBox(boundingBoxes));
          }
        }
        catch (Exception e)
        {
          Log.Error(e);
          await ParentWindow.ShowErrorDialog(e.Message);
        }
      }
    }

    public bool CanLayerZoom => SelectedLayersCount > 0;

    /// <summary>
    /// The georeferencing view model is disposed after its own dialog window closes. A returned
    /// layer is added at the top and selected, and autosave saves and reloads it as it does for a
    /// single new layer.
    /// </summary>
    public async void Georeference()
    {
      try
      {
        using (var vm = new GeoreferencingViewModel(Parent))
        {
          var result = await vm.ShowDialogWindow();

          if (result.Type == DialogResultType.Ok)
          {
            var layer = result.Data as BaseLayer;

            if (layer != null)
            {
              SetLayerPropertyChangedHandler(layer);
              Layers.Insert(0, layer);

              SelectedLayers.Clear();
              SelectedLayers.Add(layer);
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
    }

    /// <summary>
    /// Opens the custom label dialog with the candidates from InitLabelItems and the saved list,
    /// and saves the new list on Ok. LabelSelection is not changed here.
    /// </summary>
    public async void LabelMoreMouseUp()
    {
      try
      {
        var vm = new LabelSetupViewModel(_treeLabelItems, Program.Settings.MapTreeMarkersLabelItems);
        var result = await ParentWindow.ShowDialog(vm);

        if (result.Type == DialogResultType.Ok)
        {
          Program.Settings.MapTreeMarkersLabelItems = vm.Items.ToList();
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
    }

    /// <summary>
    /// Same as LabelMoreMouseUp, for work tag labels.
    /// </summary>
    public async void TreeWorkTagLabelMoreMouseUp()
    {
      try
      {
        var vm = new LabelSetupViewModel(_tagLabelItems, Program.Settings.MapTreeWorkTagLabelItems);
        var result = await ParentWindow.ShowDialog(vm);

        if (result.Type == DialogResultType.Ok)
        {
          Program.Settings.MapTreeWorkTagLabelItems = vm.Items.ToList();
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
    }

    /// <summary>
    /// FinishDrawing runs before the lists are copied, so the save dialog gets copies of the drawn
    /// and selected features as they are after that call.
    /// </summary>
    public async void DrawSave()
    {
      if (CanDrawSave)
      {
        try
        {
          Parent.DrawManager.FinishDrawing();

          var vm = new SaveDrawingViewModel(DrawingFeatures.ToList(), SelectedDrawingFeatures.ToList());
          await ParentWindow.ShowDialog(vm);
        }
        catch (Exception e)
        {
          Log.Error(e);
          await ParentWindow.ShowErrorDialog(e.Message);
        }
      }
    }

    public bool CanDrawSave => DrawingFeaturesCount > 0;

    /// <summary>
    /// On Yes, FinishDrawing runs and then the selected features are removed. The DrawingFeatures
    /// handler then updates the count and the Can* properties.
    /// </summary>
    public async void DrawRemove()
    {
      if (CanDrawRemove)
      {
        try
        {
          string message;
          if (SelectedDrawingFeaturesCount == 1)
          {
            message = LocalizationHelper.GetLocalized("DrawingPlusName", SelectedDrawingFeatures.First().Name);
          }
          else
          {
            message = LocalizationHelper.GetLocalized("SelectedDrawingsPlusCount", SelectedDrawingFeaturesCount.ToString());
          }

          var result = await ParentWindow.ShowDeleteDialog(message);

          if (result.Type == DialogResultType.Yes)
          {
            Parent.DrawManager.FinishDrawing();
            DrawingFeatures.Remove(x => SelectedDrawingFeatures.Contains(x));
          }
        }
        catch (Exception e)
        {
          Log.Error(e);
          await ParentWindow.ShowErrorDialog(e.Message);
        }
      }
    }

    public bool CanDrawRemove => SelectedDrawingFeaturesCount > 0;

    /// <summary>
    /// Clears all drawn features without asking for confirmation.
    /// </summary>
    public async void DrawClear()
    {
      if (CanDrawClear)
      {
        try
        {
          Parent.DrawManager.FinishDrawing();
          DrawingFeatures.Clear();
        }
        catch (Exception e)
        {
          Log.Error(e);
          await ParentWindow.ShowErrorDialog(e.Message);
        }
      }
    }

    public bool CanDrawClear => DrawingFeaturesCount > 0;

    /// <summary>
    /// Only a List&lt;DrawFeature&gt; result is used. The features go to DrawManager after
    /// FinishDrawing; this method does not add them to DrawingFeatures itself.
    /// </summary>
    public async void DrawImport()
    {
      try
      {
        var vm = new ImportDrawingViewModel();
        var result = await ParentWindow.ShowDialog(vm);
        
        if (result.Type == DialogResultType.Ok)
        {
          if (result.Data is List<DrawFeature> importedFeatures)
          {
            Parent.DrawManager.FinishDrawing();
            Parent.DrawManager.ImportFeatures(importedFeatures);
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
    }

    /// <summary>
    /// Moves the selected features one place toward index 0; DoDrawingMove holds the rules.
    /// </summary>
    public async void DrawMoveUp()
    {
      if (CanDrawMoveUp)
      {
        await DoDrawingMove(true);
      }
    }

    public bool CanDrawMoveUp => SelectedDrawingFeaturesCount > 0;

    public async void DrawMoveDown()
    {
      if (CanDrawMoveDown)
      {
        await DoDrawingMove(false);
      }
    }

    public bool CanDrawMoveDown => SelectedDrawingFeaturesCount > 0;

    /// <summary>
    /// A click on a shape button ends the current drawing operation in DrawManager.
    /// </summary>
    public void DrawShapeClicked()
    {
      Parent.DrawManager.FinishDrawing();
    }

    /// <summary>
    /// Returns the path data of the icon saved by index in settings, or null when the index is out
    /// of range. Execute.OnUIThread waits for the action to finish, so ret is set before the method
    /// returns.
    /// </summary>
    public string GetSelectedCenterMarkerIconPath()
    {
      string ret = null;
      int index = Program.Settings.MapCenterMarkerIconIndex;

      if ((index >= 0) && (index < CenterMarkerIcons.Count))
      {
        Execute.OnUIThread(() =>
        {
          ret = CenterMarkerIcons[index].Data;
        });
      }

      return ret;
    }

    /// <summary>
    /// Same lookup as GetSelectedCenterMarkerIconPath, using the GPS marker index and list.
    /// </summary>
    public string GetSelectedGpsMarkerIconPath()
    {
      string ret = null;
      int index = Program.Settings.MapGpsMarkerIconIndex;

      if ((index >= 0) && (index < GpsMarkerIcons.Count))
      {
        Execute.OnUIThread(() =>
        {
          ret = GpsMarkerIcons[index].Data;
        });
      }

      return ret;
    }

    /// <summary>
    /// Returns the TreeMarkerIcon pair itself, not its path data; null for an index out of range.
    /// </summary>
    public TreeMarkerIcon GetSelectedTreeMarkerIconSet()
    {
      TreeMarkerIcon ret = null;
      int index = Program.Settings.MapTreeMarkersIconIndex;

      if ((index >= 0) && (index < TreeMarkersIcons.Count))
      {
        Execute.OnUIThread(() =>
        {
          ret = TreeMarkersIcons[index];
        });
      }

      return ret;
    }

    /// <summary>
    /// Same lookup for the work tag icon index and list.
    /// </summary>
    public string GetSelectedTagMarkerIconPath()
    {
      string ret = null;
      int index = Program.Settings.MapTreeWorkTagIconIndex;

      if ((index >= 0) && (index < TreeWorkTagIcons.Count))
      {
        Execute.OnUIThread(() =>
        {
          ret = TreeWorkTagIcons[index].Data;
        });
      }

      return ret;
    }

    /// <summary>
    /// The saved port is read before ComPorts is replaced and written back afterwards, so any
    /// change to MapGpsExternalPort made while the new list is bound is undone. Natural sort orders
    /// COM2 before COM10.
    /// </summary>
    public void LoadComPorts()
    {
      var port = Program.Settings.MapGpsExternalPort;

      ComPorts = SerialPortHelper.GetAvailablePorts()
        .OrderBy(x => x.PortName, StringComparer.CurrentCulture.WithNaturalSort())
        .ToList();

      Program.Settings.MapGpsExternalPort = port;
    }

    /// <summary>
    /// Constrains a new drawing point. With no angle lock and no fixed length, end is returned
    /// unchanged. Otherwise the result is built from start with a bearing and a length. The length
    /// is LockLength, or the real distance from start to end. The bearing runs from start to end,
    /// and it is snapped when the angle lock is on and a previous point exists.
    /// </summary>
    public Point ApplyLocks(Point start, Point end, Point previousPoint)
    {
      if (Parent.LockAngle || Parent.LockLength.HasValue)
      {
        var angle = start.GetBearing(end);

        if (Parent.LockAngle && previousPoint != null)
        {
          // angle2 is the signed value GetAngle2 gives for the three points. Only its size is
          // snapped, and its sign chooses the direction of the correction.
          var angle2 = previousPoint.GetAngle2(start, end);
          var angle2absolute = Math.Abs(angle2);

          // Rounds the size to the nearest multiple of 15, with halves rounding up: 22 gives 15
          // (remainder 7), 38 gives 45 (remainder 8), and 37.5 gives 45.
          var nearestAngle = Math.Floor(angle2absolute / 15d) * 15d;

          if (angle2absolute % 15d >= 7.5)
          {
            nearestAngle += 15;
          }

          // diffAngle is the snapped value minus the measured one: -7 for 22 and 7 for 38. With
          // angle2 = 22 the bearing moves by +7, and with angle2 = -22 it moves by -7.
          var diffAngle = nearestAngle - angle2absolute;

          if (angle2 < 0)
          {
            angle += diffAngle;
          }
          else
          {
            angle -= diffAngle;
          }
        }

        // Each lock works alone: a fixed length applies without the angle lock, and the angle lock
        // without a fixed length keeps the dragged distance.
        var length = Parent.LockLength ?? start.GetDistance(end);

        return start.GetEndPoint(length, angle);
      }

      return end;
    }

    #region Private methods

    /// <summary>
    /// When the saved settings have no layers, the project gets one OpenStreetMap layer, and that
    /// default is written into Project.MapSettings. Every layer gets the property handler, and the
    /// collection handler is attached last, so loading does not trigger a save.
    /// </summary>
    private void LoadLayers()
    {
      if (Project == null)
      {
        return;
      }

      if (Project.MapSettings.Layers == null)
      {
        Project.MapSettings.Layers = new List<BaseLayer>
        {
          new PredefinedLayer(PredefinedLayers.OpenStreetMap)
        };
      }

      Layers = Project.MapSettings.Layers.ToObservableCollection();
      Layers.ForEach(x => SetLayerPropertyChangedHandler(x));
      Layers.CollectionChanged += LayersCollectionChanged;
    }

    /// <summary>
    /// Only IsEnabled and Opacity changes are saved. They are saved without reloading the Mapsui
    /// layers, and the parent's data is refreshed afterwards. Other properties are ignored here.
    /// </summary>
    private async void LayerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!_layerChangesAutosave)
      {
        return;
      }

      if (e.PropertyName == nameof(BaseLayer.IsEnabled) || e.PropertyName == nameof(BaseLayer.Opacity))
      {
        await LayersChanged(false);
        Parent.RefreshData();
      }
    }

    /// <summary>
    /// Uses the WPF weak event manager with an empty property name, which passes on every property
    /// change. Because the subscription is weak, the layer does not keep this view model alive.
    /// </summary>
    private void SetLayerPropertyChangedHandler(BaseLayer layer)
    {
      PropertyChangedEventManager.AddHandler(layer, LayerPropertyChanged, string.Empty);
    }

    /// <summary>
    /// Any add, remove, move or replace in Layers saves and reloads, unless a batch operation has
    /// switched autosave off.
    /// </summary>
    private async void LayersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      if (!_layerChangesAutosave)
      {
        return;
      }

      await LayersChanged(true);
    }

    /// <summary>
    /// Copies the current Layers into Project.MapSettings, then starts a thread-pool task and
    /// returns at once. The task loads the project row with its ProjectSettings, lets the DTO write
    /// the layers into the row, and saves.
    /// </summary>
    private void SaveMapSettings()
    {
      try
      {
        // Copied on the calling thread, so the saved list is the state when the task was queued.
        Project.MapSettings.Layers = Layers.ToList();

        Task.Run(() =>
        {
          try
          {
            lock (_saveMapSettingsLock)
            {
              using (var repository = Parent.Database.GetRepository())
              {
                var dbProject = repository.GetQueryable<Data.Models.Project>()
                  .Where(x => x.Guid == Project.Guid)
                  .Include(x => x.ProjectSettings)
                  .FirstOrDefault();

                Project.UpdateMapSettings(dbProject);

                repository.Save();
              }
            }
          }
          catch (Exception ex)
          {
            Log.Error(ex);
          }
        });
      }
      catch (Exception e)
      {
        Log.Error(e);
      }
    }

    /// <summary>
    /// Saving always comes first. reloadLayers true rebuilds the map layers through
    /// Parent.UpdateLayers. false is passed for IsEnabled and Opacity changes and for in-place
    /// edits whose Mapsui layer already exists, and only calls Parent.RepositionAttributions.
    /// </summary>
    private async Task LayersChanged(bool reloadLayers)
    {
      SaveMapSettings();

      if (reloadLayers)
      {
        await Parent.UpdateLayers();
      }
      else
      {
        Parent.RepositionAttributions();
      }
    }

    /// <summary>
    /// Fills two label candidate lists from Parent.Parent.DataItems. Tree labels take every item
    /// outside the Project and Level tables, except the three Technology Ids and the listed table
    /// and column pairs. Work tag labels take only TreeWork items, except the same three Ids and
    /// four TreeWork columns. One item can land in both lists.
    /// </summary>
    private void InitLabelItems()
    {
      var excludedTables = new List<Tables>
      {
        Tables.Project,
        Tables.Level
      };

      var excludedItems = new List<(Tables, string)>
      {
        (Tables.InventoryItem, "Guid"),
        (Tables.InventoryItem, "LevelGuid"),
        (Tables.InventoryItem, "Comments"),
        (Tables.InventoryItem, "GpsHeight"),
        (Tables.InventoryItem, "GpsLatitude"),
        (Tables.InventoryItem, "GpsLongitude"),
        (Tables.InventoryItem, "GroupGeometry"),
        (Tables.InventoryItem, "OwnerGuid"),
        (Tables.TreeWork, "Guid"),
        (Tables.TreeWork, "InventoryItemGuid"),
        (Tables.TreeWork, "Comments"),
        (Tables.TreeWork, "DoneDate"),
        (Tables.TreeWork, "GeoTags"),
        (Tables.Pathogen, "Guid"),
        (Tables.Pathogen, "InventoryItemGuid"),
        (Tables.GroupPlantSpecies, "Guid"),
        (Tables.GroupPlantSpecies, "InventoryItemGuid")
      };

      var excludedTreeItems = new List<string>
      {
        Tables.TreeWork + "_" + "TechnologyLongDescription",
        Tables.TreeWork + "_" + "TechnologyShortDescription",
        Tables.TreeWork + "_" + "TechnologyCode"
      };

      var excludedTagItems = new List<(Tables, string)>
      {
        (Tables.TreeWork, "Guid"),
        (Tables.TreeWork, "InventoryItemGuid"),
        (Tables.TreeWork, "Comments"),
        (Tables.TreeWork, "GeoTags")
      };

      var excludedTagItemIds = new List<string>
      {
        Tables.TreeWork + "_" + "TechnologyLongDescription",
        Tables.TreeWork + "_" + "TechnologyShortDescription",
        Tables.TreeWork + "_" + "TechnologyCode"
      };

      foreach (var dataItem in Parent.Parent.DataItems)
      {
        if (!excludedTables.Contains(dataItem.DatabaseTable))
        {
          if (!excludedTreeItems.Contains(dataItem.Id))
          {
            if (!excludedItems.Contains((dataItem.DatabaseTable, dataItem.DatabaseColumnName)))
            {
              _treeLabelItems.Add(dataItem);
            }
          }
        }

        if (dataItem.DatabaseTable == Tables.TreeWork)
        {
          if (!excludedTagItemIds.Contains(dataItem.Id))
          {
            if (!excludedTagItems.Contains((dataItem.DatabaseTable, dataItem.DatabaseColumnName)))
            {
              _tagLabelItems.Add(dataItem);
            }
          }
        }
      }

      // Runs after both lists are built. The PropertyChanged handler is not attached yet, so
      // setting the selections here does not rewrite the settings.
      LoadLabelItems();
    }

    /// <summary>
    /// For LabelSelection 0 or 1, the saved list is replaced by one fixed item, the InventoryItem
    /// Number or Tag. For any other value, the saved list is written back unchanged, which keeps
    /// the custom labels.
    /// </summary>
    private void SetTreeLabelItems()
    {
      var labelItems = Program.Settings.MapTreeMarkersLabelItems;

      if (LabelSelection == 0)
      {
        labelItems = new List<MarkerLabelItem>
        {
          new MarkerLabelItem
          {
            Id = Tables.InventoryItem + "_" + "Number"
          }
        };
      }
      else if (LabelSelection == 1)
      {
        labelItems = new List<MarkerLabelItem>
        {
          new MarkerLabelItem
          {
            Id = Tables.InventoryItem + "_" + "Tag"
          }
        };
      }

      Program.Settings.MapTreeMarkersLabelItems = labelItems;
    }

    /// <summary>
    /// Same idea for work tags: 0 shows TechnologyGuid and 1 shows PriorityGuid, both in the Code
    /// lookup format.
    /// </summary>
    private void SetTagLabelItems()
    {
      var labelItems = Program.Settings.MapTreeWorkTagLabelItems;

      if (TreeWorkTagLabelSelection == 0)
      {
        labelItems = new List<MarkerLabelItem>
        {
          new MarkerLabelItem
          {
            Id = Tables.TreeWork + "_" + "TechnologyGuid",
            LookuptableFormat = LookuptableFormat.Code
          }
        };
      }
      else if (TreeWorkTagLabelSelection == 1)
      {
        labelItems = new List<MarkerLabelItem>
        {
          new MarkerLabelItem
          {
            Id = Tables.TreeWork + "_" + "PriorityGuid",
            LookuptableFormat = LookuptableFormat.Code
          }
        };
      }

      Program.Settings.MapTreeWorkTagLabelItems = labelItems;
    }

    /// <summary>
    /// Works the other way round from the two Set methods. A saved list of exactly one item with
    /// the Number or Tag Id selects 0 or 1, and the same holds for TechnologyGuid or PriorityGuid
    /// for tags. Anything else, including an empty list, selects 2. The lookup format of a saved
    /// tag item is not compared.
    /// </summary>
    private void LoadLabelItems()
    {
      var treeLabelItems = Program.Settings.MapTreeMarkersLabelItems;

      if (treeLabelItems.Count == 1 &&
          treeLabelItems.First().Id == Tables.InventoryItem + "_" + "Number")
      {
        LabelSelection = 0;
      }
      else if (treeLabelItems.Count == 1 &&
               treeLabelItems.First().Id == Tables.InventoryItem + "_" + "Tag")
      {
        LabelSelection = 1;
      }
      else
      {
        LabelSelection = 2;
      }

      var tagLabelItems = Program.Settings.MapTreeWorkTagLabelItems;

      if (tagLabelItems.Count == 1)
      {
        if (tagLabelItems.First().Id == Tables.TreeWork + "_" + "TechnologyGuid")
        {
          TreeWorkTagLabelSelection = 0;
          return;
        }
      }

      if (tagLabelItems.Count == 1)
      {
        if (tagLabelItems.First().Id == Tables.TreeWork + "_" + "PriorityGuid")
        {
          TreeWorkTagLabelSelection = 1;
          return;
        }
      }

      TreeWorkTagLabelSelection = 2;
    }

    /// <summary>
    /// Same filtering as InitLabelItems, except that Level items are allowed into the tree legend
    /// list, but only those whose Id contains "_Name_". The continue also skips the work tag check,
    /// which cannot match Level items anyway.
    /// </summary>
    private void InitLegendItems()
    {
      var excludedTables = new List<Tables>
      {
        Tables.Project
      };

      var excludedItems = new List<(Tables, string)>
      {
        (Tables.InventoryItem, "Guid"),
        (Tables.InventoryItem, "LevelGuid"),
        (Tables.InventoryItem, "Comments"),
        (Tables.InventoryItem, "GpsHeight"),
        (Tables.InventoryItem, "GpsLatitude"),
        (Tables.InventoryItem, "GpsLongitude"),
        (Tables.InventoryItem, "GroupGeometry"),
        (Tables.InventoryItem, "OwnerGuid"),
        (Tables.TreeWork, "Guid"),
        (Tables.TreeWork, "InventoryItemGuid"),
        (Tables.TreeWork, "Comments"),
        (Tables.TreeWork, "DoneDate"),
        (Tables.TreeWork, "GeoTags"),
        (Tables.Pathogen, "Guid"),
        (Tables.Pathogen, "InventoryItemGuid"),
        (Tables.GroupPlantSpecies, "Guid"),
        (Tables.GroupPlantSpecies, "InventoryItemGuid")
      };

      var excludedTreeItems = new List<string>
      {
        Tables.TreeWork + "_" + "TechnologyLongDescription",
        Tables.TreeWork + "_" + "TechnologyShortDescription",
        Tables.TreeWork + "_" + "TechnologyCode"
      };

      var excludedTagItems = new List<(Tables, string)>
      {
        (Tables.TreeWork, "Guid"),
        (Tables.TreeWork, "InventoryItemGuid"),
        (Tables.TreeWork, "Comments"),
        (Tables.TreeWork, "GeoTags")
      };

      var excludedTagItemIds = new List<string>
      {
        Tables.TreeWork + "_" + "TechnologyLongDescription",
        Tables.TreeWork + "_" + "TechnologyShortDescription",
        Tables.TreeWork + "_" + "TechnologyCode"
      };

      foreach (var dataItem in Parent.Parent.DataItems)
      {
        if (!excludedTables.Contains(dataItem.DatabaseTable))
        {
          if (!excludedTreeItems.Contains(dataItem.Id))
          {
            if (!excludedItems.Contains((dataItem.DatabaseTable, dataItem.DatabaseColumnName)))
            {
              if (dataItem.DatabaseTable == Tables.Level)
              {
                if (!dataItem.Id.Contains("_" + "Name" + "_"))
                {
                  continue;
                }
              }

              LegendItems.Add(dataItem);
            }
          }
        }

        if (dataItem.DatabaseTable == Tables.TreeWork)
        {
          if (!excludedTagItemIds.Contains(dataItem.Id))
          {
            if (!excludedTagItems.Contains((dataItem.DatabaseTable, dataItem.DatabaseColumnName)))
            {
              TreeWorkTagLegendItems.Add(dataItem);
            }
          }
        }
      }

      LoadLegendItem();
    }

    /// <summary>
    /// A saved legend Id is restored only if it is still in its list; otherwise the property stays
    /// null. The handler is not attached yet, so the saved colours are kept.
    /// </summary>
    private void LoadLegendItem()
    {
      var treeLegendItem = Program.Settings.MapTreeMarkersLegendItem;

      if (!string.IsNullOrEmpty(treeLegendItem))
      {
        if (LegendItems.Any(x => x.Id == treeLegendItem))
        {
          LegendItem = treeLegendItem;
        }
      }

      var tagLegendItem = Program.Settings.MapTreeWorkTagLegendItem;

      if (!string.IsNullOrEmpty(tagLegendItem))
      {
        if (TreeWorkTagLegendItems.Any(x => x.Id == tagLegendItem))
        {
          TreeWorkTagLegendItem = tagLegendItem;
        }
      }
    }

    /// <summary>
    /// Moves every selected layer one place and keeps their order among themselves. Layers are
    /// handled starting from the end they move toward, and a layer stays put when the selected
    /// layers ahead of it already fill that edge. Each Move raises the collection handler, so with
    /// autosave on every step saves and reloads.
    /// </summary>
    private async Task DoLayerMove(bool up)
    {
      try
      {
        var selectedLayers = SelectedLayers.OrderBy(x => Layers.IndexOf(x)).ToList();

        // Reversed for a move down, so the lowest layer goes first.
        if (!up)
        {
          selectedLayers.Reverse();
        }

        foreach (var layer in selectedLayers)
        {
          var index = Layers.IndexOf(layer);
          var selectionIndex = selectedLayers.IndexOf(layer);

          // Up example: with the selection at indexes 0 and 2, the layer at 0 stays, because 0 is
          // not greater than its position 0, and the layer at 2 (position 1) moves to 1. Down
          // example: with 5 layers and the selection at 3 and 4, the layer at 4 is last and stays,
          // and the layer at 3 has the limit 5 - 1 - 1 = 3, so it stays too.
          if (up && index > 0 && index > selectionIndex)
          {
            Layers.Move(index, index - 1);
          }
          else if (!up && index < Layers.Count - 1 && index < Layers.Count - selectionIndex - 1)
          {
            Layers.Move(index, index + 1);
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
    }

    /// <summary>
    /// Same rules as DoLayerMove, applied to DrawingFeatures; nothing is saved here.
    /// </summary>
    private async Task DoDrawingMove(bool up)
    {
      try
      {
        var selectedFeatures = SelectedDrawingFeatures.OrderBy(x => DrawingFeatures.IndexOf(x)).ToList();

        if (!up)
        {
          selectedFeatures.Reverse();
        }

        foreach (var feature in selectedFeatures)
        {
          var index = DrawingFeatures.IndexOf(feature);
          var selectionIndex = selectedFeatures.IndexOf(feature);

          if (up && index > 0 && index > selectionIndex)
          {
            DrawingFeatures.Move(index, index - 1);
          }
          else if (!up && index < DrawingFeatures.Count - 1 && index < DrawingFeatures.Count - selectionIndex - 1)
          {
            DrawingFeatures.Move(index, index + 1);
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e);
        await ParentWindow.ShowErrorDialog(e.Message);
      }
    }

    /// <summary>
    /// Finds the item with the given Id; an Id that matches nothing gives null.
    /// </summary>
    private Dictionary<string, Color> GetDefaultLegendColors(string legendItem, List<DataItem> legendItems)
    {
      var item = legendItems.Where(x => x.Id == legendItem).FirstOrDefault();

      // Only a drop-down field whose items are a List<ListBoxTextItem<int>> gets defaults: the
      // values "2" to "5" get the colours listed, and other values get none. Every other field
      // returns null.
      if (item?.ColumnType == ColumnTypes.DropDown && item.DropDownItems is List<ListBoxTextItem<int>>)
      {
        return new Dictionary<string, Color>
        {
          { "2", Colors.Lime },
          { "3", Colors.Green },
          { "4", Colors.Orange },
          { "5", Colors.Red }
        };
      }

      return null;
    }

    #endregion Private methods
  }
}
