/*
 * Lets the user pick one level of a set depth from a tree of a project's levels. Init loads all
 * projects and preselects the project passed to the constructor. Every change of SelectedProject
 * runs LoadLevels through the PropertyChanged handler. LoadLevels computes AllowedDepth from the
 * project's maximum level depth and _reverseDepth. It loads levels down to that depth and links
 * them under a root node named after the project. Ok closes the dialog with the chosen LevelDto
 * only when its depth equals AllowedDepth.
 */
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.ViewModels.Level
{
    /// <summary>
    ///     Výber úrovne
    /// </summary>
    internal class LevelChooserViewModel : DialogViewModelBase
    {
        private Guid _projectGuid;
        /// <summary>
        /// The level to preselect. It is cleared after the first database load, so switching
        /// projects later does not select it again.
        /// </summary>
        private Guid? _levelGuid;
        /// <summary>
        /// LoadLevels subtracts this and 1 from the maximum depth. For example, with a maximum of
        /// 4, the default -1 gives AllowedDepth 4, 0 gives 3 and 1 gives 2.
        /// </summary>
        private readonly int _reverseDepth;
        private List<ProjectDto> _projects;

        public LevelChooserViewModel(IDatabase database, Guid projectGuid, Guid? levelGuid, int reverseDepth = -1) : base(database)
        {
            LocalizationHelper.Localize(this, "SelectLevel", "Title");
            _projectGuid = projectGuid;
            _levelGuid = levelGuid; //hladaný GUID
            _reverseDepth = reverseDepth; //Urči o koľko od minimálnej máx. úrovne sa môžeme odčítať
            // Every change of SelectedProject reloads the tree, including the assignment made in
            // Init. LoadLevels catches its own exceptions, so this async handler does not throw.
            PropertyChanged += async (o, e) =>
            {
                if (e.PropertyName == nameof(SelectedProject))
                {
                    await LoadLevels();
                }
            };
        }

        public List<ProjectDto> Projects
        {
            get { return _projects; }
            set
            {
                if (Equals(Projects, value))
                {
                    return;
                }
                _projects = value;
                OnPropertyChanged("Projects");
            }
        }

        private ProjectDto _selectedProject;
        [RequiredLocalized]
        public ProjectDto SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                if (Equals(_selectedProject, value))
                {
                    return;
                }
                _selectedProject = value;
                OnPropertyChanged("SelectedProject");
            }
        }

        private List<LevelDto> _levels;
        public List<LevelDto> Levels
        {
            get { return _levels; }
            set
            {
                if (Equals(Levels, value))
                {
                    return;
                }
                _levels = value;
                OnPropertyChanged("Levels");
            }
        }

        private LevelDto _selectedLevel;

        /// <summary>
        ///     Vybraná úroveň
        /// </summary>
        public LevelDto SelectedLevel
        {
            get { return _selectedLevel; }
            set
            {
                if (Equals(_selectedLevel, value))
                {
                    return;
                }
                _selectedLevel = value;
                // CanOk depends on SelectedLevel, so its change is raised here as well as for
                // AllowedDepth.
                OnPropertyChanged("CanOk");
                OnPropertyChanged("SelectedLevel");
            }
        }

        private int _allowedDepth;
        /// <summary>
        ///     Povolená hĺbka pre výber úrovne
        /// </summary>
        public int AllowedDepth
        {
            get { return _allowedDepth; }
            // Only LoadLevels sets this, each time the project changes.
            private set
            {
                if (_allowedDepth == value)
                {
                    return;
                }
                _allowedDepth = value;
                OnPropertyChanged("CanOk");
                OnPropertyChanged("AllowedDepth");
            }
        }

        /// <summary>
        ///     Ok
        /// </summary>
        public void Ok()
        {
            // When the selection is invalid, Ok does nothing and the dialog stays open.
            if (CanOk)
            {
                // The selected LevelDto goes back to the caller in Data.
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = SelectedLevel });
            }
        }

        /// <summary>
        ///     Dá sa uložiť
        /// </summary>
        public bool CanOk
        {
            // For example, with AllowedDepth 2 only nodes of depth 2 can be confirmed. Nodes of
            // depth 1 are there only to navigate.
            get { return SelectedLevel != null && SelectedLevel.Depth == AllowedDepth; }
        }

        /// <summary>
        ///     Inicializácia
        /// </summary>
        public async void Init()
        {
            try
            {
                StartLoading();
                List<ProjectDto> projects = new List<ProjectDto>();
                // The list is filled inside the background task and assigned to Projects only
                // after the await returns.
                await Task.Run(async () =>
                {
                    // Projects are sorted by name and loaded together with their project and level
                    // settings in one query.
                    List<Data.Models.Project> models = await Repository.GetQueryable<Data.Models.Project>().Include(x => x.ProjectSettings).Include(x => x.ProjectSettings.LevelSettings).OrderBy(x => x.Name).ToListAsync();
                    foreach (Data.Models.Project model in models)
                    {
                        projects.Add(ProjectDto.Create(model));
                    }
                });

                Projects = projects;
                // If no project has _projectGuid, nothing is selected and no levels are loaded.
                SelectedProject = Projects.FirstOrDefault(x => x.Guid == _projectGuid); //Automaticky sa načítajú záznamy cez SelectedProject prop.changed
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
        }

        /// <summary>
        ///     Nahrá úrovne do GUI na základe vybraného projektu
        /// </summary>
        private async Task LoadLevels()
        {
            try
            {
                // Reset first, so that with no project or a negative AllowedDepth the empty list
                // becomes null further below.
                Levels = new List<LevelDto>();
                if (SelectedProject != null)
                {
                    StartLoading();

                    //Max. hĺbka na verch--------------
                    AllowedDepth = SelectedProject.GetMaxLevelDepth() - _reverseDepth - 1;
                    // A negative depth, for example a maximum of 2 with _reverseDepth 2, gives -1
                    // and shows no tree at all.
                    if (AllowedDepth >= 0)
                    {
                        // The root is built in memory and is not read from the database. It has
                        // depth 0.
                        LevelDto root = new LevelDto(null) { Name = SelectedProject.Name, Depth = 0, IsExpanded = true }; //root uzol - nie je priamo zobrazený v GUI da sa však na neho nabindovať, alebo cez FirstORDEF si od neho vypýtať deti
                        LevelDto toSelect = null;
                        //-----------------------------

                        if (AllowedDepth >= 1) //ak je iba root, tak sa nepotrebujeme dotazúvať na DB
                        {
                            await Task.Run(async () =>
                            {
                                Dictionary<Guid, LevelDto> loaded = new Dictionary<Guid, LevelDto>(); //mapa
                                // Loads the project's levels up to AllowedDepth, ordered by depth,
                                // so each parent is in the map before its children.
                                List<Data.Models.Level> models = await Repository.GetQueryable<Data.Models.Project>().Where(x => x.Guid == SelectedProject.Guid)
                                    .SelectMany(x => x.ProjectSettings.LevelSettings.SelectMany(y => y.Levels)).Include(x => x.LevelSettings)
                                    .Where(x => x.LevelSettings.Depth <= AllowedDepth).OrderBy(x => x.LevelSettings.Depth).ToListAsync();

                                foreach (Data.Models.Level model in models)
                                {
                                    LevelDto dto = LevelDto.Create(model);
                                    if (model.ParentLevel == null) //priama úroveň projektu
                                    {
                                        root.AddChild(dto); //pridať k root uzlu
                                    }
                                    else
                                    {
                                        // Relies on the depth order. A parent missing from the map
                                        // throws KeyNotFoundException, which the catch below
                                        // reports.
                                        loaded[model.ParentLevel.Guid].AddChild(dto);
                                    }
                                    // Registered after it is attached, so levels that come later
                                    // can find it as their parent.
                                    loaded.Add(dto.Guid, dto);
                                }

                                // The level is only looked up inside the task and is marked as
                                // selected after the await.
                                if (_levelGuid.HasValue)
                                {
                                    if (loaded.ContainsKey(_levelGuid.Value))
                                    {
                                        toSelect = loaded[_levelGuid.Value];
                                    }
                                    // Cleared whether or not the level was found, so the
                                    // preselection is tried only once.
                                    _levelGuid = null;
                                }
                            });
                        }

                        // A list with the single root. The tree shows the root's children.
                        Levels = new List<LevelDto> { root };
                        if (toSelect != null)
                        {
                            toSelect.IsSelected = true;
                        }
                    }
                }

                // The list is still empty only when no project is selected or AllowedDepth is
                // negative, since otherwise it holds the root.
                if (Levels.Count == 0) //Ak neboli načítané žiadne úrovne, tak aj TreeGrid dá hodnotu na null. Vďaka tomu je v TreeUtils configurovany default prázdny text.
                {
                    Levels = null;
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
        }
    }
}
