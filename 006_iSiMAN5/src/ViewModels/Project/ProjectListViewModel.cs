/*
 * Shows the projects of the current database as a name-sorted list, tracks single and multiple
 * selection, and runs the create, open, edit, delete, export, import, refresh and search actions
 * through dialogs on the parent's main window. Multiple selection arrives in SelectedProjects. Its
 * change handler sets SelectedProject only when exactly one project is chosen, and every change of
 * SelectedProject reloads the item count shown for it. LoadProjects is the central reload. It
 * reads all projects with their settings on a worker thread, rebuilds Projects with a natural-sort
 * comparer and selects a project again. Init runs the first load once and subscribes to the
 * database history, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using iSiMAN5.App;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global;
using iSiMAN5.ViewModels.Global.ExportImport;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.Project.Detail;
using iSiMAN5.ViewModels.Project.Edit;
using NaturalSort.Extension;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Project
{
    internal class ProjectListViewModel : RecentDatabasesViewModelBase, IChild<HomeViewModel>
    {
        private HomeViewModel _parent;
        private ProjectDto _selectedProject;

        /// <summary>
        /// The view fills this with the selected rows, so items are typed as object and cast to
        /// ProjectDto wherever they are used.
        /// </summary>
        private ObservableCollection<object> _selectedProjects = new ObservableCollection<object>();

        private SortedObservableCollection<ProjectDto> _projects;

        private int _selectedProjectsCount;
        private int _selectedProjectInventoryCount;
        private string _searchText;
        private bool _equalsSearch;
        /// <summary>
        /// Current-culture comparison with natural ordering of embedded numbers, so "Project 2"
        /// sorts before "Project 10". It is used both for the Projects list and for the names
        /// stored on Database.
        /// </summary>
        readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();
        /// <summary>
        /// Guards Init so that the first load and the history subscription happen only once.
        /// </summary>
        private bool _initialized;

        public ProjectListViewModel(IDatabase database, HomeViewModel parent) : base(database)
        {
            // OpenAction is given the parent's OpenDatabase, so opening a database from this view
            // is delegated to the parent.
            OpenAction = async a => { await Parent.OpenDatabase(a); };
            Parent = parent;
            // The handler is async void on an event, so the setter does not wait for the count.
            // Each change of SelectedProject starts its own count query.
            PropertyChanged += async (o, e) =>
            {
                if (e.PropertyName == nameof(SelectedProject))
                {
                    await UpdateInventoryItemsCount();
                }
            };

            //Zjistuje se, zda je označen právě jeden projekt. Pokud jsou označeny projekt dva a více, musí se SelectedProject nastavit na null
            SelectedProjects.CollectionChanged += (o, e) =>
            {
                // The count is updated before SelectedProject, so CanDelete and CanExport reflect
                // the new selection size. For example, selecting three rows gives a count of 3 and
                // a null SelectedProject, which disables Open and Edit while Delete and Export
                // stay enabled.
                SelectedProjectsCount = SelectedProjects.Count;
                if (SelectedProjects.Count == 1)
                    SelectedProject = SelectedProjects.Cast<ProjectDto>().First();
                else
                    SelectedProject = null;
            };
        }

        public HomeViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value)) return;
                _parent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected project
        /// </summary>
        public ProjectDto SelectedProject
        {
            get => _selectedProject;
            set
            {
                // Setting the same project again returns early, so it triggers no inventory count
                // reload.
                if (Equals(_selectedProject, value)) return;
                _selectedProject = value;

                OnPropertyChanged(nameof(CanOpen));
                OnPropertyChanged(nameof(CanEdit));

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// List of projects
        /// </summary>
        public SortedObservableCollection<ProjectDto> Projects
        {
            get => _projects;
            set
            {
                if (Equals(Projects, value)) return;
                _projects = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selected projects
        /// </summary>
        public ObservableCollection<object> SelectedProjects
        {
            get => _selectedProjects;
            set
            {
                if (Equals(SelectedProjects, value)) return;
                _selectedProjects = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Count of selected projects
        /// </summary>
        private int SelectedProjectsCount
        {
            get => _selectedProjectsCount;
            set
            {
                if (_selectedProjectsCount == value) return;
                _selectedProjectsCount = value;

                // The count is private and exists only to raise CanDelete and CanExport when the
                // selection size changes.
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Počet inventáže v daném projektu
        /// </summary>
        public int SelectedProjectInventoryItemsCount
        {
            get => _selectedProjectInventoryCount;
            private set
            {
                if (_selectedProjectInventoryCount == value) return;
                _selectedProjectInventoryCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Search text
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a new text
                // and refreshes CanSearch.
                if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
                _searchText = value;

                OnPropertyChanged(nameof(CanSearch));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Wheter to acts an operator `Equals` or like (Fuzzy)
        /// </summary>
        public bool EqualsSearch
        {
            get => _equalsSearch;
            set
            {
                if (_equalsSearch == value) return;
                _equalsSearch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Add new  project
        /// </summary>
        public async void New()
        {
            if (CanNew)
            {
                // The new project is reloaded and selected only on Ok. LoadProjects looks it up by
                // its Guid in the fresh list.
                var vm = new ProjectEditViewModel(Database);
                var result = await Parent.MainWindow.ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    await LoadProjects(vm.ProjectDto);
                }
            }
        }

        public bool CanNew => true;

        /// <summary>
        /// Open project detail
        /// </summary>
        public async Task Open()
        {
            if (CanOpen)
            {
                //Nastavení posledního otevření
                SelectedProject.LastOpenedDate = DateTime.Now;
                // MapToModelObject runs before Repository.SaveAsync, so the changed date is in
                // place when the repository saves, before the tab is shown.
                SelectedProject.MapToModelObject();
                await Repository.SaveAsync();

                // An already open tab for this project in this database is reused, and a new
                // detail view model is created only when none is found.
                var projectTab = Program.MainWindowViewModel.FindProjectTab(SelectedProject,Database);
                if (projectTab==null)
                {
                    projectTab = new ProjectDetailViewModel(Database, SelectedProject);
                }
                Parent.MainWindow.ShowTab(projectTab, false);

                // Raising SelectedProject again triggers the handler set up in the constructor, so
                // the inventory item count is reloaded after opening.
                OnPropertyChanged(nameof(SelectedProject));
            }
        }

        public bool CanOpen => SelectedProject != null;

        /// <summary>
        /// Edit selected project
        /// </summary>
        public async void Edit()
        {
            if (CanEdit)
            {
                var vm = new ProjectEditViewModel(Database, SelectedProject);
                var result = await Parent.MainWindow.ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    // After the list is reloaded, an open tab for the project is looked up and
                    // reloaded so that it shows the edited values.
                    await LoadProjects(SelectedProject);
                    var tab = Program.MainWindowViewModel.FindProjectTab(SelectedProject,Database);
                    if (tab != null)
                        await tab.Reload();
                }
            }
        }

        public bool CanEdit => SelectedProject != null;

        /// <summary>
        /// Smaže vybraný projekt
        /// </summary>
        public async void Delete()
        {
            try
            {
                if (CanDelete)
                {
                    // The selection is copied into a list first, so later changes to
                    // SelectedProjects during the reload do not affect the loop or the state
                    // query.
                    var projects =
                        SelectedProjects.Cast<ProjectDto>()
                            .ToList();

                    string message;

                    // A single project is named in the confirmation text. Several are given by
                    // count, for example the ProjectPlusCount entry filled with "3".
                    if (projects.Count == 1)
                    {
                        message = LocalizationHelper.GetLocalized("ProjectPlusName", projects.First().Name);
                    }
                    else
                    {
                        message = LocalizationHelper.GetLocalized("ProjectPlusCount",projects.Count.ToString());
                    }

                    var result = await Parent.MainWindow.ShowDeleteDialog(message);
                    if (result.Type == DialogResultType.Yes)
                    {
                        var pd = await Parent.MainWindow.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing",true));




                        foreach (var project in projects)
                        {
                            var projectTab = Program.MainWindowViewModel.FindProjectTab(project,Database);
                            Parent.MainWindow.CloseTab(projectTab);
                        }

                        try
                        {
                            await Task.Run(async () =>
                            {
                                // Projects are not removed. Their state is set to RecordStates.Deleted
                                // in one query covering all selected Guids, run on a worker thread.
                                await Database.Queries.ProjectChangeState(projects.Select(x => x.Guid).ToList(), RecordStates.Deleted);
                            });

                            // The reload gets no project to select again, so the first remaining
                            // project in name order is selected, if any remain.
                            await LoadProjects();
                        }
                        finally
                        {
                            pd.CloseDialog();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and shown instead of rethrown, because an async void
                // method has no caller that could observe them.
                Log.Error(e);
                await Parent.MainWindow.ShowErrorDialog(e.Message);
            }
        }

        public bool CanDelete => SelectedProjectsCount > 0;

        public async void Export()
        {
            try
            {
                if (CanExport)
                {
                    var selectedProjects =
                        SelectedProjects.Cast<ProjectDto>()
                            .ToList();
                    // The selected projects are passed to the export dialog, and its result is not
                    // inspected.
                    using (var vm = new ExportViewModel(Database, selectedProjects))
                    {
                        await Parent.MainWindow.ShowDialog(vm);
                        vm.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Parent.MainWindow.ShowErrorDialog(e.Message);
            }
        }

        public bool CanExport => SelectedProjectsCount > 0;

        public async void Import()
        {
            try
            {
                var vm = new ImportViewModel(Database);
                var result = await Parent.MainWindow.ShowDialog(vm);
                // Only when the import dialog returns a list of project DTOs is the list reloaded.
                // The first imported project is selected, or the first project in name order when
                // that list is empty.
                if (result.Data is List<ProjectDto> projectsImported)
                {
                    await LoadProjects(projectsImported.FirstOrDefault());
                }

                vm.Dispose();
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Parent.MainWindow.ShowErrorDialog(e.Message);
            }
        }

        public async Task Refresh()
        {
            await LoadProjects(SelectedProject);
        }

        public async Task Search()
        {
            try
            {
                if (CanSearch)
                {
                    // The query runs on a worker thread while a progress dialog is shown. data
                    // stays null if the query returns null, and then nothing further happens.
                    var pd = await Parent.MainWindow.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Searching",true));
                    DataTable data = null;

                    try
                    {
                        await Task.Run(async () =>
                        {
                            data = await Database.Queries.SearchData(SearchText, EqualsSearch);
                        });
                    }
                    finally
                    {
                        pd.CloseDialog();
                    }

                    if (data != null)
                    {
                        // Zero hits show a warning and exactly one hit is opened at once. Two or
                        // more are listed in a dialog, and the row picked there is opened on Ok.
                        switch (data.Rows.Count)
                        {
                            case 0:
                                await Parent.MainWindow.ShowWarningDialog(LocalizationHelper.GetLocalized("Messages.NothingFound",true));
                                break;
                            case 1:
                                await OpenSearchResult(data.Rows[0]);
                                break;
                            default:
                            {
                                var vm = new SearchResultsViewModel(data);
                                var result = await Parent.MainWindow.ShowDialog(vm);
                                if (result.Type == DialogResultType.Ok)
                                {
                                    await OpenSearchResult(vm.SelectedRow.Row);
                                }

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await Parent.MainWindow.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Both null and an empty string disable searching. Text made only of spaces still counts
        /// as searchable.
        /// </summary>
        public bool CanSearch => !string.IsNullOrEmpty(SearchText);

        /// <summary>
        /// Runs Search from an async void entry point, and Search catches and reports its own
        /// errors.
        /// </summary>
        public async void SearchEnter()
        {
            await Search();
        }

        public async Task Init()
        {
            if (!_initialized)
            {
                _initialized = true;
                // Recent databases are listed before the first load. The history subscription
                // after the load keeps that list current.
                LoadRecentDatabases();

                //Načtení projektů
                await LoadProjects();

                Program.Settings.DatabaseHistory.CollectionChanged += DatabaseHistory_CollectionChanged;
            }
        }

        public async void ProjectDoubleClick()
        {
            await Open();
        }

        /// <summary>
        /// Aktualizuje počet položek invetnáže v daném projektu
        /// </summary>
        public async Task UpdateInventoryItemsCount()
        {
            // The count query uses a repository from GetRepository that is disposed when the
            // worker task ends, apart from the shared Repository. With no selection the count is
            // 0.
            var project = SelectedProject;
            var count = 0;
            await Task.Run(async () =>
            {
                //vytvoření a uložení repozitáře
                using var repo = GetRepository();
                count = (project != null) ? await project.GetItemsCount(repo) : 0;
            });
            if (Equals(project, SelectedProject))
                SelectedProjectInventoryItemsCount = count;
        }

        public async Task LoadProjects(ProjectDto selectedProject = null)
        {
            // Loading is cleared at the end even when the load fails, because the catch block
            // below does not rethrow.
            Loading = true;

            try
            {
                ResetRepository();

                var projectDtos = new List<ProjectDto>();
                await Task.Run(async () =>
                {
                    //načtení projektů zkombinované s pomocí LINQ
                    var projects = await Repository.GetQueryable<Data.Models.Project>()
                        .Include(x => x.ProjectSettings)
                        .ToListAsync();
                    foreach (var source in projects)
                        projectDtos.Add(ProjectDto.Create(source));

                    //zapsat jména projektů i do databáze - kvůli hledání
                    if (Program.Settings.DatabaseHistory.Contains(Database))
                    {
                        // Only a database already in the history gets its naturally sorted project
                        // names stored. It is then added to the history again, and
                        // LoadRecentDatabases rebuilds the recent list.
                        Database.Projects = projects.Select(x => x.Name).OrderBy(x => x, _comparer).ToList();
                        Program.Settings.DatabaseHistory.Add(Database);
                        LoadRecentDatabases();
                    }
                });

                //vytvoření projektů v ViewModelu
                Projects = new SortedObservableCollection<ProjectDto>(projectDtos,
                    Comparer<ProjectDto>.Create((x, y) => _comparer.Compare(x.Name, y.Name)));

                //změna vybraného projektu
                var projectEdited = selectedProject == null
                    ? null
                    : Projects.Where(x => x.Guid == selectedProject.Guid).FirstOrDefault();

                // The requested project is matched by Guid because the list holds newly created
                // DTOs. The old selection is cleared first. Without a match the first project in
                // name order is selected, and an empty list selects nothing.
                SelectedProjects.Clear();
                if (projectEdited != null)
                {
                    SelectedProjects.Add(projectEdited);
                }
                else
                {
                    if (Projects.Count > 0)
                        SelectedProjects.Add(Projects.First());
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }

            Loading = false;
        }

        private void LoadRecentDatabases()
        {
            // RDBMS databases are always listed, and SQLite ones only while their file exists.
            // Because && binds tighter than ||, the file check applies only to the SQLite case, so
            // a SQLite entry whose file was deleted is left out.
            RecentDatabases = Program.Settings.DatabaseHistory.Where(x => x.Type == DatabaseType.PostgreSQL
                                                           || x.Type == DatabaseType.SQLite
                                                           && System.IO.File.Exists(((SQLite)x).Path))
                .ToObservableCollection();
        }

        private void DatabaseHistory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadRecentDatabases();
        }

        private async Task OpenSearchResult(DataRow searchResult)
        {
            if (searchResult != null)
            {
                // The project is opened first. Then the inventory item is shown if an item Guid is
                // present, and otherwise the level if a level Guid is present.
                var inventoryItemGuid = searchResult["InventoryItemGuid"].ConvertDbValue<Guid?>();
                var levelGuid = searchResult["LevelGuid"].ConvertDbValue<Guid?>();
                var projectGuid = searchResult["ProjectGuid"].ConvertDbValue<Guid?>();
                if (projectGuid == null)
                    return;
                await OpenProject(projectGuid.Value);
                if (SelectedProject?.Guid != projectGuid)
                    return;

                // The tab is looked up for SelectedProject, which OpenProject has just set. The
                // loop checks Initialized every 300 ms so that the item or level is shown only
                // after the detail view has finished loading.
                var pdvm = Program.MainWindowViewModel.FindProjectTab(SelectedProject,Database);
                if (pdvm == null)
                    return;
                //počkat až se načte pdvm
                while (!pdvm.Initialized)
                {
                    await Task.Delay(300);
                }

                if (inventoryItemGuid != null)
                    await pdvm.ShowInventoryItem(inventoryItemGuid.Value);
                else if (levelGuid != null)
                    pdvm.ShowLevel(levelGuid.Value);
            }
        }

        private async Task OpenProject(Guid projectGuid)
        {
            // The selection is cleared and set to this single project, so the CollectionChanged
            // handler makes it SelectedProject before Open runs. A Guid not in the loaded list
            // does nothing.
            var project = Projects.Where(x => x.Guid == projectGuid).FirstOrDefault();
            if (project != null)
            {
                SelectedProjects.Clear();
                SelectedProjects.Add(project);
                await Open();
            }
        }

        /// <summary>
        /// Unsubscribing from the long-lived settings history keeps the history from holding this
        /// view model and stops recent-list reloads after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                Program.Settings.DatabaseHistory.CollectionChanged -= DatabaseHistory_CollectionChanged;
            }
        }
    }
}
