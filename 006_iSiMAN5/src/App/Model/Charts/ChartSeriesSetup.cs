/*
 * Keeps the settings of one chart series and turns them into a live Syncfusion series object.
 * Settings not marked XmlIgnore are the ones written to XML; the rest is runtime state. The
 * constructor listens to this object's own change events. A new Type rebuilds the series from the
 * last table, and a palette or colour-list change rebuilds the colour model. SetData is the entry
 * point: it creates a fresh 2D or 3D series, depending on ChartSetup.Is3D, points its X and Y
 * binding paths at the chosen columns and hands it the table. Each new series binds title,
 * tooltip, animation, value labels and colours back to this object, so later edits show up without
 * another rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Serialization;
using Caliburn.Micro;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using CalroNia.Wpf.Extensions;
using Syncfusion.UI.Xaml.Charts;

namespace iSiMAN5.App.Model.Charts
{
    /// <summary>
    /// Properties marked XmlIgnore hold runtime state: the owning setup, item lists, built series
    /// and colour model. They are left out of XML serialization, while the remaining properties are
    /// the stored settings.
    /// </summary>
    internal class ChartSeriesSetup : ValidationBase
    {
        /// <summary>
        /// Holds the last table passed to SetData that actually produced a series, and ResetData
        /// replays it. It stays null until a SetData call runs while Type yields a series, because
        /// it is only assigned after a series object exists.
        /// </summary>
        private DataTable _data;

        private ChartSetup _chartSetup;

        private string _title;

        private SeriesType? _type;

        private string _primaryAxisItem;

        private ObservableCollection<DataItem> _primaryAxisItems;

        private string _secondaryAxisItem;

        private string _legendItem;

        private ObservableCollection<DataItem> _legendItems;

        private bool _setupExpanded;

        private Syncfusion.UI.Xaml.Charts.ChartSeries _chartSeries;

        private ChartSeries3D _chartSeries3D;

        private bool _hideEmpty;

        private string _minCountString;

        private bool _countPercent;

        private SortingItem _sortItem;

        private SortingDirection _sortDirection;

        private bool _showValueToolTip;

        private ColorTheme _colorsPalette = ColorTheme.SfMetro;

        private ObservableCollection<Color> _colorsList;

        private int _colorsSelectedColorIndex;

        private ChartColorModel _colorsModel;

        private bool _valueLabelVisible = true;

        private double _valueLabelFontSize = 13.0;

        private Color _valueLabelForeground = Colors.White;

        /// <summary>
        /// The owning chart settings, read for Is3D, TrackBallSuspended and EnableAnimations.
        /// SetData does nothing while this is null.
        /// </summary>
        [XmlIgnore]
        public ChartSetup ChartSetup
        {
            get
            {
                return _chartSetup;
            }
            set
            {
                if (!object.Equals(_chartSetup, value))
                {
                    _chartSetup = value;
                    OnPropertyChanged("ChartSetup");
                }
            }
        }

        [RequiredLocalized]
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (!string.Equals(_title, value, StringComparison.Ordinal))
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// A change raises PropertyChanged("Type"), which the constructor's handler turns into
        /// ResetData, so the series object is rebuilt as the new kind. Null is allowed, but then
        /// both Init methods produce no series.
        /// </summary>
        [RequiredLocalized]
        public SeriesType? Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (!Nullable.Equals(Type, value))
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Holds the Id of a DataItem, matched against Ids in SetPrimaryAxisItems, and SetData uses
        /// it directly as the series XBindingPath.
        /// </summary>
        [RequiredLocalized]
        public string PrimaryAxisItem
        {
            get
            {
                return _primaryAxisItem;
            }
            set
            {
                if (!string.Equals(_primaryAxisItem, value, StringComparison.Ordinal))
                {
                    _primaryAxisItem = value;
                    OnPropertyChanged("PrimaryAxisItem");
                }
            }
        }

        /// <summary>
        /// Only SetPrimaryAxisItems replaces this list, and it always assigns a new collection
        /// built from the given items.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<DataItem> PrimaryAxisItems
        {
            get
            {
                return _primaryAxisItems;
            }
            private set
            {
                if (!object.Equals(PrimaryAxisItems, value))
                {
                    _primaryAxisItems = value;
                    OnPropertyChanged("PrimaryAxisItems");
                }
            }
        }

        /// <summary>
        /// Used as the Y binding path of the series. Unlike the primary and legend selections, it
        /// is not cleared when SetPrimaryAxisItems supplies new items.
        /// </summary>
        [RequiredLocalized]
        public string SecondaryAxisItem
        {
            get
            {
                return _secondaryAxisItem;
            }
            set
            {
                if (!string.Equals(_secondaryAxisItem, value, StringComparison.Ordinal))
                {
                    _secondaryAxisItem = value;
                    OnPropertyChanged("SecondaryAxisItem");
                }
            }
        }

        /// <summary>
        /// Checked against LegendItems in SetPrimaryAxisItems and set to null when its Id is no
        /// longer offered.
        /// </summary>
        public string LegendItem
        {
            get
            {
                return _legendItem;
            }
            set
            {
                if (!string.Equals(_legendItem, value, StringComparison.Ordinal))
                {
                    _legendItem = value;
                    OnPropertyChanged("LegendItem");
                }
            }
        }

        [XmlIgnore]
        public ObservableCollection<DataItem> LegendItems
        {
            get
            {
                return _legendItems;
            }
            private set
            {
                if (!object.Equals(LegendItems, value))
                {
                    _legendItems = value;
                    OnPropertyChanged("LegendItems");
                }
            }
        }

        [XmlIgnore]
        public bool SetupExpanded
        {
            get
            {
                return _setupExpanded;
            }
            set
            {
                if (_setupExpanded != value)
                {
                    _setupExpanded = value;
                    OnPropertyChanged("SetupExpanded");
                }
            }
        }

        /// <summary>
        /// Replaced with a new object on each SetData while the chart is 2D. It is not cleared when
        /// the chart is 3D, so it keeps the last 2D object built.
        /// </summary>
        [XmlIgnore]
        public Syncfusion.UI.Xaml.Charts.ChartSeries ChartSeries
        {
            get
            {
                return _chartSeries;
            }
            private set
            {
                if (!object.Equals(_chartSeries, value))
                {
                    _chartSeries = value;
                    OnPropertyChanged("ChartSeries");
                }
            }
        }

        /// <summary>
        /// Replaced on each SetData while the chart is 3D. It becomes null when Type is null or has
        /// no 3D case (SplineArea, Spline, StepLine, Funnel, Pyramid).
        /// </summary>
        [XmlIgnore]
        public ChartSeries3D ChartSeries3D
        {
            get
            {
                return _chartSeries3D;
            }
            private set
            {
                if (!object.Equals(_chartSeries3D, value))
                {
                    _chartSeries3D = value;
                    OnPropertyChanged("ChartSeries3D");
                }
            }
        }

        public bool HideEmpty
        {
            get
            {
                return _hideEmpty;
            }
            set
            {
                if (_hideEmpty != value)
                {
                    _hideEmpty = value;
                    OnPropertyChanged("HideEmpty");
                }
            }
        }

        /// <summary>
        /// The text the user edits, validated by the Int attribute and left out of XML; the stored
        /// form is MinCount. It also raises MinCount, because MinCount is computed from this
        /// string.
        /// </summary>
        [Int]
        [XmlIgnore]
        public string MinCountString
        {
            get
            {
                return _minCountString;
            }
            set
            {
                if (!string.Equals(_minCountString, value, StringComparison.Ordinal))
                {
                    _minCountString = value;
                    OnPropertyChanged("MinCount");
                    OnPropertyChanged("MinCountString");
                }
            }
        }

        /// <summary>
        /// Has no field of its own. The getter parses MinCountString on every read through
        /// TryConvert, with 0 as its fallback argument, and the setter writes the number back as
        /// text. Reading the object back from XML therefore fills MinCountString through this
        /// setter. Example: setting 5 while the string is "3" stores "5" and raises both change
        /// names.
        /// </summary>
        public int MinCount
        {
            get
            {
                return MinCountString.TryConvert<int>(0);
            }
            set
            {
                if (MinCount != value)
                {
                    MinCountString = value.ToString();
                    OnPropertyChanged("MinCount");
                }
            }
        }

        public bool CountPercent
        {
            get
            {
                return _countPercent;
            }
            set
            {
                if (_countPercent != value)
                {
                    _countPercent = value;
                    OnPropertyChanged("CountPercent");
                }
            }
        }

        public SortingItem SortItem
        {
            get
            {
                return _sortItem;
            }
            set
            {
                if (_sortItem != value)
                {
                    _sortItem = value;
                    OnPropertyChanged("SortItem");
                }
            }
        }

        public SortingDirection SortDirection
        {
            get
            {
                return _sortDirection;
            }
            set
            {
                if (_sortDirection != value)
                {
                    _sortDirection = value;
                    OnPropertyChanged("SortDirection");
                }
            }
        }

        public bool ShowValueToolTip
        {
            get
            {
                return _showValueToolTip;
            }
            set
            {
                if (_showValueToolTip != value)
                {
                    _showValueToolTip = value;
                    OnPropertyChanged("ShowValueToolTip");
                }
            }
        }

        /// <summary>
        /// Also raises CustomColorsActive, which is derived from this value and has no notification
        /// of its own. The constructor's handler then rebuilds ColorsModel for the new palette.
        /// </summary>
        public ColorTheme ColorsPalette
        {
            get
            {
                return _colorsPalette;
            }
            set
            {
                if (_colorsPalette != value)
                {
                    _colorsPalette = value;
                    OnPropertyChanged("CustomColorsActive");
                    OnPropertyChanged("ColorsPalette");
                }
            }
        }

        /// <summary>
        /// Stored with the settings, and used as the brushes only while ColorsPalette is Custom.
        /// Assigning a new list makes the constructor's handler subscribe to its CollectionChanged,
        /// so later adds and removals also rebuild ColorsModel.
        /// </summary>
        public ObservableCollection<Color> ColorsList
        {
            get
            {
                return _colorsList;
            }
            set
            {
                if (!object.Equals(ColorsList, value))
                {
                    _colorsList = value;
                    OnPropertyChanged("ColorsList");
                }
            }
        }

        /// <summary>
        /// The position in ColorsList that ColorRemove deletes. Negative or out-of-range values
        /// make ColorRemove do nothing.
        /// </summary>
        [XmlIgnore]
        public int ColorsSelectedColorIndex
        {
            get
            {
                return _colorsSelectedColorIndex;
            }
            set
            {
                if (_colorsSelectedColorIndex != value)
                {
                    _colorsSelectedColorIndex = value;
                    OnPropertyChanged("ColorsSelectedColorIndex");
                }
            }
        }

        /// <summary>
        /// Bound to the ColorModel property of each built series. SetColorsModel is what assigns
        /// it, so it reflects either ColorsList or the chosen theme.
        /// </summary>
        [XmlIgnore]
        public ChartColorModel ColorsModel
        {
            get
            {
                return _colorsModel;
            }
            set
            {
                if (!object.Equals(_colorsModel, value))
                {
                    _colorsModel = value;
                    OnPropertyChanged("ColorsModel");
                }
            }
        }

        [XmlIgnore]
        public bool CustomColorsActive => ColorsPalette == ColorTheme.Custom;

        public bool ValueLabelVisible
        {
            get
            {
                return _valueLabelVisible;
            }
            set
            {
                if (_valueLabelVisible != value)
                {
                    _valueLabelVisible = value;
                    OnPropertyChanged("ValueLabelVisible");
                }
            }
        }

        public double ValueLabelFontSize
        {
            get
            {
                return _valueLabelFontSize;
            }
            set
            {
                if (_valueLabelFontSize != value)
                {
                    _valueLabelFontSize = value;
                    OnPropertyChanged("ValueLabelFontSize");
                }
            }
        }

        /// <summary>
        /// Also raises ValueLabelForegroundBrush, since the value-label bindings read that derived
        /// brush rather than this colour.
        /// </summary>
        public Color ValueLabelForeground
        {
            get
            {
                return _valueLabelForeground;
            }
            set
            {
                if (!Color.Equals(_valueLabelForeground, value))
                {
                    _valueLabelForeground = value;
                    OnPropertyChanged("ValueLabelForegroundBrush");
                    OnPropertyChanged("ValueLabelForeground");
                }
            }
        }

        /// <summary>
        /// Creates a new brush on every read. Bound value labels re-read it when
        /// ValueLabelForeground raises this name.
        /// </summary>
        [XmlIgnore]
        public Brush ValueLabelForegroundBrush => new SolidColorBrush(ValueLabelForeground);

        /// <summary>
        /// Every value has a 2D series in InitChartSeriesObject. SplineArea, Spline, StepLine,
        /// Funnel and Pyramid have no case in InitChartSeries3DObject, so they yield no 3D series.
        /// </summary>
        public enum SeriesType
        {
            Area,
            Bar,
            Column,
            Line,
            Scatter,
            SplineArea,
            Spline,
            StepLine,
            Doughnut,
            Funnel,
            Pie,
            SemiPie,
            SemiDoughnut,
            Pyramid
        }

        public enum SortingItem
        {
            PrimaryAxis,
            SecondaryAxis
        }

        public enum SortingDirection
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// The handler is attached before ColorsList is first assigned, so that assignment already
        /// runs SetColorsModel and ColorsModel is set from construction on.
        /// </summary>
        private ChartSeriesSetup()
        {
            // Reacts to this object's own change notifications. Type rebuilds the series through
            // ResetData, ColorsPalette rebuilds ColorsModel, and a newly assigned non-null
            // ColorsList is subscribed to and applied at once.
            PropertyChanged += delegate(object o, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Type")
                {
                    ResetData();
                }
                else if (e.PropertyName == "ColorsPalette")
                {
                    SetColorsModel();
                }
                else if (e.PropertyName == "ColorsList" && ColorsList != null)
                {
                    // Subscribes the new list so later edits rebuild the model, and the call below
                    // applies its current contents straight away.
                    ColorsList.CollectionChanged += delegate
                    {
                        SetColorsModel();
                    };
                    SetColorsModel();
                }
            };
            // Fires the ColorsList branch above, which builds the first ColorsModel from the
            // default SfMetro palette, since ColorsPalette is not Custom yet.
            ColorsList = new ObservableCollection<Color>();
        }

        /// <summary>
        /// ChartSetup must be set here for SetData to do anything.
        /// </summary>
        public ChartSeriesSetup(ChartSetup chartSetup)
            : this()
        {
            ChartSetup = chartSetup;
        }

        /// <summary>
        /// Builds a new series of the current Type and binds it to data. It returns at once without
        /// an owning setup or a table. The work runs through Execute.OnUIThread because the series
        /// objects and bindings are WPF objects tied to the UI thread.
        /// </summary>
        public void SetData(DataTable data)
        {
            if (ChartSetup == null || data == null)
            {
                return;
            }
            Execute.OnUIThread(delegate
            {
                try
                {
                    if (ChartSetup.Is3D)
                    {
                        // The trackball is suspended while the series object is swapped, and the
                        // finally block resumes it even if building throws.
                        ChartSetup.TrackBallSuspended = true;
                        InitChartSeries3DObject();
                        // Null when Type is null or has no 3D case. In that case no paths or data
                        // are set, and _data keeps the earlier table.
                        if (ChartSeries3D != null)
                        {
                            ((ChartSeriesBase)ChartSeries3D).XBindingPath = PrimaryAxisItem;
                            // The Y path lives on different base classes for Cartesian and
                            // circular 3D series, so each is set through its own cast. A 3D series
                            // of neither kind gets only an X path.
                            if (ChartSeries3D is XyDataSeries3D)
                            {
                                ((XyDataSeries3D)ChartSeries3D).YBindingPath = SecondaryAxisItem;
                            }
                            else if (ChartSeries3D is CircularSeriesBase3D)
                            {
                                ((CircularSeriesBase3D)ChartSeries3D).YBindingPath = SecondaryAxisItem;
                            }
                            // The table is kept only once a series exists to show it, so ResetData
                            // replays the last table that was actually bound.
                            _data = data;
                            ((ChartSeriesBase)ChartSeries3D).ItemsSource = _data;
                        }
                    }
                    else
                    {
                        ChartSetup.TrackBallSuspended = true;
                        InitChartSeriesObject();
                        // Null when Type is null, and then the table is neither bound nor kept.
                        if (ChartSeries != null)
                        {
                            ((ChartSeriesBase)ChartSeries).XBindingPath = PrimaryAxisItem;
                            // Cartesian series and accumulation series such as pie or funnel
                            // declare YBindingPath separately, so each kind needs its own cast.
                            if (ChartSeries is XyDataSeries)
                            {
                                ((XyDataSeries)ChartSeries).YBindingPath = SecondaryAxisItem;
                            }
                            else if (ChartSeries is AccumulationSeriesBase)
                            {
                                ((AccumulationSeriesBase)ChartSeries).YBindingPath = SecondaryAxisItem;
                            }
                            // As in the 3D branch, the table is kept only after a series exists to
                            // receive it.
                            _data = data;
                            ((ChartSeriesBase)ChartSeries).ItemsSource = _data;
                        }
                    }
                }
                finally
                {
                    // Runs after either branch, including when building or binding threw, so the
                    // trackball is never left suspended by this method.
                    ChartSetup.TrackBallSuspended = false;
                }
            });
        }

        /// <summary>
        /// Replaces the choices for both the primary axis and the legend with the same items, each
        /// in its own collection. A current selection whose Id is no longer offered is cleared. The
        /// source is enumerated twice, so it must yield the same items both times. Example: with
        /// PrimaryAxisItem "A" and new Ids "B" and "C", PrimaryAxisItem becomes null, while an
        /// empty or null selection is left as it is.
        /// </summary>
        public void SetPrimaryAxisItems(IEnumerable<DataItem> source)
        {
            PrimaryAxisItems = new ObservableCollection<DataItem>(source);
            if (!string.IsNullOrEmpty(PrimaryAxisItem) && !PrimaryAxisItems.Any((DataItem x) => x.Id == PrimaryAxisItem))
            {
                PrimaryAxisItem = null;
            }
            LegendItems = new ObservableCollection<DataItem>(source);
            if (!string.IsNullOrEmpty(LegendItem) && !LegendItems.Any((DataItem x) => x.Id == LegendItem))
            {
                LegendItem = null;
            }
        }

        /// <summary>
        /// Rebuilds the series from the last kept table, and is called by the constructor's handler
        /// when Type changes. If no table has been kept yet, SetData returns at its null check.
        /// </summary>
        public void ResetData()
        {
            SetData(_data);
        }

        /// <summary>
        /// Deletes the selected colour from a custom palette and selects the last remaining one.
        /// Example: with three colours and index 1 selected, the list drops to two and the index
        /// becomes 1, and removing the only colour leaves index -1. The removal raises
        /// CollectionChanged, which rebuilds ColorsModel. Any exception is swallowed.
        /// </summary>
        public void ColorRemove()
        {
            try
            {
                // Only a custom palette is edited here, and the index must lie within 0 to Count -
                // 1.
                if (ColorsPalette == ColorTheme.Custom && ColorsSelectedColorIndex >= 0 && ColorsList.Count > ColorsSelectedColorIndex)
                {
                    ColorsList.RemoveAt(ColorsSelectedColorIndex);
                    ColorsSelectedColorIndex = ColorsList.Count - 1;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates a new 2D series for Type and wires it to this object with bindings, so later
        /// edits to title, tooltip, labels and colours reach it without a rebuild. The result is
        /// published through ChartSeries.
        /// </summary>
        private void InitChartSeriesObject()
        {
            Syncfusion.UI.Xaml.Charts.ChartSeries chartSeries = null;
            if (Type.HasValue)
            {
                switch (Type.Value)
                {
                    case SeriesType.Area:
                        chartSeries = new AreaSeries();
                        break;
                    case SeriesType.Bar:
                        chartSeries = new BarSeries();
                        break;
                    case SeriesType.Column:
                        chartSeries = new ColumnSeries();
                        break;
                    case SeriesType.Line:
                        chartSeries = new LineSeries();
                        break;
                    case SeriesType.Scatter:
                        chartSeries = new ScatterSeries();
                        break;
                    case SeriesType.SplineArea:
                        chartSeries = new SplineAreaSeries();
                        break;
                    case SeriesType.Spline:
                        chartSeries = new SplineSeries();
                        break;
                    case SeriesType.StepLine:
                        chartSeries = new StepLineSeries();
                        break;
                    case SeriesType.Doughnut:
                        chartSeries = new DoughnutSeries();
                        break;
                    case SeriesType.Funnel:
                        chartSeries = new FunnelSeries();
                        break;
                    case SeriesType.Pie:
                        chartSeries = new PieSeries();
                        break;
                    case SeriesType.SemiPie:
                        // A half circle: it starts at 180 and ends at 360 degrees, a 180-degree
                        // sweep. SemiDoughnut below does the same.
                        chartSeries = new PieSeries
                        {
                            StartAngle = 180.0,
                            EndAngle = 360.0
                        };
                        break;
                    case SeriesType.SemiDoughnut:
                        chartSeries = new DoughnutSeries
                        {
                            StartAngle = 180.0,
                            EndAngle = 360.0
                        };
                        break;
                    case SeriesType.Pyramid:
                        chartSeries = new PyramidSeries();
                        break;
                }
            }
            // Setting Palette to Custom makes the series take its brushes from the ColorModel
            // bound at the end, that is, from ColorsModel.
            if (chartSeries != null)
            {
                ((ChartSeriesBase)chartSeries).Palette = ChartColorPalette.Custom;
                Binding titleBinding = new Binding("Title")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartSeries, ChartSeriesBase.LabelProperty, titleBinding);
                // The source is the ChartSetup held at build time, so assigning another ChartSetup
                // later does not rebind this series.
                Binding enableAnimationsBinding = new Binding("EnableAnimations")
                {
                    Source = ChartSetup
                };
                BindingOperations.SetBinding(chartSeries, ChartSeriesBase.EnableAnimationProperty, enableAnimationsBinding);
                Binding showValueToolTipBinding = new Binding("ShowValueToolTip")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartSeries, ChartSeriesBase.ShowTooltipProperty, showValueToolTipBinding);
                // EnableSmartLabels lets circular series such as pie and doughnut place their
                // labels so they avoid overlapping.
                if (chartSeries is CircularSeriesBase)
                {
                    ((CircularSeriesBase)chartSeries).EnableSmartLabels = true;
                }
                // Only series that support adornments get value labels. Each label shows the
                // point's Y value, and its visibility, font size and brush follow the ValueLabel
                // properties.
                if (chartSeries is AdornmentSeries)
                {
                    ChartAdornmentInfo chartAdornmentInfo = new ChartAdornmentInfo
                    {
                        SegmentLabelContent = LabelContent.YValue,
                        LabelPosition = AdornmentsLabelPosition.Auto,
                        UseSeriesPalette = true
                    };
                    Binding valueLabelVisibleBinding = new Binding("ValueLabelVisible")
                    {
                        Source = this
                    };
                    BindingOperations.SetBinding(chartAdornmentInfo, ChartAdornmentInfoBase.ShowLabelProperty, valueLabelVisibleBinding);
                    Binding valueLabelFontSizeBinding = new Binding("ValueLabelFontSize")
                    {
                        Source = this
                    };
                    BindingOperations.SetBinding(chartAdornmentInfo, ChartAdornmentInfoBase.FontSizeProperty, valueLabelFontSizeBinding);
                    Binding valueLabelForegroundBrushBinding = new Binding("ValueLabelForegroundBrush")
                    {
                        Source = this
                    };
                    BindingOperations.SetBinding(chartAdornmentInfo, ChartAdornmentInfoBase.ForegroundProperty, valueLabelForegroundBrushBinding);
                    ((AdornmentSeries)chartSeries).AdornmentsInfo = chartAdornmentInfo;
                }
                // Bound to ColorsModel, which SetColorsModel replaces whenever the palette or the
                // colour list changes.
                Binding colorsModelBinding = new Binding("ColorsModel")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartSeries, ChartSeriesBase.ColorModelProperty, colorsModelBinding);
            }
            // Assigned even when null, so a null Type clears the previous 2D series.
            ChartSeries = chartSeries;
        }

        /// <summary>
        /// Applies the same bindings to a new 3D series. The differences are that every 3D series
        /// gets value labels, and types without a case here leave the result null.
        /// </summary>
        private void InitChartSeries3DObject()
        {
            Syncfusion.UI.Xaml.Charts.ChartSeries3D chartSeries = null;
            if (Type.HasValue)
            {
                switch (Type.Value)
                {
                    case SeriesType.Area:
                        chartSeries = new AreaSeries3D();
                        break;
                    case SeriesType.Bar:
                        chartSeries = new BarSeries3D();
                        break;
                    case SeriesType.Column:
                        chartSeries = new ColumnSeries3D();
                        break;
                    case SeriesType.Line:
                        chartSeries = new LineSeries3D();
                        break;
                    case SeriesType.Scatter:
                        chartSeries = new ScatterSeries3D();
                        break;
                    case SeriesType.Doughnut:
                        chartSeries = new DoughnutSeries3D();
                        break;
                    case SeriesType.Pie:
                        chartSeries = new PieSeries3D();
                        break;
                    case SeriesType.SemiPie:
                        chartSeries = new PieSeries3D
                        {
                            StartAngle = 180.0,
                            EndAngle = 360.0
                        };
                        break;
                    case SeriesType.SemiDoughnut:
                        chartSeries = new DoughnutSeries3D
                        {
                            StartAngle = 180.0,
                            EndAngle = 360.0
                        };
                        break;
                }
            }
            if (chartSeries != null)
            {
                ((ChartSeriesBase)chartSeries).Palette = ChartColorPalette.Custom;
                Binding titleBinding = new Binding("Title")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartSeries, ChartSeriesBase.LabelProperty, titleBinding);
                Binding enableAnimationsBinding = new Binding("EnableAnimations")
                {
                    Source = ChartSetup
                };
                BindingOperations.SetBinding(chartSeries, ChartSeriesBase.EnableAnimationProperty, enableAnimationsBinding);
                Binding showValueToolTipBinding = new Binding("ShowValueToolTip")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartSeries, ChartSeriesBase.ShowTooltipProperty, showValueToolTipBinding);
                if (chartSeries is CircularSeriesBase3D)
                {
                    ((CircularSeriesBase3D)chartSeries).EnableSmartLabels = true;
                }
                // Unlike the 2D method, this attaches value labels to every 3D series without a
                // type check.
                ChartAdornmentInfo3D chartAdornmentInfo = new ChartAdornmentInfo3D
                {
                    SegmentLabelContent = LabelContent.YValue,
                    LabelPosition = AdornmentsLabelPosition.Auto,
                    UseSeriesPalette = true
                };
                Binding valueLabelVisibleBinding = new Binding("ValueLabelVisible")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartAdornmentInfo, ChartAdornmentInfoBase.ShowLabelProperty, valueLabelVisibleBinding);
                Binding valueLabelFontSizeBinding = new Binding("ValueLabelFontSize")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartAdornmentInfo, ChartAdornmentInfoBase.FontSizeProperty, valueLabelFontSizeBinding);
                Binding valueLabelForegroundBrushBinding = new Binding("ValueLabelForegroundBrush")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartAdornmentInfo, ChartAdornmentInfoBase.ForegroundProperty, valueLabelForegroundBrushBinding);
                chartSeries.AdornmentsInfo = chartAdornmentInfo;
                Binding colorsModelBinding = new Binding("ColorsModel")
                {
                    Source = this
                };
                BindingOperations.SetBinding(chartSeries, ChartSeriesBase.ColorModelProperty, colorsModelBinding);
            }
            // As in the 2D method, a null result clears ChartSeries3D.
            ChartSeries3D = chartSeries;
        }

        /// <summary>
        /// Assigns a new colour model each time rather than changing the brushes of the current
        /// one, so the bound series pick up the new assignment. A custom palette uses one solid
        /// brush per ColorsList entry, in list order, and an empty list gives no brushes. Any other
        /// palette takes its brushes from ChartTheme.GetBrushes.
        /// </summary>
        private void SetColorsModel()
        {
            ChartColorModel chartColorModel = new ChartColorModel();
            if (ColorsPalette == ColorTheme.Custom)
            {
                chartColorModel.CustomBrushes = ColorsList.Select<Color, Brush>((Color x) => new SolidColorBrush(x)).ToList();
            }
            else
            {
                chartColorModel.CustomBrushes = ChartTheme.GetBrushes(ColorsPalette);
            }
            ColorsModel = chartColorModel;
        }
    }
}
