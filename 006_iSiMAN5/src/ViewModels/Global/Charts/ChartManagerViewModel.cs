/*
 * Backs the dialog's grid of chart definitions for one project. LoadCharts reads every Chart row
 * of the project into _allCharts as ChartDto objects on a worker thread. FilterCharts then narrows
 * that cached list by author and search text into the bound Charts collection and restores a
 * selection by guid. A PropertyChanged handler set up in the constructor re-runs FilterCharts
 * whenever Search or ShowOnlyMyCharts changes, unless _suspendFilter is set. The new, open, copy,
 * delete, import, export and update commands do their database or file work inside Task.Run behind
 * a progress dialog, reload the list, and log and show any exception in an error dialog.
 * _allCharts stays null until LoadCharts has run once, so Init must come before any filtering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Charts;
using iSiMAN5.App.Model.Dto;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.Global.Charts;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.ViewModels.Global.Charts
{
    /// <summary>
    /// Implements IViewAware so Caliburn.Micro passes in the ChartManagerView; the reference is
    /// kept so Dispose can dispose the view's ChartsGrid.
    /// </summary>
    class ChartManagerViewModel : DialogViewModelBase, IViewAware
    {
        /// <summary>
        /// Context handed in by the constructor and passed on unchanged to ChartEditViewModel; here
        /// only _project is read, and its Guid scopes loading, exporting and importing.
        /// </summary>
        private readonly ProjectDto               _project;
        private readonly List<Guid>               _levels;
        private readonly Dictionary<string, List<Guid>> _selectedData;
        private readonly Filter                   _filter;
        private readonly Dictionary<string, List<Guid>> _filteredData;

        /// <summary>
        /// Unfiltered cache of the project's charts, replaced on every LoadCharts; FilterCharts
        /// derives Charts from it without touching the database.
        /// </summary>
        private List<ChartDto> _allCharts;
        /// <summary>
        /// While true, the PropertyChanged handler skips refiltering, so New can clear Search
        /// without triggering a filter pass ahead of its reload.
        /// </summary>
        private bool           _suspendFilter;

        #region Bindable Properties

        private string _search;
        public string Search
        {
            get => this._search;
            set
            {
                // Ordinal comparison means only a real text change raises PropertyChanged and so
                // refilters; setting the same text again does nothing.
                if (string.Equals(this._search, value, StringComparison.Ordinal)) return;

                this._search = value;
                this.OnPropertyChanged();
            }
        }

        private bool _showOnlyMyCharts;
        public bool ShowOnlyMyCharts
        {
            get => this._showOnlyMyCharts;
            set
            {
                if (this._showOnlyMyCharts == value) return;

                this._showOnlyMyCharts = value;
                this.OnPropertyChanged();
            }
        }

        private ObservableCollection<ChartDto> _charts;
        public ObservableCollection<ChartDto> Charts
        {
            get => this._charts;
            set
            {
                // ObservableCollection does not override Equals, so this compares references and
                // only assigning a different instance raises PropertyChanged.
                if (Equals(this.Charts, value)) return;

                this._charts = value;
                this.OnPropertyChanged();
            }
        }

        protected ChartManagerView _view;

        /// <summary>
        /// Typed as object because it holds the grid's multi-selection; every reader casts the
        /// items to ChartDto.
        /// </summary>
        private ObservableCollection<object> _selectedCharts = new ObservableCollection<object>();
        public ObservableCollection<object> SelectedCharts
        {
            get => this._selectedCharts;
            set
            {
                if (Equals(this.SelectedCharts, value)) return;

                this._selectedCharts = value;
                // Replacing the whole collection bypasses CollectionChanged, so the Caliburn.Micro
                // guard properties are refreshed by hand here.
                this.OnPropertyChanged(nameof(this.CanOpen));
                this.OnPropertyChanged(nameof(this.CanCopy));
                this.OnPropertyChanged(nameof(this.CanDelete));
                this.OnPropertyChanged(nameof(this.CanExportSelected));
                this.OnPropertyChanged();
            }
        }
        #endregion

        public ChartManagerViewModel(IDatabase database, ProjectDto project, List<Guid> levels, Dictionary<string, List<Guid>> selectedData, Filter filter, Dictionary<string, List<Guid>> filteredData) :
            base(database)
        {
            // Sets the dialog's localized title from the "Charts" section.
            LocalizationHelper.Localize(this, "Charts", "Title");
            this._project      = project;
            this._levels       = levels;
            this._selectedData = selectedData;
            this._filter       = filter;
            this._filteredData = filteredData;

            // Filter registration
            this.PropertyChanged += (o, args) =>
            {
                // Only the two filter inputs trigger filtering; other notifications, such as the
                // Charts change raised by FilterCharts itself, are ignored, which prevents the
                // handler from feeding back into itself.
                if (args.PropertyName != nameof(this.Search) && args.PropertyName != nameof(this.ShowOnlyMyCharts)) return;
                if (this._suspendFilter) return;
                this.FilterCharts();
            };

            // FilterCharts clears and refills this collection, so every filter pass and every
            // selection change in the grid re-evaluates the Open, Delete, Copy and ExportSelected
            // button states.
            this.SelectedCharts.CollectionChanged += (o, e) =>
            {
                this.OnPropertyChanged(nameof(this.CanOpen));
                this.OnPropertyChanged(nameof(this.CanDelete));
                this.OnPropertyChanged(nameof(this.CanCopy));
                this.OnPropertyChanged(nameof(this.CanExportSelected));
            };
        }

        /// <summary>
        /// Opens the editor for a blank chart. After a save it reloads the list and selects the new
        /// chart by the guid the editor reports back.
        /// </summary>
        public async void New()
        {
            try
            {
                if (this.CanNew)
                {
                    using (var vm = new ChartEditViewModel(this.Database, this._project, this._levels,
                        this._selectedData,
                        this._filter, this._filteredData))
                    {
                        await vm.ShowDialogWindow();
                        if (vm.Saved)
                        {
                            // suppress filter
                            this._suspendFilter = true;
                            // The handler returns early because _suspendFilter is true, so
                            // clearing the search raises no filter pass of its own; LoadCharts
                            // then filters once and can select the new chart, which an old search
                            // text might otherwise have hidden.
                            this.Search         = null;
                            // load charts to grid
                            await this.LoadCharts(vm.ChartDto.Guid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
            finally
            {
                // Runs even when the dialog or the reload throws, so the flag never stays set and
                // filtering keeps reacting to later edits.
                this._suspendFilter = false;
            }
        }

        /// <summary>
        /// Always true, so New is never blocked by the selection.
        /// </summary>
        public bool CanNew => true;

        public async void Open()
        {
            if (this.CanOpen)
                await this.DoOpen(false);
        }

        /// <summary>
        /// Exactly one row is required because DoOpen edits only SelectedCharts.First(); Copy uses
        /// the same rule.
        /// </summary>
        public bool CanOpen => this.SelectedCharts.Count == 1;

        public async void Copy()
        {
            if (this.CanCopy)
                await this.DoOpen(true);
        }

        public bool CanCopy => this.SelectedCharts.Count == 1;

        /// <summary>
        /// Asks for confirmation, then deletes every selected chart in one repository save and
        /// reloads the list with no selection.
        /// </summary>
        public async void Delete()
        {
            try
            {
                if (this.CanDelete)
                {
                    string displayText;
                    // For example, one selected chart shows its name in the prompt, while three
                    // selected charts show the count "3".
                    if (this.SelectedCharts.Count == 1)
                        displayText = LocalizationHelper.GetLocalized("ChartPlusName",
                            this.SelectedCharts.Cast<ChartDto>().First().Name);
                    else
                        displayText = LocalizationHelper.GetLocalized("SelectedChartsPlusCount",
                            this.SelectedCharts.Count.ToString());

                    // Any answer other than Yes leaves the database untouched.
                    var result = await this.ShowDeleteDialog(displayText);
                    if (result.Type == DialogResultType.Yes)
                    {
                        var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                        try
                        {
                        using (var repo = this.GetRepository())
                        {
                            await Task.Run(async () =>
                            {
                                // The guids are copied into a plain list first so the Entity
                                // Framework query can test membership with Contains.
                                var selectedGuids = this.SelectedCharts.Cast<ChartDto>().Select(x => x.Guid).ToList();
                                var charts        = await repo.GetQueryable<Chart>().Where(x => selectedGuids.Contains(x.Guid)).ToListAsync();
                                foreach (var item in charts)
                                    repo.Delete(item);
                                // One SaveAsync commits all the deletions together after they have
                                // been queued.
                                await repo.SaveAsync();
                            });
                        }
                        }
                        finally
                        {
                            pd.CloseDialog();
                        }
                        // Reloads with no chart to select, since the selected rows no longer
                        // exist.
                        await this.LoadCharts();
                    }
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        public bool CanDelete => this.SelectedCharts.Count > 0;

        /// <summary>
        /// Exports every chart of the project from the database, regardless of the current search
        /// or author filter.
        /// </summary>
        public async void ExportAll()
        {
            await this.DoExport(false);
        }

        public async void ExportSelected()
        {
            if (this.CanExportSelected)
                await this.DoExport(true);
        }

        public bool CanExportSelected => this.SelectedCharts.Count > 0;

        /// <summary>
        /// Reads a chosen XML file and inserts every chart in it into the current project. Each
        /// imported chart always becomes a new row, even when a chart with the same name exists;
        /// only UpdateDefault matches existing charts by name.
        /// </summary>
        public async void Import()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = $"{LocalizationHelper.GetLocalized("XmlFile")}|*.xml"
                };
                if (dialog.ShowDialog() == true)
                {
                    // The progress dialog stays open while the file is read and saved on a worker
                    // thread.
                    var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData"));
                    try
                    {
                    await Task.Run(async () =>
                    {
                        string data = null;

                        // read
                        using (var reader = new StreamReader(dialog.FileName))
                            data = reader.ReadToEnd();

                        // An empty file inserts nothing, yet the progress dialog still closes and
                        // the success message is still shown.
                        if (!string.IsNullOrEmpty(data))
                        {
                            // do import
                            var container = new ExtendedXmlSerializer.Configuration.ConfigurationContainer();
                            // Uses the same container setup as ImportCharts, so files read by
                            // either path are deserialized the same way.
                            container.EnableAllConstructors();
                            var charts = data.ExtendedXMLDeserialize<List<ChartDto>>(container);
                            using (var repo = this.GetRepository())
                            {
                                foreach (var chart in charts)
                                {
                                    // Whatever author and project the file carries are
                                    // overwritten, so imported charts belong to the current
                                    // inspector and this project.
                                    chart.Author               = App.Program.Settings.Inspector;
                                    chart.ProjectGuid          = this._project.Guid;
                                    var model = new Chart();
                                    // Copies the DTO's fields onto a fresh entity that the
                                    // repository then inserts.
                                    chart.MapToModelObject(model);
                                    repo.Insert(model);
                                }

                                await repo.SaveAsync();
                            }
                        }
                    });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }
                    // Reloads while keeping the first selected chart selected, if it still passes
                    // the filter.
                    await this.Refresh();
                    await this.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull"));
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Opens the editor on the single selected chart; with copy true the editor works on a copy
        /// instead of the original. After a save the list reloads and selects the chart whose guid
        /// the editor reports.
        /// </summary>
        private async Task DoOpen(bool copy)
        {
            try
            {
                using (var vm = new ChartEditViewModel(this.Database, this._project,
                    this.SelectedCharts.First() as ChartDto, copy, this._levels, this._selectedData,
                    this._filter, this._filteredData))
                {
                    await vm.ShowDialogWindow();
                    if (vm.Saved)
                        await this.LoadCharts(vm.ChartDto.Guid);
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Writes either the selected charts or all of the project's charts to a chosen XML file,
        /// re-reading them from the database rather than from the grid.
        /// </summary>
        private async Task DoExport(bool selectedOnly)
        {
            try
            {
                // The save dialog offers only .xml files and suggests Charts.xml as the file name.
                var dialog = new SaveFileDialog
                {
                    Filter     = $"{LocalizationHelper.GetLocalized("XmlFile")}|*.xml",
                    FileName   = "Charts.xml"
                };
                if (dialog.ShowDialog() == true)
                {
                    var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));
                    try
                    {
                    await Task.Run(async () =>
                    {
                        List<Chart> charts;

                        if (selectedOnly)
                        {
                            using (var repo = this.GetRepository())
                            {
                                // Rows are fetched again by guid, so the file holds the stored
                                // state rather than the DTOs shown in the grid.
                                var selectedGuids = this.SelectedCharts.Cast<ChartDto>().Select(x => x.Guid).ToList();
                                charts            = await repo.GetQueryable<Chart>().Where(x => selectedGuids.Contains(x.Guid)).ToListAsync();

                            }
                        }
                        else
                        {
                            using (var repo = this.GetRepository())
                            {
                                // All the project's charts, independent of Search and
                                // ShowOnlyMyCharts.
                                charts            = await repo.GetQueryable<Chart>().Where(x => x.ProjectGuid == this._project.Guid).ToListAsync();

                            }
                        }

                        var dtos = new List<ChartDto>();
                        foreach (var item in charts)
                        {
                            var dto = new ChartDto(item);
                            dtos.Add(dto);
                        }


                        // save
                        using (var writer = new StreamWriter(dialog.FileName))
                        {
                            var container = new ExtendedXmlSerializer.Configuration.ConfigurationContainer();
                            // Guid and ModelObject are left out, so the XML carries no database
                            // identity or entity reference; importing it maps the charts onto new
                            // or name-matched rows instead.
                            container.EnableAllConstructors().Type<ChartDto>()
                                     .Member(x => x.Guid).Ignore()
                                     .Member(x => x.ModelObject).Ignore();
                            var xml = dtos.ExtendedXMLSerialize(container);
                            writer.Write(xml);
                        }
                    });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }
                    // The confirmation message includes the chosen file path.
                    await this.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Reloads the list and tries to keep the selection. Only the first selected chart is kept:
        /// with two rows selected, just the guid of the first survives, and if that chart is
        /// filtered out or gone, nothing is selected.
        /// </summary>
        public async Task Refresh()
        {
            var chartToSelect = this.SelectedCharts.Count > 0 ? ((ChartDto)this.SelectedCharts[0]).Guid : (Guid?)null;
            await this.LoadCharts(chartToSelect);
        }

        /// <summary>
        /// Update default charts
        /// </summary>
        public async void UpdateDefault()
        {
            try
            {
                // The download and the database work run on a worker thread behind this progress
                // dialog.
                var pd = await this.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.UpdatingCharts"));
                // need this to do in background thread, so we force it
                try
                {
                await Task.Run(async () =>
                {
                    // get data
                    var data = GetChartsData(DefaultDataFetchMode.Default);

                    // import data
                    if (!string.IsNullOrEmpty(data))
                    {
                        // With update true, charts whose names already exist in the project are
                        // overwritten and the rest are inserted, all committed by one SaveAsync.
                        using (var repo = this.GetRepository())
                        {
                            ImportCharts(data, repo, this._project.Guid, update: true);
                            await repo.SaveAsync();
                        }
                    }
                });
                }
                finally
                {
                    pd.CloseDialog();
                }
                await this.Refresh();
                await this.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FinishedSuccessfully"));
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Fills the grid for the first time; until this has run, _allCharts is null.
        /// </summary>
        public async void Init()
        {
            await this.LoadCharts();
        }

        /// <summary>
        /// A double-click and F5 both go through Open, which does nothing unless exactly one row is
        /// selected.
        /// </summary>
        public void RowDoubleClick()
        {
            this.Open();
        }

        public void F5Pressed()
        {
            this.Open();
        }

        /// <summary>
        /// Queries all charts of the project on a worker thread, rebuilds _allCharts, then applies
        /// the current filter and selects chartToSelect if it is visible. Loading is set for the
        /// whole operation and cleared in finally, even when an error dialog is shown.
        /// </summary>
        private async Task LoadCharts(Guid? chartToSelect = null)
        {
            try
            {
                this.Loading = true;
                using (var repo = this.GetRepository())
                {
                    // do load things
                    await Task.Run(async () =>
                    {
                        // A new list is built on every load, so stale DTOs from an earlier load
                        // never mix with fresh ones.
                        this._allCharts = new List<ChartDto>();
                        // The guid is taken into a local variable so the query expression compares
                        // against a plain value rather than a member chain.
                        var projectGuid = this._project?.Guid;
                        var charts      = await repo.GetQueryable<Chart>().Where(x => x.ProjectGuid == projectGuid).ToListAsync();
                        foreach (var item in charts)
                        {
                            var dto = new ChartDto(item);
                            this._allCharts.Add(dto);
                        }
                    });

                    // filter charts
                    this.FilterCharts(chartToSelect);
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e);
                await this.ShowErrorDialog(e.Message);
            }
            finally
            {
                this.Loading = false;
            }
        }

        /// <summary>
        /// Builds Charts from _allCharts by applying the author filter and then the search filter,
        /// and resets the selection to at most the requested chart.
        /// </summary>
        private void FilterCharts(Guid? chartToSelect = null)
        {
            var filtered = this._allCharts;

            // user
            if (this.ShowOnlyMyCharts)
                filtered = filtered.Where(x => x.Author == App.Program.Settings.Inspector).ToList();

            // filter text
            if (!string.IsNullOrEmpty(this.Search))
            {
                // Both the search text and the fields are lower-cased, so the match ignores case;
                // for example "PUMP" matches a chart named "Main pump".
                var filterText = this.Search.ToLower();
                // A row matches when the text appears anywhere in either its name or its author.
                filtered = filtered.Where(x => x.Name.ToLower().Contains(filterText) || x.Author.ToLower().Contains(filterText)).ToList();
            }

            // bind
            this.Charts = filtered.ToObservableCollection();
            // selection
            this.SelectedCharts.Clear();
            // The requested chart is selected only if it survived the filter; otherwise the
            // selection stays empty.
            if (chartToSelect != null)
            {
                var row = this.Charts.FirstOrDefault(x => x.Guid == chartToSelect.Value);
                if (row != null)
                    this.SelectedCharts.Add(row);
            }
        }

        /// <summary>
        /// Keeps the view only when it is a ChartManagerView, and raises ViewAttached just in that
        /// case.
        /// </summary>
        public void AttachView(object view, object context = null)
        {
            this._view = view as ChartManagerView;
            if (this._view != null)
            {
                this.ViewAttached?.Invoke(this, new ViewAttachedEventArgs
                {
                    Context = context,
                    View = view
                });
            }
        }

        /// <summary>
        /// Returns null until a ChartManagerView has been attached.
        /// </summary>
        public object GetView(object context = null)
        {
            return this._view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        /// <summary>
        /// Besides the base cleanup, disposes the view's ChartsGrid when disposing explicitly and a
        /// view is attached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && this._view != null)
            {
                // clean up grid
                this._view.ChartsGrid.Dispose();
            }
        }
        #region Static methods


        /// <summary>
        /// Import charts
        /// </summary>
        /// <param name="data">Data to be imported</param>
        /// <param name="repo">Repository instance</param>
        /// <param name="projectGuid">Project guid</param>
        /// <param name="update">True, when charts with same name should be overwritten. False, when charts should be created.</param>
        public static void ImportCharts(string data, IRepository repo, Guid projectGuid, bool update = false)
        {
            // Deserializes a list of ChartDto from the XML and stages inserts or updates on the
            // given repository without saving. The caller must call SaveAsync, as UpdateDefault
            // does.
            var container = new ExtendedXmlSerializer.Configuration.ConfigurationContainer();
            container.EnableAllConstructors();
            var charts = data.ExtendedXMLDeserialize<List<ChartDto>>(container);

            List<Chart> actualCharts = null;
            // Existing charts are loaded once up front, so name matching works against rows in the
            // database, not against charts added earlier in this same call.
            if (update)
                actualCharts = repo.FindAll<Chart>(x => x.ProjectGuid == projectGuid).ToList();

            foreach (var importChart in charts)
            {
                // Author and project are overwritten for every chart, including those that update
                // existing rows.
                importChart.Author               = App.Program.Settings.Inspector;
                importChart.ProjectGuid          = projectGuid;
                if (update && actualCharts != null)
                {
                    // look for chart with the same name and if found, update
                    var model = actualCharts.FirstOrDefault(x => x.Name == importChart.Name);
                    if (model != null)
                    {
                        // Mapping onto the loaded entity changes it in place, so the update is
                        // written when the caller saves; continue then skips the insert.
                        importChart.MapToModelObject(model);
                        continue;
                    }
                }
                var chart = new Chart();
                importChart.MapToModelObject(chart);
                // Reached when update is false or no chart has the same name, so the imported
                // chart is added as a new row.
                repo.Insert(chart);
            }
        }

        /// <summary>
        /// Gets charts data as a string
        /// </summary>
        /// <param name="mode">Fetch mode</param>
        /// <param name="customPath">Path to a file for Custom mode</param>
        /// <returns>Extended Xml data</returns>
        /// <exception cref="ISiManException">Exception being thrown when charts cannot be obtained.</exception>
        public static string GetChartsData(DefaultDataFetchMode mode, string customPath = null)
        {
            // Stays null for any mode other than Default or Custom, and callers treat an empty
            // result as nothing to import.
            string result = null;

            if (mode == DefaultDataFetchMode.Default)
            {
                // The lower-cased culture name of the current settings selects a per-language
                // chart file.
                var url = $"https://www.charts-provider.example/iSi5/charts/charts_{App.Program.Settings.CultureName.ToLower()}.xml";
                try
                {

                    result = Io.DownloadString(url);
                }
                catch (Exception e)
                {
                    // Any download failure is rethrown as ISiManException with a localized
                    // message, keeping the original exception as the inner one.
                    throw new ISiManException(LocalizationHelper.GetLocalized("Messages.DefaultChartsDownloadError"), e);
                }
            }
            else if (mode == DefaultDataFetchMode.Custom)
            {
                // A missing path or a file that does not exist throws ISiManException with the
                // path in its message instead of returning null.
                if (!string.IsNullOrEmpty(customPath) && File.Exists(customPath))
                {
                    using (var reader = new StreamReader(customPath))
                    {
                        result = reader.ReadToEnd();
                        // The path is remembered in the settings only after the file has been
                        // opened and read.
                        App.Program.Settings.LastCustomChartsPath = customPath;
                    }
                }
                else
                    throw new ISiManException(LocalizationHelper.GetLocalized("Messages.ChartsFileNotFound", customPath));
            }

            // Returns the raw XML text, ready for ImportCharts.
            return result;
        }
        #endregion
    }
}
