/*
 * Runs the dialog that lists stored queries in a category tree built from slash-separated category
 * paths, and lets the user create, edit, copy, delete, run, export, import and move them.
 * LoadQueries reads every query of the current scope into _allQueries on a worker thread.
 * LoadCategories then applies the author and text filters and rebuilds Categories through
 * SetCategory. Changing SelectedCategory swaps the grid's Queries collection and, if LoadQueries
 * remembered a query in _queryToSelect, adds it to SelectedQueries once. Every action that changes
 * data writes through a repository and then reloads with LoadQueries, so the tree always reflects
 * the database; _allQueries stays null until the first load.
 */
using Caliburn.Micro;
using ExtendedXmlSerializer.Configuration;
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.Global.Queries;
using Microsoft.Win32;
using NaturalSort.Extension;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Tools.Controls;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace iSiMAN5.ViewModels.Global.Queries
{
    /// <summary>
    /// View model for the query manager dialog. In chooser mode, Ok closes the dialog and hands
    /// back the single selected query as the result data. IViewAware lets the framework pass in the
    /// view, which is kept for disposal.
    /// </summary>
    public class QueryManagerViewModel : DialogViewModelBase, IViewAware
    {
        #region Fields

        /// <summary>
        /// Culture-aware natural order, so a category named "Pipes 2" sorts before "Pipes 10",
        /// where plain string comparison would put "Pipes 10" first.
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        private string _search;
        private bool _showOnlyMyQueries;
        private ObservableCollection<QueryDto> _queries;
        /// <summary>
        /// Holds the selected grid rows as plain objects, and the code casts them to QueryDto. The
        /// constructor subscribes to CollectionChanged on this initial instance so the Can* guards
        /// refresh whenever the selection changes.
        /// </summary>
        private ObservableCollection<object> _selectedQueries = new ObservableCollection<object>();
        private SortedObservableCollection<Category> _categories;
        private Category _selectedCategory;
        private readonly ProjectDto _project;
        private readonly QueryManagerService _queryManagerService;
        private TreeViewAdvDragDropController _dragDropHandler = new TreeViewAdvDragDropController();
        private bool _chooserMode;
        /// <summary>
        /// Unfiltered snapshot of all queries in the current scope. LoadCategories filters this
        /// list rather than the database, so changing the search text or the author filter never
        /// hits the repository.
        /// </summary>
        private List<QueryDto> _allQueries;
        /// <summary>
        /// Query to highlight after the next category change. LoadQueries sets it when it finds the
        /// requested Guid, and the SelectedCategory handler clears it after adding it to
        /// SelectedQueries.
        /// </summary>
        private QueryDto _queryToSelect;
        /// <summary>
        /// While true, changes to Search and ShowOnlyMyQueries do not rebuild the tree. New sets it
        /// while clearing Search, so the tree is rebuilt only once, by the LoadQueries call that
        /// follows.
        /// </summary>
        private bool _suspendFilter;
        /// <summary>
        /// Set by AttachView and used only so Dispose can release the grid.
        /// </summary>
        protected QueryManagerView _view;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Text matched, ignoring case, against query name and author. The constructor's
        /// PropertyChanged handler rebuilds the tree on every change. The ordinal equality check
        /// skips that rebuild when the same text is set again.
        /// </summary>
        public string Search
        {
            get => _search;
            set
            {
                if (string.Equals(_search, value, StringComparison.Ordinal))
                    return;

                _search = value;
                OnPropertyChanged(nameof(Search));
            }
        }

        /// <summary>
        /// When on, keeps only queries whose Author equals the current inspector setting. Toggling
        /// it rebuilds the tree through the same handler as Search.
        /// </summary>
        public bool ShowOnlyMyQueries
        {
            get => _showOnlyMyQueries;
            set
            {
                if (_showOnlyMyQueries == value)
                    return;

                _showOnlyMyQueries = value;
                OnPropertyChanged(nameof(ShowOnlyMyQueries));
            }
        }

        public ObservableCollection<QueryDto> Queries
        {
            get => _queries;
            set
            {
                if (Equals(Queries, value))
                    return;

                _queries = value;
                OnPropertyChanged(nameof(Queries));
            }
        }

        public ObservableCollection<object> SelectedQueries
        {
            get => _selectedQueries;
            set
            {
                if (Equals(SelectedQueries, value))
                    return;

                // Every command guard depends on the selection count, so replacing the collection
                // re-announces all of them.
                _selectedQueries = value;
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanCopy));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanRun));
                OnPropertyChanged(nameof(CanExportSelected));
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged(nameof(CanShowMap));
                OnPropertyChanged(nameof(SelectedQueries));
            }
        }

        /// <summary>
        /// Holds only the root categories; nested ones live in each category's ChildItems.
        /// </summary>
        public SortedObservableCollection<Category> Categories
        {
            get => _categories;
            set
            {
                if (Equals(Categories, value))
                    return;

                _categories = value;
                OnPropertyChanged(nameof(Categories));
            }
        }

        /// <summary>
        /// Setting this swaps Queries and applies any pending _queryToSelect through the
        /// constructor's handler.
        /// </summary>
        public Category SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (Equals(_selectedCategory, value))
                    return;

                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
            }
        }

        public TreeViewAdvDragDropController DragDropHandler
        {
            get => _dragDropHandler;
            set
            {
                if (Equals(_dragDropHandler, value))
                    return;

                _dragDropHandler = value;
                OnPropertyChanged(nameof(DragDropHandler));
            }
        }

        public bool ChooserMode
        {
            get => _chooserMode;
            // Set only from the constructor. It notifies CanOk because Ok needs chooser mode.
            private set
            {
                if (_chooserMode == value)
                    return;

                _chooserMode = value;
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged(nameof(ChooserMode));
            }
        }

        /// <summary>
        /// With no project, the manager works on global queries, meaning the rows whose ProjectGuid
        /// is null, because the scope filters compare ProjectGuid with _project?.Guid.
        /// </summary>
        public bool IsProjectQueryManager => _project != null;

        #endregion Properties

        #region Constructors

        public QueryManagerViewModel(IDatabase database, ProjectDto project = null, bool chooserMode = false) : base(database)
        {
            Title = LocalizationHelper.GetLocalized("Queries");

            _project = project;
            // The edit, result and settings dialogs share this one service instance, which also
            // gets this view model.
            _queryManagerService = new QueryManagerService(Database, _project, this);
            ChooserMode = chooserMode;

            // Central reaction to property changes, so filters and category selection update no
            // matter which code path set them.
            PropertyChanged += (o, args) =>
            {
                switch (args.PropertyName)
                {
                    case nameof(Search):
                    case nameof(ShowOnlyMyQueries):
                        if (!_suspendFilter)
                            LoadCategories();
                        break;
                    case nameof(SelectedCategory):
                        if (SelectedCategory == null)
                        {
                            Queries = null;
                        }
                        else
                        {
                            // Queries points at the category's own collection, so the grid shows
                            // only queries filed directly in that category, not those in its
                            // subcategories.
                            Queries = SelectedCategory.Queries;
                        }

                        //Vybrat požadovaný query, pokud je tahle kategorie odpovídá
                        if (_queryToSelect != null)
                        {
                            // Added only after Queries has been switched, so the row exists in the
                            // collection the grid now shows. Clearing the field stops a later
                            // category change from selecting the query again.
                            SelectedQueries.Add(_queryToSelect);
                            _queryToSelect = null;
                        }
                        break;
                }
            };

            SelectedQueries.CollectionChanged += (o, e) =>
            {
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanCopy));
                OnPropertyChanged(nameof(CanRun));
                OnPropertyChanged(nameof(CanExportSelected));
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged(nameof(CanShowMap));
            };

            // Root categories stay ordered by Name with the natural comparer defined above.
            Categories = new SortedObservableCollection<Category>(100, Comparer<Category>.Create((x, y) => _comparer.Compare(x.Name, y.Name)));
        }

        #endregion Constructors

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        #region Methods

        /// <summary>
        /// Opens the editor for a new query, prefilled with the selected category path if a
        /// category is selected. After a save, the search text is cleared so the filter cannot hide
        /// the new query, and LoadQueries selects it by Guid. The finally block resets
        /// _suspendFilter on every path, including when an exception is thrown.
        /// </summary>
        public async void New()
        {
            try
            {
                if (CanNew)
                {
                    using (var vm = new QueryEditViewModel(Database, _project, _queryManagerService))
                    {
                        if (SelectedCategory != null)
                        {
                            // LoadCategories compares this ToString text with stored Category
                            // strings, and CategoriesDrop stores the same text, so it serves as
                            // the category's path.
                            vm.Category = SelectedCategory.ToString();
                        }
                        await vm.ShowDialogWindow();

                        if (vm.Saved)
                        {
                            // Must be set before Search is cleared; otherwise the handler would
                            // rebuild the tree from the old _allQueries just before LoadQueries
                            // rebuilds it again.
                            _suspendFilter = true;
                            Search = null;

                            await LoadQueries(vm.QueryDto.Guid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
            finally
            {
                _suspendFilter = false;
            }
        }

        public bool CanNew => true;

        public async void Edit()
        {
            if (CanEdit)
            {
                await DoEdit(false);
            }
        }

        /// <summary>
        /// Editing and copying work on exactly one query; with two or more selected, the commands
        /// are disabled.
        /// </summary>
        public bool CanEdit => SelectedQueries.Count == 1;

        public async void Copy()
        {
            if (CanCopy)
            {
                await DoEdit(true);
            }
        }

        public bool CanCopy => SelectedQueries.Count == 1;

        /// <summary>
        /// Asks for confirmation, naming the query when one is selected or giving the count when
        /// several are. It then deletes the matching rows by Guid on a worker thread and saves
        /// once. Afterwards it reloads and keeps the current category selected if it still exists.
        /// </summary>
        public async void Delete()
        {
            try
            {
                if (CanDelete)
                {
                    string questionText;

                    if (SelectedQueries.Count == 1)
                        questionText = LocalizationHelper.GetLocalized("QueryPlusName", SelectedQueries.Cast<QueryDto>().First().Name);
                    else
                        questionText = LocalizationHelper.GetLocalized("SelectedQueriesPlusCount", SelectedQueries.Count.ToString());

                    //Dotaz
                    var result = await ShowDeleteDialog(questionText);
                    if (result.Type == DialogResultType.Yes)
                    {
                        var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                        using (var repo = GetRepository())
                        {
                            await Task.Run(async () =>
                            {
                                // The Guids are copied into a list so Entity Framework can turn
                                // Contains into a single set-membership filter in SQL.
                                var selectedGuids = SelectedQueries.Cast<QueryDto>().Select(x => x.Guid).ToList();
                                var items = await repo.GetQueryable<Data.Models.Query>().Where(x => selectedGuids.Contains(x.Guid)).ToListAsync();

                                foreach (var item in items)
                                {
                                    repo.Delete(item);
                                }

                                // A single save commits all deletions together.
                                await repo.SaveAsync();
                            });
                        }

                        pd.CloseDialog();
                        // Categories exist only while they hold queries. If the deletion emptied
                        // this one, LoadCategories cannot find it and selects the first category
                        // that still has queries.
                        await LoadQueries(null, SelectedCategory.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanDelete => SelectedQueries.Count > 0;

        /// <summary>
        /// Runs the first selected query for real (the dry-run flag is false) and opens the result
        /// window with the data only when the result reports success. Otherwise nothing more
        /// happens here.
        /// </summary>
        public async void Run()
        {
            try
            {
                if (CanRun)
                {
                    var query = SelectedQueries.First() as QueryDto;
                    var result = await _queryManagerService.RunQuery(query, this, false);

                    if (result.Success)
                    {
                        using (var vm = new QueryResultViewModel(Database, query, _queryManagerService))
                        {
                            vm.SetResults(result);
                            await vm.ShowDialogWindow();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanRun => SelectedQueries.Count == 1;

        /// <summary>
        /// Exports every query in the current scope, whatever the filters or selection.
        /// </summary>
        public async void ExportAll()
        {
            await DoExport(false);
        }

        public async void ExportSelected()
        {
            if (CanExportSelected)
            {
                await DoExport(true);
            }
        }

        public bool CanExportSelected => SelectedQueries.Count > 0;

        /// <summary>
        /// Reads the chosen XML file, inserts every query in it into the current scope on a worker
        /// thread, saves once, then refreshes while keeping the current selection if possible.
        /// </summary>
        public async void Import()
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Filter = $"{LocalizationHelper.GetLocalized("XmlFile")}|*.xml"
                };

                if (dialog.ShowDialog() == true)
                {
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ImportingData"));

                    try
                    {
                        await Task.Run(async () =>
                        {
                            string data = null;

                            using (StreamReader reader = new StreamReader(dialog.FileName))
                            {
                                data = reader.ReadToEnd();
                            }

                            if (!string.IsNullOrEmpty(data))
                            {
                                using (var repo = GetRepository())
                                {
                                    // With update left false, every entry is inserted as a new row,
                                    // even if a query with the same name already exists.
                                    ImportQueries(data, repo, _project?.Guid);
                                    await repo.SaveAsync();
                                }
                            }
                        });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }
                    await Refresh();
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportSuccessfull"));
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Deserializes a QueryDto list from XML and stages the changes in repo without saving, so
        /// the caller must call SaveAsync. Each imported query gets the current inspector as Author
        /// and the given project Guid. In update mode, an existing query in that project with the
        /// same Name and Category is overwritten in place. For example, an imported "Leaks" in
        /// "Water/Pipes" overwrites the stored one with that pair, while "Leaks" in "Gas" is
        /// inserted as a new row.
        /// </summary>
        public static void ImportQueries(string data, IRepository repo, Guid? projectGuid, bool update = false)
        {
            // Lets the serializer use all constructors, matching the configuration DoExport writes
            // with.
            var config = new ConfigurationContainer().EnableAllConstructors();

            List<QueryDto> queries = data.ExtendedXMLDeserialize<List<QueryDto>>(config);
            List<Data.Models.Query> targetQueries = null;

            if (update)
            {
                // Loaded once before the loop, so matching happens in memory. Two imported entries
                // with the same Name and Category both map onto the same stored query, and the
                // later one wins.
                targetQueries = repo.FindAll<Data.Models.Query>(x => x.ProjectGuid == projectGuid).ToList();
            }

            foreach (var importQuery in queries)
            {
                // Author and project always come from the importing side, never from the file.
                importQuery.Author = Program.Settings.Inspector;
                importQuery.ProjectGuid = projectGuid;

                if (update && targetQueries != null)
                {
                    var targetQuery = targetQueries.FirstOrDefault(x => x.Name == importQuery.Name && x.Category == importQuery.Category);
                    if (targetQuery != null)
                    {
                        // Mapping onto the entity loaded from this repository updates that entity
                        // when the caller saves, so no Insert is needed.
                        importQuery.MapToModelObject(targetQuery);
                        continue;
                    }
                }

                var newQuery = new Data.Models.Query();
                importQuery.MapToModelObject(newQuery);
                repo.Insert(newQuery);
            }
        }

        /// <summary>
        /// Available only for a project. Downloads the default query set for the current culture
        /// and merges it into the project in update mode, so matching queries are overwritten and
        /// new ones added in a single save.
        /// </summary>
        public async void UpdateDefault()
        {
            try
            {
                if (IsProjectQueryManager)
                {
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.UpdatingQueries"));
                    try
                    {
                        await Task.Run(async () =>
                        {
                            var data = GetQueriesData(DefaultDataFetchMode.Default);
                            if (!string.IsNullOrEmpty(data))
                            {
                                using (var repo = GetRepository())
                                {
                                    QueryManagerViewModel.ImportQueries(data, repo, _project.Guid, true);
                                    await repo.SaveAsync();
                                }
                            }
                        });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }
                    await Refresh();
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FinishedSuccessfully"));
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Returns query XML by mode. Default downloads a file chosen by the lowercased culture
        /// name, so culture "de-DE" requests queries_de-de.xml, and any download failure is
        /// rethrown as ISiManException with a localized message and the original as inner
        /// exception. Custom reads a local file and remembers its path. Any other mode returns
        /// null, which the callers treat as nothing to import.
        /// </summary>
        public static string GetQueriesData(DefaultDataFetchMode mode, string customPath = null)
        {
            string data = null;
            if (mode == DefaultDataFetchMode.Default)
            {
                string url = $"https://www.query-library.example/iSi5/queries/queries_{Program.Settings.CultureName.ToLower()}.xml";
                try
                {
                    data = url.DownloadString();
                }
                catch (Exception ex)
                {
                    throw new ISiManException(LocalizationHelper.GetLocalized("Messages.DefaultQueriesDownloadError"), ex);
                }
            }
            else if (mode == DefaultDataFetchMode.Custom)
            {
                if (!string.IsNullOrEmpty(customPath) && File.Exists(customPath))
                {
                    using (StreamReader reader = new StreamReader(customPath))
                    {
                        data = reader.ReadToEnd();
                        // The path is remembered only after the file has been read without error.
                        Program.Settings.LastCustomQueriesPath = customPath;
                    }
                }
                else
                {
                    // A null, empty or missing path throws, with the path included in the
                    // localized message.
                    throw new ISiManException(LocalizationHelper.GetLocalized("Messages.QueriesFileNotFound", customPath));
                }
            }

            return data;
        }

        public async Task ModelSettings()
        {
            try
            {
                using (var vm = new ModelSettingsViewModel(_queryManagerService))
                {
                    await ShowDialog(vm);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Reloads from the database and reselects the first selected query by Guid. If two are
        /// selected, only the first one in selection order is selected afterwards. If none is
        /// selected, the first category that holds queries is chosen.
        /// </summary>
        public async Task Refresh()
        {
            await LoadQueries(SelectedQueries.Count > 0 ? ((QueryDto)SelectedQueries[0]).Guid : (Guid?)null);
        }

        public void Ok()
        {
            if (CanOk)
            {
                // The chosen QueryDto goes back to the caller as the dialog result's Data.
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = SelectedQueries.First() });
            }
        }

        public bool CanOk => ChooserMode && SelectedQueries.Count == 1;

        /// <summary>
        /// Dry-runs the selected query to get its SQL and shows the result on the project's map.
        /// The SQL must contain the inventory item Guid alias; otherwise an error is shown. If the
        /// map opens, all query windows the service tracks are closed.
        /// </summary>
        public async void ShowMap()
        {
            if (CanShowMap)
            {
                try
                {
                    var query = SelectedQueries.First() as QueryDto;
                    var result = await DryRun(query, this);
                    if (result != null && result.Success == true)
                    {
                        // A plain substring test on the generated SQL text.
                        if (!result.Sql.Contains(QueryManagerService.INVENTORY_ITEM_GUID_ALIAS))
                        {
                            await ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.WrongQueryFilter"));
                            return;
                        }

                        // If no tab is open for the service's project, this is null and nothing
                        // else happens.
                        var projectVm = Program.MainWindowViewModel.FindProjectTab(_queryManagerService.Project, Database);
                        if (projectVm != null)
                        {
                            if (await projectVm.ShowMap(result))
                            {
                                _queryManagerService.CloseAllWindows();
                            }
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

        public bool CanShowMap => SelectedQueries.Count == 1;

        /// <summary>
        /// First load for the dialog. Until it completes, _allQueries is null.
        /// </summary>
        public async void Init()
        {
            await LoadQueries();
        }

        public void RowDoubleClick()
        {
            Edit();
        }

        public void F5Pressed()
        {
            Run();
        }

        /// <summary>
        /// Same service call as Run but with the dry-run flag set to true. ShowMap uses it to get
        /// the generated SQL.
        /// </summary>
        public async Task<QueryResult> DryRun(QueryDto queryDto, ViewModelBase parentViewModel)
        {
            return await _queryManagerService.RunQuery(queryDto, parentViewModel, true);
        }

        /// <summary>
        /// Replaces _allQueries with fresh DTOs on a worker thread and remembers the DTO whose Guid
        /// equals queryToSelect. It then rebuilds the tree, selecting that query's category if one
        /// was found, otherwise categoryToSelect. Loading is set for the whole call and reset in
        /// finally, even on error.
        /// </summary>
        private async Task LoadQueries(Guid? queryToSelect = default, String categoryToSelect = null)
        {
            try
            {
                Loading = true;

                using (var repo = GetRepository())
                {
                    await Task.Run(async () =>
                    {
                        // A new list each time, so DTOs from earlier loads and their category
                        // links are dropped.
                        _allQueries = new List<QueryDto>();

                        Guid? projectGuid = _project?.Guid;
                        foreach (var model in await repo.GetQueryable<Data.Models.Query>().Where(x => x.ProjectGuid == projectGuid).ToListAsync())
                        {
                            var dto = new QueryDto(model);
                            _allQueries.Add(dto);

                            if (dto.Guid == queryToSelect)
                            {
                                _queryToSelect = dto;
                            }
                        }
                    });
                }

                if (_queryToSelect != null)
                {
                    LoadCategories(_queryToSelect.Category);
                }
                else
                {
                    LoadCategories(categoryToSelect);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Follows the query's slash-separated category path, reusing categories whose name matches
        /// exactly and creating missing ones, then files the query under the last one. For
        /// "Water/Pipes/Leaks" it finds or adds the root "Water", then "Pipes" under it, then
        /// "Leaks", and adds the query to the Queries of "Leaks". A query with a null or empty
        /// Category is filed nowhere and never appears in the tree. Name matching is
        /// case-sensitive, so "water" and "Water" become two separate roots.
        /// </summary>
        private void SetCategory(QueryDto query)
        {
            if (!string.IsNullOrEmpty(query.Category))
            {
                var categoryNames = query.Category.Split(new char[] { '/' });

                Category targetCategory = null;
                foreach (var categoryName in categoryNames)
                {
                    Category currentCategory;
                    if (targetCategory != null)
                    {
                        currentCategory = targetCategory.ChildItems.Where(x => x.Name == categoryName).FirstOrDefault();
                    }
                    else
                    {
                        currentCategory = Categories.Where(x => x.Name == categoryName).FirstOrDefault();
                    }

                    //Přidat kategorii, pokud ještě neexistuje
                    if (currentCategory == null)
                    {
                        currentCategory = new Category { Name = categoryName };
                        if (targetCategory != null)
                        {
                            targetCategory.AddChild(currentCategory);
                        }
                        else
                        {
                            // Categories is sorted, so a new root lands in natural name order.
                            Categories.Add(currentCategory);
                        }
                    }

                    targetCategory = currentCategory;
                }


                //Přidat dotaz do kategorie
                if (targetCategory != null)
                {
                    // After a filter change the same DTOs are reused, and CategoryObject still
                    // points at a category from the previous build. The query is removed from it
                    // so it belongs to only one category at a time.
                    if (query.CategoryObject != null && query.CategoryObject != targetCategory)
                    {
                        query.CategoryObject.Queries.Remove(query);
                    }

                    targetCategory.Queries.Add(query);
                    query.CategoryObject = targetCategory;
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree from _allQueries, not from the database. The two filters combine: with
        /// ShowOnlyMyQueries on and Search "pump", only the inspector's own queries whose name or
        /// author contains "pump" in any case remain. A category with no matching query is never
        /// created, so filtering also hides empty branches.
        /// </summary>
        private void LoadCategories(String categoryToSelect = null)
        {
            Categories.Clear();

            var filteredQueries = _allQueries;
            if (ShowOnlyMyQueries)
            {
                filteredQueries = filteredQueries.Where(x => x.Author == Program.Settings.Inspector).ToList();
            }
            
            if (!string.IsNullOrEmpty(Search))
            {
                // Both the search text and the fields are lowercased, which makes the Contains
                // test case-insensitive.
                var filterText = Search.ToLower();
                filteredQueries = filteredQueries.Where(x => x.Name.ToLower().Contains(filterText) || x.Author.ToLower().Contains(filterText)).ToList();
            }
            
            foreach (var dto in filteredQueries)
            {
                SetCategory(dto);
            }

            //vybrat kategorii
            Category categoryToSelectObject = null;
            if (categoryToSelect != null)
            {
                // Searches nested categories in pre-order and compares full path text, so
                // "Water/Pipes" matches only that branch, not another "Pipes".
                categoryToSelectObject = Categories.FlattenPreOrder(x => x.ChildItems).Where(x => x.ToString() == categoryToSelect).FirstOrDefault();
            }

            if (categoryToSelectObject == null)
            {
                // Falls back to the first category in pre-order that directly holds queries. For
                // example, if "Water" holds only the subcategory "Pipes", "Pipes" is selected.
                SelectedCategory = Categories.FlattenPreOrder(x => x.ChildItems).Where(x => x.Queries.Count > 0).FirstOrDefault();
                if (SelectedCategory != null)
                {
                    // IsSelected marks the node in the tree view, in addition to the view model's
                    // own selection.
                    SelectedCategory.IsSelected = true;
                }
            }
            else
            {
                SelectedCategory = categoryToSelectObject;
                SelectedCategory.IsSelected = true;
            }
        }

        /// <summary>
        /// Opens the editor on the first selected query; with copy set it edits a copy. After a
        /// save, it reloads and selects the query by the Guid the editor's QueryDto reports.
        /// </summary>
        private async Task DoEdit(bool copy)
        {
            try
            {
                using (var vm = new QueryEditViewModel(Database, _project, _queryManagerService, SelectedQueries.First() as QueryDto, copy))
                {
                    await vm.ShowDialogWindow();
                    if (vm.Saved)
                    {
                        await LoadQueries(vm.QueryDto.Guid);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Writes queries to the chosen XML file on a worker thread, either the selected ones or
        /// the whole current scope. Guid and ModelObject are left out of the XML, so importing a
        /// file never matches rows by Guid: it inserts new rows, or in update mode matches by Name
        /// and Category.
        /// </summary>
        private async Task DoExport(bool selectedOnly)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog
                {
                    Filter = $"{LocalizationHelper.GetLocalized("XmlFile")}|*.xml",
                    FileName = "Queries.xml"
                };

                if (dialog.ShowDialog() == true)
                {
                    var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.ExportingData"));

                    await Task.Run(async () =>
                    {
                        using (var repo = GetRepository())
                        {
                            List<Data.Models.Query> queries;
                            if (selectedOnly)
                            {
                                var selectedGuids = SelectedQueries.Cast<QueryDto>().Select(x => x.Guid).ToList();
                                queries = await repo.GetQueryable<Data.Models.Query>().Where(x => selectedGuids.Contains(x.Guid)).ToListAsync();
                            }
                            else
                            {
                                var projectGuid = _project?.Guid;
                                queries = await repo.GetQueryable<Data.Models.Query>().Where(x => x.ProjectGuid == projectGuid).ToListAsync();
                            }

                            List<QueryDto> db_queries = new List<QueryDto>();
                            foreach (var q in queries)
                            {
                                QueryDto dto = new QueryDto(q);
                                db_queries.Add(dto);
                            }

                            // StreamWriter replaces any existing file of that name instead of
                            // appending to it.
                            using (StreamWriter writer = new StreamWriter(dialog.FileName))
                            {
                                var config = new ConfigurationContainer()
                                    .EnableAllConstructors()
                                    .Type<QueryDto>()
                                    .Member(x => x.Guid)
                                        .Ignore()
                                    .Member(x => x.ModelObject)
                                        .Ignore();

                                writer.Write(db_queries.ExtendedXMLSerialize(config));
                            }

                        }
                    });

                    pd.CloseDialog();
                    await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileSaved", dialog.FileName));
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Releases the view's grid together with the view model, but only on explicit disposal
            // and only if a view was attached.
            if (disposing && _view != null)
            {
                _view.QueriesGrid.Dispose();
            }
        }

        /// <summary>
        /// Keeps the view only if it is a QueryManagerView. ViewAttached is raised only in that
        /// case.
        /// </summary>
        public void AttachView(object view, object context = null)
        {
            _view = view as QueryManagerView;

            if (_view != null)
            {
                ViewAttached?.Invoke(this, new ViewAttachedEventArgs { Context = context, View = view });
            }
        }

        public object GetView(object context = null) => _view;

        /// <summary>
        /// Handles rows dropped on a tree node. The target is the Category bound to the element
        /// under the cursor, the dragged rows come from the "Records" data format, and only
        /// QueryDto items are moved. Each moved query gets the target's path as its Category in a
        /// single save. The list then reloads and selects the first moved query, which also selects
        /// its new category.
        /// </summary>
        public async Task CategoriesDrop(DragEventArgs e)
        {
            try
            {
                var targetCategory = (e.OriginalSource as FrameworkElement)?.DataContext as Category;
                if (targetCategory != null)
                {
                    // Drops that carry no "Records" data, or land outside a category node, change
                    // nothing.
                    var records = e.Data.GetData("Records") as IEnumerable;
                    if (records != null)
                    {
                        List<Guid> queryGuids = new List<Guid>();
                        var targetCategoryString = targetCategory.ToString();

                        foreach (var item in records)
                        {
                            if (item is QueryDto query)
                            {
                                queryGuids.Add(query.Guid);
                            }
                        }


                        if (queryGuids.Count > 0)
                        {
                            var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));

                            using (var repo = GetRepository())
                            {
                                await Task.Run(async () =>
                                {
                                    var queriesToChange = await repo.GetQueryable<Data.Models.Query>().Where(x => queryGuids.Contains(x.Guid)).ToListAsync();
                                    foreach (var model in queriesToChange)
                                    {
                                        model.Category = targetCategoryString;
                                    }

                                    await repo.SaveAsync();
                                });
                            }

                            pd.CloseDialog();
                            await LoadQueries(queryGuids.First());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        #endregion Methods
    }
}
