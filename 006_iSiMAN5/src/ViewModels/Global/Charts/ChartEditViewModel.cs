/*
 * The view model behind the chart editor, used in one of two modes: inventory mode, fed by a
 * database, project, levels, selection and filter, or query mode, fed by a query and its result
 * table. The constructors fill the axis item lists and the localized pick lists. Init must then
 * run: it creates or deserializes the ChartSetup, subscribes to its changes and data requests,
 * switches between 2D and 3D, and loads data for every series. Series data is built on a
 * background task by DataExport and handed to each series through SetData. Saving serializes the
 * ChartSetup either into the query or into a chart row of the project database.
 */
using Caliburn.Micro;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Enums;
using iSiMAN5.App.ExportImport;
using static iSiMAN5.App.ExportImport.DataExport;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Charts;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Queries;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.InventoryItem.Detail;
using iSiMAN5.Views.Global.Charts;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Syncfusion.UI.Xaml.Charts;

namespace iSiMAN5.ViewModels.Global.Charts {
    /// <summary>
    /// Editation of the chart.
    /// </summary>
    internal class ChartEditViewModel : WindowViewModelBase {
        /// <summary>
        /// FilterSeriesTypes removes these types from SeriesTypes while the 3D chart is visible, so
        /// they cannot be picked for a 3D chart.
        /// </summary>
        private static readonly List<ChartSeriesSetup.SeriesType> SERIES_NOT_IN_3D = new() {
            ChartSeriesSetup.SeriesType.SplineArea,
            ChartSeriesSetup.SeriesType.Spline,
            ChartSeriesSetup.SeriesType.StepLine,
            ChartSeriesSetup.SeriesType.Funnel,
            ChartSeriesSetup.SeriesType.Pyramid,
        };

        /// <summary>
        /// True for a chart that has no database row yet. The edit constructor clears it and Init
        /// sets it again for a copy. DoSave inserts a row only while this is true and Saved is
        /// still false.
        /// </summary>
        private bool _new;
        /// <summary>
        /// Set only by the edit constructor. When true, Init loads the source chart and then swaps
        /// in an empty ChartDto, so the next save creates a new row.
        /// </summary>
        private readonly bool _copy;
        /// <summary>
        /// Scope of the chart data. These values are passed unchanged to
        /// DataExport.GetChartSeriesData, and they decide which DataOptions the inventory
        /// constructor offers. All of them stay null in query mode.
        /// </summary>
        private readonly ProjectDto _project;
        /// <summary>
        /// A non-empty list adds the Levels data option; null or empty leaves it out.
        /// </summary>
        private readonly List<Guid> _levels;
        /// <summary>
        /// A non-empty dictionary adds the Selected data option.
        /// </summary>
        private readonly Dictionary<string, List<Guid>> _selectedData;
        /// <summary>
        /// Together with _filteredData, decides whether the Filtered data option is offered.
        /// </summary>
        private readonly Filter _filter;
        private readonly Dictionary<string, List<Guid>> _filteredData;

        /// <summary>
        /// Columns offered for the primary axis. In inventory mode InitChartDataItems fills them
        /// from the project's table columns; in query mode they are the result table's column
        /// names. Every series receives them through SetPrimaryAxisItems, and LoadData passes them
        /// to the data builder.
        /// </summary>
        private ObservableCollection<DataItem> PrimaryAxisItems { get; } = new ObservableCollection<DataItem>();
        /// <summary>
        /// Measures for the secondary axis. Inventory mode has two entries, the inventory item
        /// count and the tree work count. Query mode has only RowsCount, which AddSeries therefore
        /// preselects.
        /// </summary>
        public ObservableCollection<DataItem> SecondaryAxisItems { get; } = new ObservableCollection<DataItem>();

        /// <summary>
        /// The stored chart record. Init loads it, and DoSave fills it and maps it onto the
        /// database model.
        /// </summary>
        private ChartDto _chartDto;
        /// <summary>
        /// Taken from the view when it attaches, so it is null until then. ActiveChart,
        /// SetTrackBall and SetCrossHair all allow for that.
        /// </summary>
        private SfChart _chart2D;
        private SfChart3D _chart3D;
        private string _name;
        private string _description;
        private bool _optionsExpanded;
        private bool _seriesExpanded;
        private ObservableCollection<ListBoxTextItem<ExportOptions>> _dataOptions;
        private ListBoxTextItem<ExportOptions> _selectedDataOption;
        private ChartSetup _chartSetup;
        private ObservableCollection<ListBoxTextItem<ChartSeriesSetup.SeriesType>> _seriesTypes;
        private bool _is2DVisible;
        private bool _is3DVisible;
        private bool _saved;
        /// <summary>
        /// True only while SaveImage or CopyToClipboard renders the chart grid. It forces
        /// ShowZoomingToolbar to false during the render, and both methods reset it in their
        /// finally block.
        /// </summary>
        private bool _disableZoomingToolbar;

        /// <summary>
        /// The full series type list, sorted by localized text. SeriesTypes is always a filtered or
        /// full copy of it.
        /// </summary>
        private List<ListBoxTextItem<ChartSeriesSetup.SeriesType>> AllSeriesTypes { get; }
        /// <summary>
        /// Set only by the query constructor. A non-null value is what makes IsQueryChart true.
        /// </summary>
        private QueryDto Query { get; }
        private DataTable QueryResultData { get; }

        /// <summary>
        /// Shared setup for every constructor: a default ChartDto, the view hook, the validation
        /// relay and all the localized pick lists.
        /// </summary>
        private ChartEditViewModel() {
            // Default new instance
            ChartDto = new ChartDto();

            // Charts are taken only from a ChartEditView whose 2D chart exists. The Chart2D and
            // Chart3D setters then raise ActiveChart and the export guards, which enables the
            // image buttons.
            ViewAttached += (o, e) => {
                if (e.View is ChartEditView view && view.Chart != null) {
                    Chart2D = view.Chart;
                    Chart3D = view.Chart3D;
                }
            };

            // Initializations
            PropertyChanged += (o, args) => {
                // CanSave and CanSaveClose depend on IsValid, so a change in validation must
                // re-raise them for their bindings to update.
                if (args.PropertyName == nameof(IsValid)) {
                    OnPropertyChanged(nameof(CanSave));
                    OnPropertyChanged(nameof(CanSaveClose));
                }
            };

            // Each enum name doubles as its localization key. Because the list is sorted by
            // display text, the order follows the current language and not the enum.
            AllSeriesTypes = new List<ListBoxTextItem<ChartSeriesSetup.SeriesType>> {
                new() { Value = ChartSeriesSetup.SeriesType.Area, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Area)) },
                new() { Value = ChartSeriesSetup.SeriesType.Bar, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Bar)) },
                new() { Value = ChartSeriesSetup.SeriesType.Column, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Column)) },
                new() { Value = ChartSeriesSetup.SeriesType.Line, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Line)) },
                new() { Value = ChartSeriesSetup.SeriesType.Scatter, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Scatter)) },
                new() { Value = ChartSeriesSetup.SeriesType.SplineArea, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.SplineArea)) },
                new() { Value = ChartSeriesSetup.SeriesType.Spline, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Spline)) },
                new() { Value = ChartSeriesSetup.SeriesType.StepLine, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.StepLine)) },
                new() { Value = ChartSeriesSetup.SeriesType.Doughnut, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Doughnut)) },
                new() { Value = ChartSeriesSetup.SeriesType.Funnel, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Funnel)) },
                new() { Value = ChartSeriesSetup.SeriesType.Pie, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Pie)) },
                new() { Value = ChartSeriesSetup.SeriesType.SemiPie, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.SemiPie)) },
                new() { Value = ChartSeriesSetup.SeriesType.SemiDoughnut, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.SemiDoughnut)) },
                new() { Value = ChartSeriesSetup.SeriesType.Pyramid, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SeriesType.Pyramid)) },
            };
            // The natural comparer orders the items by their localized Text, so any digits inside
            // names sort by numeric value.
            AllSeriesTypes.Sort(new NaturalComparer<ListBoxTextItem<ChartSeriesSetup.SeriesType>>(x => x.Text));

            // Choices for ordering series data, by primary or secondary axis and in either
            // direction.
            SortingItems = new ObservableCollection<ListBoxTextItem<ChartSeriesSetup.SortingItem>> {
                new() { Value = ChartSeriesSetup.SortingItem.PrimaryAxis, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SortingItem.PrimaryAxis)) },
                new() { Value = ChartSeriesSetup.SortingItem.SecondaryAxis, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SortingItem.SecondaryAxis)) }
            };

            SortingDirections = new ObservableCollection<ListBoxTextItem<ChartSeriesSetup.SortingDirection>> {
                new() { Value = ChartSeriesSetup.SortingDirection.Ascending, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SortingDirection.Ascending)) },
                new() { Value = ChartSeriesSetup.SortingDirection.Descending, Text = LocalizationHelper.GetLocalized(nameof(ChartSeriesSetup.SortingDirection.Descending)) },
            };

            LabelPositions = new ObservableCollection<ListBoxTextItem<AxisElementPosition>> {
                new() { Value = AxisElementPosition.Inside, Text = LocalizationHelper.GetLocalized(nameof(AxisElementPosition.Inside)) },
                new() { Value = AxisElementPosition.Outside, Text = LocalizationHelper.GetLocalized(nameof(AxisElementPosition.Outside)) },
            };

            // Choices for showing lookup table values as code, description or both. A change of
            // the chart's format triggers a data reload in Init's handler.
            LookuptableFormats = new ObservableCollection<ListBoxTextItem<LookuptableFormat>> {
                new() { Value = LookuptableFormat.Code, Text = LocalizationHelper.GetLocalized(nameof(LookuptableFormat.Code)) },
                new() { Value = LookuptableFormat.Description, Text = LocalizationHelper.GetLocalized(nameof(LookuptableFormat.Description)) },
                new() { Value = LookuptableFormat.Both, Text = LocalizationHelper.GetLocalized(nameof(LookuptableFormat.Both)) },
            };

            // The built-in palettes are localized by keys without the "Sf" prefix, and the rest by
            // their enum name. Custom is the only palette whose colour list ColorAdd, ColorEdit
            // and ColorAddRandom change.
            var list = new List<ListBoxTextItem<ColorTheme>> {
                new() { Value = ColorTheme.SfAutumnBrights, Text = LocalizationHelper.GetLocalized("AutumnBrights") },
                new() { Value = ColorTheme.SfBlueChrome, Text = LocalizationHelper.GetLocalized("BlueChrome") },
                new() { Value = ColorTheme.SfElite, Text = LocalizationHelper.GetLocalized("Elite") },
                new() { Value = ColorTheme.SfFloraHues, Text = LocalizationHelper.GetLocalized("FloraHues") },
                new() { Value = ColorTheme.SfGreenChrome, Text = LocalizationHelper.GetLocalized("GreenChrome") },
                new() { Value = ColorTheme.SfLightCandy, Text = LocalizationHelper.GetLocalized("LightCandy") },
                new() { Value = ColorTheme.SfMetro, Text = LocalizationHelper.GetLocalized("Metro") },
                new() { Value = ColorTheme.SfPineapple, Text = LocalizationHelper.GetLocalized("Pineapple") },
                new() { Value = ColorTheme.SfPurpleChrome, Text = LocalizationHelper.GetLocalized("PurpleChrome") },
                new() { Value = ColorTheme.SfRedChrome, Text = LocalizationHelper.GetLocalized("RedChrome") },
                new() { Value = ColorTheme.SfSandyBeach, Text = LocalizationHelper.GetLocalized("SandyBeach") },
                new() { Value = ColorTheme.SfTomotoSpectrum, Text = LocalizationHelper.GetLocalized("TomotoSpectrum") },
                new() { Value = ColorTheme.Custom, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Custom)) },
                new() { Value = ColorTheme.Rainbow, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Rainbow)) },
                new() { Value = ColorTheme.Sahara, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Sahara)) },
                new() { Value = ColorTheme.BrownBlue, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.BrownBlue)) },
                new() { Value = ColorTheme.Scheme20, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Scheme20)) },
                new() { Value = ColorTheme.Lagoon, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Lagoon)) },
                new() { Value = ColorTheme.Brazil, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Brazil)) },
                new() { Value = ColorTheme.DarkSide, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.DarkSide)) },
                new() { Value = ColorTheme.Jungle, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Jungle)) },
                new() { Value = ColorTheme.Africa, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Africa)) },
                new() { Value = ColorTheme.Primary, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.Primary)) },
                new() { Value = ColorTheme.BlueRed, Text = LocalizationHelper.GetLocalized(nameof(ColorTheme.BlueRed)) },
            };
            // Sorted by localized text before being wrapped, because SeriesPalettes is exposed
            // read-only.
            list.Sort(new NaturalComparer<ListBoxTextItem<ColorTheme>>(x => x.Text));
            SeriesPalettes = new ObservableCollection<ListBoxTextItem<ColorTheme>>(list);
        }

        /// <summary>
        /// Inventory-mode constructor. The Project scope is always offered, and the Levels,
        /// Selected and Filtered scopes only when their inputs hold data.
        /// </summary>
        public ChartEditViewModel(IDatabase database, ProjectDto project, List<Guid> levels, Dictionary<string, List<Guid>> selectedData, Filter filter, Dictionary<string, List<Guid>> filteredData) : this() {
            Database = database;
            _new = true;
            _project = project;
            _levels = levels;
            _selectedData = selectedData;
            _filter = filter;
            _filteredData = filteredData;

            // Data options
            DataOptions = new ObservableCollection<ListBoxTextItem<ExportOptions>> {
                new() { Value = ExportOptions.Project, Text = LocalizationHelper.GetLocalized("ChartProject"), ToolTip = LocalizationHelper.GetLocalized("ChartToolTip.Project") },
            };
            // A null or empty level list offers no Levels scope.
            if (_levels != null && _levels.Count > 0) {
                DataOptions.Add(new ListBoxTextItem<ExportOptions> { Value = ExportOptions.Levels, Text = LocalizationHelper.GetLocalized("ChartLevels"), ToolTip = LocalizationHelper.GetLocalized("ChartToolTip.Levels") });
            }
            if (_selectedData != null && _selectedData.Count > 0) {
                DataOptions.Add(new ListBoxTextItem<ExportOptions> { Value = ExportOptions.Selected, Text = LocalizationHelper.GetLocalized("ChartSelected"), ToolTip = LocalizationHelper.GetLocalized("ChartToolTip.Selected") });
            }
            // The property pattern is false for a null filter. Because && binds tighter than ||,
            // the test reads: filter set, or filteredData non-null and non-empty.
            if (_filter is { IsFilterSet: true } || _filteredData != null && _filteredData.Count > 0) {
                var item = new ListBoxTextItem<ExportOptions> { Value = ExportOptions.Filtered, Text = LocalizationHelper.GetLocalized("ChartFiltered"), ToolTip = LocalizationHelper.GetLocalized("ChartToolTip.Filtered") };
                DataOptions.Add(item);
            }
            // Defaults to Project, the first entry. This runs before the reload handler below is
            // attached, so no load starts here; Init performs the first load.
            SelectedDataOption = DataOptions.FirstOrDefault();

            // The axis items must exist before Init hands them to the deserialized series.
            InitChartDataItems();

            // After init chart data items
            PropertyChanged += async (o, args) => {
                if (args.PropertyName == nameof(SelectedDataOption)) {
                    await LoadData();
                }
            };
        }

        /// <summary>
        /// Edit constructor. It chains to the inventory constructor and then replaces ChartDto with
        /// the stored chart, whose Guid Init uses to reload the row.
        /// </summary>
        public ChartEditViewModel(IDatabase database, ProjectDto project, ChartDto chart, bool copy, List<Guid> levels, Dictionary<string, List<Guid>> selectedData, Filter filter, Dictionary<string, List<Guid>> filteredData) : this(database, project, levels, selectedData, filter, filteredData) {
            ChartDto = chart;
            _new = false;
            _copy = copy;
        }

        /// <summary>
        /// Query-mode constructor. It does not call InitChartDataItems, so DataOptions stays null
        /// and the axis items come straight from the result table.
        /// </summary>
        public ChartEditViewModel(QueryDto query, DataTable data) : this() {
            Query = query;
            QueryResultData = data;

            // Each result column becomes one primary axis item named after the column.
            foreach (DataColumn column in data.Columns) {
                PrimaryAxisItems.Add(new DataItem(column.ColumnName));
            }

            // The only secondary measure in query mode, a row count identified by "RowsCount".
            SecondaryAxisItems.Add(new DataItem("RowsCount", LocalizationHelper.GetLocalized("RowsCount")));
        }

        public bool IsQueryChart => Query != null;

        /// <summary>
        /// The setter is private. Init replaces the record when copying a chart.
        /// </summary>
        public ChartDto ChartDto {
            get => _chartDto;
            private set {
                if (Equals(_chartDto, value)) {
                    return;
                }
                _chartDto = value;
                OnPropertyChanged(nameof(ChartDto));
            }
        }

        /// <summary>
        /// ActiveChart and both export guards depend on this control, so they are raised together
        /// with it.
        /// </summary>
        public SfChart Chart2D {
            get => _chart2D;
            private set {
                if (Equals(_chart2D, value)) {
                    return;
                }
                _chart2D = value;
                OnPropertyChanged(nameof(ActiveChart));
                OnPropertyChanged(nameof(CanSaveImage));
                OnPropertyChanged(nameof(CanCopyToClipboard));
                OnPropertyChanged(nameof(Chart2D));
            }
        }

        public SfChart3D Chart3D {
            get => _chart3D;
            private set {
                if (Equals(_chart3D, value)) {
                    return;
                }
                _chart3D = value;
                OnPropertyChanged(nameof(ActiveChart));
                OnPropertyChanged(nameof(CanSaveImage));
                OnPropertyChanged(nameof(CanCopyToClipboard));
                OnPropertyChanged(nameof(Chart3D));
            }
        }

        /// <summary>
        /// Picks the control that matches the current view mode. It is null until the view
        /// attaches.
        /// </summary>
        public ChartBase ActiveChart => Is3DVisible ? Chart3D : Chart2D;

        /// <summary>
        /// Init sets Name from the query or stored chart and then calls Validate, and CanSave
        /// requires IsValid.
        /// </summary>
        [RequiredLocalized]
        public string Name {
            get => _name;
            set {
                // Ordinal comparison, so a change that only alters letter case still raises a
                // notification.
                if (string.Equals(_name, value, StringComparison.Ordinal)) {
                    return;
                }
                _name = value;
                OnPropertyChanged();
            }
        }

        public string Description {
            get => _description;
            set {
                if (string.Equals(_description, value, StringComparison.Ordinal)) {
                    return;
                }
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// If options group is expanded.
        /// </summary>
        public bool OptionsExpanded {
            get => _optionsExpanded;
            set {
                if (_optionsExpanded == value) {
                    return;
                }
                _optionsExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// If series group is expanded.
        /// </summary>
        public bool SeriesExpanded {
            get => _seriesExpanded;
            set {
                if (_seriesExpanded == value) {
                    return;
                }
                _seriesExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null in query mode, because only the inventory constructor fills it.
        /// </summary>
        public ObservableCollection<ListBoxTextItem<ExportOptions>> DataOptions {
            get => _dataOptions;
            set {
                if (Equals(DataOptions, value)) {
                    return;
                }
                _dataOptions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Its Value selects the data scope passed to DataExport. In inventory mode a change
        /// triggers a reload of all series.
        /// </summary>
        public ListBoxTextItem<ExportOptions> SelectedDataOption {
            get => _selectedDataOption;
            set {
                if (Equals(SelectedDataOption, value)) {
                    return;
                }
                _selectedDataOption = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set once, by Init. The setter raises every property derived from it: zoom toolbar,
        /// series label, add guard and save guards.
        /// </summary>
        public ChartSetup ChartSetup {
            get => _chartSetup;
            private set {
                if (Equals(_chartSetup, value)) {
                    return;
                }
                _chartSetup = value;
                OnPropertyChanged(nameof(ShowZoomingToolbar));
                OnPropertyChanged(nameof(SeriesLabel));
                OnPropertyChanged(nameof(CanAddSeries));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanSaveClose));
                OnPropertyChanged(nameof(ChartSetup));
            }
        }

        /// <summary>
        /// FilterSeriesTypes replaces the whole collection, so the reference comparison always sees
        /// a new value and raises the change.
        /// </summary>
        public ObservableCollection<ListBoxTextItem<ChartSeriesSetup.SeriesType>> SeriesTypes {
            get => _seriesTypes;
            private set {
                if (Equals(SeriesTypes, value)) {
                    return;
                }
                _seriesTypes = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// False while an image is being rendered, and also while no ChartSetup exists yet.
        /// </summary>
        public bool ShowZoomingToolbar => !DisableZoomingToolbar && (ChartSetup?.EnableZoomingToolbar ?? false);

        /// <summary>
        /// For three series this reads the localized word for Series followed by " (3)". A missing
        /// setup or series list counts as 0. AddSeries and RemoveSeries raise this property
        /// themselves.
        /// </summary>
        public string SeriesLabel => LocalizationHelper.GetLocalized(nameof(ChartSetup.Series)) + " (" + (ChartSetup?.SeriesSetup?.Count ?? 0) + ")";

        public ObservableCollection<ListBoxTextItem<ChartSeriesSetup.SortingItem>> SortingItems { get; }

        public ObservableCollection<ListBoxTextItem<ChartSeriesSetup.SortingDirection>> SortingDirections { get; }

        public ObservableCollection<ListBoxTextItem<AxisElementPosition>> LabelPositions { get; }

        public ObservableCollection<ListBoxTextItem<LookuptableFormat>> LookuptableFormats { get; }

        public ObservableCollection<ListBoxTextItem<ColorTheme>> SeriesPalettes { get; }

        /// <summary>
        /// Set only by SetChartVisibility, always as the opposite of Is3DVisible once a ChartSetup
        /// exists.
        /// </summary>
        public bool Is2DVisible {
            get => _is2DVisible;
            private set {
                if (_is2DVisible == value) {
                    return;
                }
                _is2DVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises ActiveChart and the export guards, because the active chart switches between
        /// the 2D and 3D controls.
        /// </summary>
        public bool Is3DVisible {
            get => _is3DVisible;
            private set {
                if (_is3DVisible == value) {
                    return;
                }
                _is3DVisible = value;
                OnPropertyChanged(nameof(ActiveChart));
                OnPropertyChanged(nameof(CanSaveImage));
                OnPropertyChanged(nameof(CanCopyToClipboard));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Becomes true after the first successful save in either mode. From then on DoSave updates
        /// the existing row instead of inserting another.
        /// </summary>
        public bool Saved {
            get => _saved;
            private set {
                if (_saved == value) {
                    return;
                }
                _saved = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private switch that hides the zoom toolbar during rendering without touching
        /// ChartSetup.EnableZoomingToolbar.
        /// </summary>
        private bool DisableZoomingToolbar {
            get => _disableZoomingToolbar;
            set {
                if (_disableZoomingToolbar == value) {
                    return;
                }
                _disableZoomingToolbar = value;
                OnPropertyChanged(nameof(ShowZoomingToolbar));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Save image into the file
        /// </summary>
        public async void SaveImage() {
            // The guard is checked again because the method can also be invoked directly. What is
            // rendered is the view's ChartGridWrapper, not the ActiveChart control itself.
            try {
                if (CanSaveImage) {
                    var sfd = new SaveFileDialog {
                        Filter = "PNG (*.png)|*.png|JPEG (*.jpg, *.jpeg)|*.jpg;*.jpeg|Bitmap (*.bmp)|*.bmp|GIF (*.gif)|*.gif|TIFF (*.tif)|*.tif",
                        FileName = "Chart.png",
                    };
                    if (sfd.ShowDialog() == true) {
                        // Set before rendering so that ShowZoomingToolbar is false while the image
                        // is produced.
                        DisableZoomingToolbar = true;
                        if (_window is ChartEditView view) {
                            view.ChartGridWrapper.SaveAsImage(sfd.FileName);
                            // The flag is still set while this dialog is open, because the finally
                            // block runs only after the await returns.
                            await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", sfd.FileName));
                        }
                    }
                }
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            } finally {
                // Runs on success, on cancel and on failure, so the toolbar always comes back.
                DisableZoomingToolbar = false;
            }
        }

        public bool CanSaveImage => ActiveChart != null;

        /// <summary>
        /// Copy picure into the clipboard.
        /// </summary>
        public async void CopyToClipboard() {
            // Renders the chart grid as PNG into memory, loads it back as a bitmap and places that
            // on the clipboard.
            try {
                if (CanCopyToClipboard) {
                    if (_window is ChartEditView view) {
                        // The stream is disposed at the end of this block, after the bitmap has
                        // read it.
                        using var stream = new MemoryStream();
                        DisableZoomingToolbar = true;
                        view.ChartGridWrapper.SaveAsImage(stream, new PngBitmapEncoder());
                        stream.Position = 0;

                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        // OnLoad reads all the pixels during EndInit, so the bitmap stays usable
                        // after the stream is disposed.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = stream;
                        bitmapImage.EndInit();

                        System.Windows.Clipboard.SetImage(bitmapImage);
                    }
                }
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            } finally {
                DisableZoomingToolbar = false;
            }
        }

        public bool CanCopyToClipboard => ActiveChart != null;

        /// <summary>
        /// Add new series.
        /// </summary>
        public async void AddSeries() {
            // Does nothing before Init has created a ChartSetup.
            try {
                if (CanAddSeries) {
                    // The new series receives the primary axis items so it can offer columns.
                    var series = ChartSetup.AddSeries();
                    series.SetPrimaryAxisItems(PrimaryAxisItems);
                    SeriesExpanded = true;

                    // A single secondary measure is preselected. That is always the case in query
                    // mode; in inventory mode there are two, and the user must choose one.
                    if (SecondaryAxisItems.Count == 1) {
                        series.SecondaryAxisItem = SecondaryAxisItems.First().Id;
                    }

                    // The series count changed, so the label is refreshed.
                    OnPropertyChanged(nameof(SeriesLabel));
                }
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanAddSeries => ChartSetup != null;

        /// <summary>
        /// Remove chart series.
        /// </summary>
        /// <param name="chartSeriesSetup"></param>
        public async void RemoveSeries(ChartSeriesSetup chartSeriesSetup) {
            // Relies on Init having set ChartSetup. Any error is logged and shown, not thrown.
            try {
                ChartSetup.RemoveSeries(chartSeriesSetup);
                OnPropertyChanged(nameof(SeriesLabel));
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        // Add color into color list
        public async void ColorAdd(ChartSeriesSetup series) {
            // Only the Custom palette can be edited. The picked colour is appended and selected.
            // For example, with three colours the new one gets index 3.
            try {
                if (series.ColorsPalette == ColorTheme.Custom) {
                    var vm = new ColorDialogViewModel();
                    var pcr = await ShowDialog(vm);
                    if (pcr.Type == DialogResultType.Ok) {
                        series.ColorsList.Add(vm.Color);
                        series.ColorsSelectedColorIndex = series.ColorsList.Count - 1;
                    }
                }
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        // Edit selected color in a color picker
        public async void ColorEdit(ChartSeriesSetup series) {
            try {
                var selectedIndex = series.ColorsSelectedColorIndex;
                // An index of -1 or one past the end skips the edit. A cancelled dialog leaves the
                // colour unchanged.
                if (series.ColorsPalette == ColorTheme.Custom && selectedIndex >= 0 && series.ColorsList.Count > selectedIndex) {
                    var vm = new ColorDialogViewModel {
                        Color = series.ColorsList[selectedIndex]
                    };
                    var pcr = await ShowDialog(vm);
                    if (pcr.Type == DialogResultType.Ok) {
                        series.ColorsList[selectedIndex] = vm.Color;
                    }

                    series.ColorsSelectedColorIndex = selectedIndex; // Just to fire the SelectedIndexChanged event
                }
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        // Add random generated color
        public async void ColorAddRandom(ChartSeriesSetup series) {
            try {
                // Same as ColorAdd, except the colour comes from RandomHelper and no dialog is
                // shown.
                if (series.ColorsPalette == ColorTheme.Custom) {
                    var randomColor = RandomHelper.RandomColor();
                    series.ColorsList.Add(randomColor);
                    series.ColorsSelectedColorIndex = series.ColorsList.Count - 1;
                }
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Save new data to the database.
        /// </summary>
        public async void Save() {
            // Caliburn.Micro binds actions by method name and uses the CanSave property as this
            // action's guard.
            await DoSave();
        }

        /// <summary>
        /// Both the window's own validation, which covers Name, and the chart setup's validation
        /// must pass.
        /// </summary>
        public bool CanSave => IsValid && (ChartSetup?.IsValid ?? false);

        /// <summary>
        /// Save new data to the database and close dialog after
        /// </summary>
        public async void SaveClose() {
            await DoSave(true);
        }

        public bool CanSaveClose => CanSave;

        /// <summary>
        /// The guard is checked again because the action can run without the button. Any failure is
        /// logged and shown, and the dialog stays open.
        /// </summary>
        private async Task DoSave(bool close = false) {
            try {
                if (CanSave) {
                    if (IsQueryChart) {
                        // Query mode only writes the serialized setup into the query object;
                        // nothing is written to the database here.
                        Query.Chart = ChartSetup.Serialize();
                    } else {
                        var pc = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData"));
                        try {
                        using (var repo = Database.GetRepository()) {
                            // Copies this view model's values onto the record before the project
                            // and the serialized setup are added.
                            this.MapTo(ChartDto);

                            ChartDto.ProjectGuid = _project.Guid;
                            ChartDto.ChartData = ChartSetup.Serialize();
                            Data.Models.Chart chart;
                            // A new chart is inserted once. After that, Saved sends later saves
                            // down the update path, which loads the row by ChartDto.Guid.
                            if (_new && !Saved) {
                                // The author is recorded only when the row is inserted.
                                ChartDto.Author = Settings.Inspector;

                                chart = new Data.Models.Chart();
                                repo.Insert(chart);
                            } else {
                                chart = await repo.GetAsync<Data.Models.Chart>(ChartDto.Guid);
                            }

                            // The record is mapped onto the tracked entity, new or loaded, before
                            // the repository saves the changes.
                            ChartDto.MapToModelObject(chart);
                            await repo.SaveAsync();
                        }
                        } finally {
                            pc.CloseDialog();
                        }
                    }

                    // Set in both modes.
                    Saved = true;

                    // Close runs only after a successful save, because an exception jumps straight
                    // to the catch block.
                    if (close) {
                        Close();
                    }
                }
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Close dialog without saving.
        /// </summary>
        public void CloseDialog() {
            Close();
        }

        /// <summary>
        /// Initialize chart.
        /// </summary>
        public async void Init() {
            // Every branch produces a ChartSetup in implicitChart before it is assigned and wired
            // up, so the order below matters.
            try {
                ChartSetup implicitChart;
                if (IsQueryChart) {
                    // A query without a name gets a localized default, which is used for both Name
                    // and the window Title.
                    if (string.IsNullOrEmpty(Query.Name)) {
                        Name = Title = LocalizationHelper.GetLocalized("QueryChart");
                    } else {
                        Name = Title = Query.Name;
                    }
                
                    // Even an empty stored chart is deserialized here. The check below only
                    // decides whether to open the options group for it.
                    implicitChart = ChartSetup.Deserialize(Query.Chart);
                    implicitChart.SeriesSetup.ForEach(x => {
                        x.SetPrimaryAxisItems(PrimaryAxisItems);
                    });
                
                    if (string.IsNullOrEmpty(Query.Chart)) {
                        OptionsExpanded = true;
                    }
                } else if (_new) {
                    Title = LocalizationHelper.GetLocalized("NewChartTitle");
                    OptionsExpanded = true;
                    implicitChart = new ChartSetup();
                } else {
                    // Reloads the stored row by Guid into ChartDto, then maps the record onto this
                    // view model, which fills Name and Description.
                    using (var repo = Database.GetRepository()) {
                        var chart = await repo.GetAsync<Data.Models.Chart>(ChartDto.Guid);
                        ChartDto.UpdateModel(chart);
                    }

                    ChartDto.MapTo(this);

                    implicitChart = ChartSetup.Deserialize(ChartDto.ChartData);
                    implicitChart.SeriesSetup.ForEach(x => {
                        x.SetPrimaryAxisItems(PrimaryAxisItems);
                    });

                    // A copy keeps the deserialized series and options, but clears Name and gets a
                    // fresh record and _new, so saving inserts a new row.
                    if (_copy) {
                        Title = LocalizationHelper.GetLocalized("CopyChartTitle");
                        Name = null;
                        ChartDto = new ChartDto();
                        _new = true;

                        OptionsExpanded = true;
                    } else {
                        Title = ChartDto.Name;
                    }
                }

                // Assigned before subscribing. The setter raises the derived save, label and
                // toolbar properties.
                ChartSetup = implicitChart;

                // Routes each ChartSetup change to the view model state or chart control that
                // depends on it.
                ChartSetup.PropertyChanged += async (o, e) => {
                    if (e.PropertyName == nameof(ChartSetup.IsValid)) {
                        OnPropertyChanged(nameof(CanSave));
                        OnPropertyChanged(nameof(CanSaveClose));
                    } else if (e.PropertyName == nameof(ChartSetup.EnableZoomingToolbar)) {
                        OnPropertyChanged(nameof(ShowZoomingToolbar));
                    } else if (e.PropertyName == nameof(ChartSetup.TrackBallActive)) {
                        SetTrackBall();
                    } else if (e.PropertyName == nameof(ChartSetup.EnableCrossHair)) {
                        SetCrossHair();
                    } else if (e.PropertyName == nameof(ChartSetup.Is3D)) {
                        // Switching between 2D and 3D shows the other control, reduces or restores
                        // the series types, and marks every series' data as not loaded.
                        SetChartVisibility();
                        ResetChartSeriesData();
                    } else if (e.PropertyName == nameof(ChartSetup.PrimaryAxisTitleFontSize) || e.PropertyName == nameof(ChartSetup.PrimaryAxisLabelFontSize)) {
                        // Force control redraw
                        var value = ChartSetup.PrimaryAxisTitle;
                        ChartSetup.PrimaryAxisTitle = null;
                        ChartSetup.PrimaryAxisTitle = value;
                    } else if (e.PropertyName == nameof(ChartSetup.SecondaryAxisTitleFontSize) || e.PropertyName == nameof(ChartSetup.SecondaryAxisLabelFontSize)) {
                        // Force control redraw
                        var value = ChartSetup.SecondaryAxisTitle;
                        ChartSetup.SecondaryAxisTitle = null;
                        ChartSetup.SecondaryAxisTitle = value;
                    } else if (e.PropertyName == nameof(ChartSetup.Series)) {
                        // The 2D legend is first cleared, then after 50 ms bound to the sole
                        // series, but only if there is exactly one series and it is a column, bar
                        // or scatter series. Two series of any kind, or one line series, leave the
                        // legend's Series null.
                        if (Chart2D != null && Chart2D.Legend is ChartLegend chartLegend2D) {
                            // Force legend repaint
                            chartLegend2D.Series = null;
                            await Task.Delay(50);

                            if (ChartSetup.Series is { Count: 1 } 
                                && ChartSetup.Series.First() is { } series
                                && (series is ColumnSeries || series is BarSeries || series is ScatterSeries)) {
                                chartLegend2D.Series = series;
                            } else {
                                chartLegend2D.Series = null;
                            }
                        }
                    } else if (e.PropertyName == nameof(ChartSetup.Series3D)) {
                        // Same handling for the 3D legend, using the 3D column, bar and scatter
                        // series types.
                        if (Chart3D != null && Chart3D.Legend is ChartLegend chartLegend3D) {
                            // Force legend repaint
                            chartLegend3D.Series = null;
                            await Task.Delay(50);

                            if (ChartSetup.Series3D is { Count: 1 }
                                && ChartSetup.Series3D.First() is { } series
                                && (series is ColumnSeries3D || series is BarSeries3D || series is ScatterSeries3D)) {
                                chartLegend3D.Series = series;
                            } else {
                                chartLegend3D.Series = null;
                            }
                        }
                    } else if (e.PropertyName == nameof(ChartSetup.PrimaryAxisLookuptableFormat) || e.PropertyName == nameof(ChartSetup.LegendLookuptableFormat)) {
                        // The lookup format changes how the data itself is built, so all series
                        // are reloaded.
                        await LoadData();
                    }
                };

                // Loads data only for the series named in the request, not for the whole chart.
                ChartSetup.DataRequested += async e => {
                    await LoadData(e);
                };

                // Before the view attaches, Chart2D is null and SetTrackBall and SetCrossHair do
                // nothing. Validate runs last, so CanSave reflects the Name set above.
                SetChartVisibility();
                SetTrackBall();
                SetCrossHair();
                await LoadData();
                Validate();

                // Need to be called after chart creation
                if (Chart3D != null) {
                    // The binding source is this ChartSetup instance, so the 3D legend follows
                    // later changes to LegendPosition and LegendOrientation.
                    var bindingDock = new Binding { Source = ChartSetup, Path = new PropertyPath(nameof(ChartSetup.LegendPosition)) };
                    BindingOperations.SetBinding(Chart3D.Legend as ChartLegend, ChartLegend.DockPositionProperty, bindingDock);

                    var bindingOrientation = new Binding { Source = ChartSetup, Path = new PropertyPath(nameof(ChartSetup.LegendOrientation)) };
                    BindingOperations.SetBinding(Chart3D.Legend as ChartLegend, ChartLegend.OrientationProperty, bindingOrientation);
                }
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Initialize chart items
        /// </summary>
        private void InitChartDataItems() {
            // Collects every column group of the project into one flat list sorted by table, then
            // turns each usable column into a primary axis item.
            var columns = TableViewModel.GetColumnGroups(_project, null).SelectMany(x => x.Items).OrderBy(x => x.DatabaseTable).ToList();

            // Make whole project always available for every graph
            var projectItems = new List<TableColumn.Tables> { TableColumn.Tables.Project };
            
            // Avoid double filling of those items (when selected Data type is Treework for example)
            var alwaysAvailableItems = new List<(TableColumn.Tables table, string column)> {
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemDto.Guid)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemDto.LevelGuid)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemDto.Number)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemDto.Tag)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemDto.Comments)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemTableDto.GpsHeight)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemTableDto.GpsLatitude)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemTableDto.GpsLongitude)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemTableDto.GroupGeometry)),
                (TableColumn.Tables.InventoryItem, nameof(InventoryItemTableDto.OwnerGuid)),
                (TableColumn.Tables.TreeWork, nameof(WorkTableDto.Guid)),
                (TableColumn.Tables.TreeWork, nameof(WorkTableDto.InventoryItemGuid)),
                (TableColumn.Tables.TreeWork, nameof(WorkTableDto.Comments)),
                (TableColumn.Tables.TreeWork, nameof(WorkTableDto.Cost)),
                (TableColumn.Tables.TreeWork, nameof(WorkTableDto.Account)),
                (TableColumn.Tables.TreeWork, nameof(WorkTableDto.TimeRequirements)),
                (TableColumn.Tables.TreeWork, nameof(WorkTableDto.Repetition)),
                (TableColumn.Tables.TreeWork, nameof(WorkTableDto.GeoTags)),
                (TableColumn.Tables.Pathogen, nameof(PathogenTableDto.Guid)),
                (TableColumn.Tables.Pathogen, nameof(PathogenTableDto.InventoryItemGuid)),
                (TableColumn.Tables.Pathogen, nameof(PathogenTableDto.Quantity)),
                (TableColumn.Tables.GroupPlantSpecies, nameof(GroupPlantSpeciesTableDto.Guid)),
                (TableColumn.Tables.GroupPlantSpecies, nameof(GroupPlantSpeciesTableDto.InventoryItemGuid)),
                (TableColumn.Tables.GroupPlantSpecies, nameof(GroupPlantSpeciesTableDto.Count)),
            };
            // Compared with column.Id, which has the form table name, underscore, column, for
            // example "TreeWork_TechnologyCode".
            var columnsToSkip = new List<string> {
                TableColumn.Tables.TreeWork + "_TechnologyLongDescription",
                TableColumn.Tables.TreeWork + "_TechnologyShortDescription",
                TableColumn.Tables.TreeWork + "_TechnologyCode",
            };
            
            foreach (TableColumn column in columns) {
                // The tuple check uses value equality on the table and column name pair.
                if (projectItems.Contains(column.DatabaseTable) || columnsToSkip.Contains(column.Id) || alwaysAvailableItems.Contains((column.DatabaseTable, column.DatabaseColumnName))) {
                    continue;
                }
                
                // A Level column is kept only if its ValueName ends with "Name".
                if (column.DatabaseTable == TableColumn.Tables.Level && !column.ValueName.EndsWith(nameof(LevelDto.Name))) {
                    // Only Level name will be available in chart, rest must be covered in filters for example
                    continue;
                }
                
                // Adds a table prefix to the title. For example, a Udf column titled "Height"
                // becomes the localized word for Udf followed by ": Height". Inventory item
                // columns keep their plain title.
                var title = column.Title;
                switch (column.DatabaseTable) {
                    case TableColumn.Tables.Level:
                        title = LocalizationHelper.GetLocalized(nameof(TableColumn.Tables.Level)) + ": " + title;
                        break;
                    case TableColumn.Tables.Udf:
                        title = LocalizationHelper.GetLocalized(nameof(TableColumn.Tables.Udf)) + ": " + title;
                        break;
                    case TableColumn.Tables.TreeWork:
                        title = LocalizationHelper.GetLocalized(nameof(TableColumn.Tables.TreeWork)) + ": " + title;
                        break;
                    case TableColumn.Tables.Pathogen:
                        title = LocalizationHelper.GetLocalized(nameof(TableColumn.Tables.Pathogen)) + ": " + title;
                        break;
                    case TableColumn.Tables.GroupPlantSpecies:
                        title = LocalizationHelper.GetLocalized("Group") + ": " + title;
                        break;
                }
                
                PrimaryAxisItems.Add(new DataItem(column.DatabaseTable, column.DatabaseColumnName, title, column));
            }

            // Counts are keyed on the Guid columns, and their labels come from keys such as
            // "InventoryItemCount" and "TreeWorkCount".
            SecondaryAxisItems.Add(new DataItem(TableColumn.Tables.InventoryItem, nameof(InventoryItemDto.Guid), LocalizationHelper.GetLocalized(TableColumn.Tables.InventoryItem + "Count")));
            SecondaryAxisItems.Add(new DataItem(TableColumn.Tables.TreeWork, nameof(WorkTableDto.Guid), LocalizationHelper.GetLocalized(TableColumn.Tables.TreeWork + "Count")));
        }

        private async Task LoadData() {
            // Reloads every series of the current setup, so ChartSetup must already exist.
            await LoadData(ChartSetup.SeriesSetup.ToArray());
        }

        /// <summary>
        /// Builds each series' table one after another on a thread pool task. Query mode works on
        /// the in-memory result table; inventory mode queries the database with the selected scope.
        /// An empty array does no work, but Loading is still raised and then reset.
        /// </summary>
        private async Task LoadData(params ChartSeriesSetup[] series) {
            try {
                Loading = true;
                await Task.Run(async () => {
                    foreach (var seriesItem in series) {
                        DataTable data;
                        if (IsQueryChart) {
                            data = DataExport.GetChartSeriesData(QueryResultData, seriesItem, PrimaryAxisItems, SecondaryAxisItems);
                        } else {
                            // SelectedDataOption is never null here in inventory mode, because the
                            // constructor selects Project.
                            data = await DataExport.GetChartSeriesData(Database, SelectedDataOption.Value, seriesItem, PrimaryAxisItems, SecondaryAxisItems, _project, _levels, _selectedData, _filter, _filteredData);
                        }

                        // Each series gets its own table; the first failure stops the loop, and
                        // the error dialog is shown.
                        seriesItem.SetData(data);
                    }
                });
            } catch (Exception e) {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            } finally {
                Loading = false;
            }
        }

        /// <summary>
        /// Affects only the 2D chart. Turning on adds one behaviour if none exists; turning off
        /// removes all trackball behaviours.
        /// </summary>
        private void SetTrackBall() {
            if (ChartSetup != null && Chart2D != null) {
                if (ChartSetup.TrackBallActive) {
                    if (Chart2D.Behaviors.OfType<ChartTrackBallBehavior>().IsEmpty()) {
                        Chart2D.Behaviors.Add(new ChartTrackBallBehavior());
                    }
                } else {
                    // The ToList snapshot lets Remove run without changing the sequence being
                    // enumerated.
                    foreach (var trackBall in Chart2D.Behaviors.OfType<ChartTrackBallBehavior>().ToList()) {
                        Chart2D.Behaviors.Remove(trackBall);
                    }
                }
            }
        }

        /// <summary>
        /// Same add-once and remove-all pattern as SetTrackBall, for the crosshair behaviour.
        /// </summary>
        private void SetCrossHair() {
            if (ChartSetup != null && Chart2D != null) {
                if (ChartSetup.EnableCrossHair) {
                    if (Chart2D.Behaviors.OfType<ChartCrossHairBehavior>().IsEmpty()) {
                        Chart2D.Behaviors.Add(new ChartCrossHairBehavior());
                    }
                } else {
                    foreach (var crossHair in Chart2D.Behaviors.OfType<ChartCrossHairBehavior>().ToList()) {
                        Chart2D.Behaviors.Remove(crossHair);
                    }
                }
            }
        }

        /// <summary>
        /// Without a ChartSetup both views are hidden. The series type list is refreshed afterwards
        /// in every case.
        /// </summary>
        private void SetChartVisibility() {
            if (ChartSetup != null) {
                if (ChartSetup.Is3D) {
                    Is2DVisible = false;
                    Is3DVisible = true;
                } else {
                    Is3DVisible = false;
                    Is2DVisible = true;
                }
            } else {
                Is2DVisible = false;
                Is3DVisible = false;
            }

            FilterSeriesTypes();
        }

        /// <summary>
        /// Remove those series types which cannot be visible in 3D chart projection.
        /// </summary>
        private void FilterSeriesTypes() {
            // With 14 types in AllSeriesTypes and 5 excluded in SERIES_NOT_IN_3D, the 3D list
            // holds 9 types.
            if (Is3DVisible) {
                SeriesTypes =
                    AllSeriesTypes.Where(x => !SERIES_NOT_IN_3D.Contains(x.Value))
                        .ToObservableCollection();
            } else {
                SeriesTypes = AllSeriesTypes.ToObservableCollection();
            }
        }

        /// <summary>
        /// Reset the data loaded flag for every chart series.
        /// </summary>
        private void ResetChartSeriesData() {
            // Does nothing before Init has set ChartSetup.
            if (ChartSetup != null) {
                ChartSetup.SeriesSetup.ForEach(x => {
                    x.ResetData();
                });
            }
        }

    }
}
