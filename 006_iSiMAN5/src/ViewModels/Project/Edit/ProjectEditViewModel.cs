/*
 * Drives the dialog that creates or edits a project. The constructor either builds a new project
 * with three default levels or takes an existing ProjectDto. Init then reloads an existing project
 * and fills CategoriesVM with one category per page. Save calls CategoriesVM.Save, so the pages
 * write into the shared ProjectDto (as ProjectEditTableCommentsViewModel.Save does). It then
 * inserts the project through CreateProject, or updates it, and closes the dialog with the DTO as
 * the result. Init must finish before Save, because Save uses CategoriesVM and CreateProject needs
 * the default-data page that only Init creates. Validity flows from CategoriesVM.IsValid into
 * IsValid and then into CanSave.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AutoMapper;
using log4net;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.DataTemplates;
using static iSiMAN5.App.Program;
using iSiMAN5.ViewModels.Global;
using iSiMAN5.ViewModels.Level;
using iSiMAN5.ViewModels.Project.Detail;
using iSiMAN5.ViewModels.Global.Queries;
using iSiMAN5.ViewModels.Global.Charts;

namespace iSiMAN5.ViewModels.Project.Edit
{
    public class ProjectEditViewModel : DialogViewModelBase
    {
        /// <summary>
        /// True only when the constructor that takes no project is used. It selects insert or
        /// update in Save, and decides which pages Init adds: default data only for new projects,
        /// attachments only for existing ones.
        /// </summary>
        private readonly bool _new;

        /// <summary>
        /// Assigned only by Init for a new project; CreateProject throws if it is still null.
        /// </summary>
        private ProjectEditDefaultDataViewModel _defaultDataVm;

        private ProjectDto _projectDto;
        private CategoriesViewModel _categoriesVm;

        #region Constructors
        public ProjectEditViewModel(IDatabase database)
            : base(database)
        {
            _new = true;

            // Create a new project and initialize level settings
            Data.Models.Project model = new Data.Models.Project
            {
                ProjectSettings = new ProjectSettings
                {
                    ProjectMapSettings = new ProjectMapSettings()
                }
	
            };

            // Depths 1 to 3 with localized names give every new project three levels, which the
            // Levels page can then change.
            model.ProjectSettings.LevelSettings.Add(new LevelSettings
            {
                Name = LocalizationHelper.GetLocalized("DefaultLevel1Name"),
                Depth = 1
            });
            model.ProjectSettings.LevelSettings.Add(new LevelSettings
            {
                Name = LocalizationHelper.GetLocalized("DefaultLevel2Name"),
                Depth = 2
            });
            model.ProjectSettings.LevelSettings.Add(new LevelSettings
            {
                Name = LocalizationHelper.GetLocalized("DefaultLevel3Name"),
                Depth = 3
            });

            // The DTO wraps this unsaved model, which CreateProject later inserts as
            // ProjectDto.ModelObject.
            ProjectDto = ProjectDto.Create(model);
        }

        public ProjectEditViewModel(IDatabase database, ProjectDto project)
            : base(database)
        {
            // The passed DTO is used only for its Guid until Init reloads the project with its
            // settings and replaces ProjectDto.
            ProjectDto = project;
        }
        #endregion

        #region Properties
        public ProjectDto ProjectDto
        {
            get { return _projectDto; }
            private set
            {
                if (Equals(_projectDto, value)) return;
                _projectDto = value;
                OnPropertyChanged("ProjectDto");
            }
        }

        public CategoriesViewModel CategoriesVM
        {
            get { return _categoriesVm; }
            set
            {
                if (Equals(_categoriesVm, value)) return;
                _categoriesVm = value;
                OnPropertyChanged("CategoriesVM");
            }
        }
        #endregion

        /// <summary>
        /// Does nothing unless CanSave. The database work runs inside Task.Run while the progress
        /// dialog is shown. On an exception, the error is logged and shown, and the method returns
        /// before closing the window, so the dialog stays open for another attempt.
        /// </summary>
        public async void Save()
        {
            if (CanSave)
            {
                // Shows busy indicator
                ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData"));

                try
                {
                    // Perform update asynchronously
                    await Task.Run(async () =>
                    {
                        // Stays false for new projects, so the multimedia rename runs only after
                        // an update.
                        bool nameChanged = false;

                        // Save all categories
                        CategoriesVM.Save();
                        
                        // Perform CREATE if project is NEW or UPDATE if the project is EXISTING
                        if (_new)
                        {
                            await CreateProject();
                        }
                        else
                        {
                            // Compared before MapToModelObject copies the DTO into the model;
                            // after that copy, both names would match and a rename would go
                            // unnoticed.
                            nameChanged = ProjectDto.Name != ProjectDto.ModelObject.Name;

                            ProjectDto.MapToModelObject();
                            Repository.Update(ProjectDto.ModelObject);

                            await Repository.SaveAsync();
                        }

                        if (nameChanged)
                        {
                            // Reached only after the update has been saved, and passes the model
                            // that already carries the new name.
                            Database.Multimedia.UpdateProjectName(ProjectDto.ModelObject);
                        }
                    });
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    // Close busy indicator
                    pd.CloseDialog();
                    await ShowErrorDialog(e.Message);
                    // Allow to edit project again
                    return;
                }

                // Close busy indicator
                pd.CloseDialog();

                // Close window and return result
                Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok,
                    Data = ProjectDto
                });
            }
        }

        public bool CanSave
        {
            get
            {
                // Mirrors IsValid, which Init keeps in step with CategoriesVM.IsValid.
                return IsValid;
            }
        }

        public async void Init()
        {
            // Loading stays true while the project is reloaded and the pages are built, and is
            // reset only at the very end.
            Loading = true;

            if (_new)
            {
                Title = LocalizationHelper.GetLocalized("NewProjectTitle");
            }
            else
            {
                // Reloads the project by Guid with its level settings, their UDF settings and
                // options, and the project-level UDF settings all eagerly included, so the pages
                // can read them without further queries. FirstOrDefault gives null if no project
                // has that Guid.
                await Task.Run(() =>
                {
                    // Get project - add includes
                    var model = Repository.GetQueryable<Data.Models.Project>()
                        .Where(x => x.Guid == ProjectDto.Guid)
                        .Include(x => x.ProjectSettings.LevelSettings)
                        .Include(x => x.ProjectSettings.LevelSettings.Select(y => y.UdfSettings))
                        .Include(x => x.ProjectSettings.LevelSettings.Select(y => y.UdfSettings.Select(z => z.UdfOptions)))
                        .Include(x => x.ProjectSettings.UdfSettings)
                        .Include(x => x.ProjectSettings.UdfSettings.Select(y => y.UdfOptions))
                        .FirstOrDefault();

                    ProjectDto = ProjectDto.Create(model);
                });
                
                // The reloaded project's name is passed as the format argument of the localized
                // title.
                Title = LocalizationHelper.GetLocalized("EditProjectTitle", new string[] { ProjectDto.Name });
            }

            // Init categories
            CategoriesVM = new CategoriesViewModel();

            // Copies page validity into the dialog's IsValid; the handler below then raises
            // CanSave, so anything bound to it re-evaluates.
            CategoriesVM.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == "IsValid")
                {
                    IsValid = CategoriesVM.IsValid;
                }
            };

            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == "IsValid")
                {
                    OnPropertyChanged("CanSave");
                }
            };
            
            // Inserting general categories
            ProjectEditGeneralViewModel projGen = new ProjectEditGeneralViewModel(this, Database);
            // Each category pairs a page view model with its Save delegate, which
            // CategoriesVM.Save is the entry point for.
            Category catGen = new Category("General")
            {
                Content = projGen,
                Save = projGen.Save
            };
            CategoriesVM.Categories.Add(catGen);

            // Insert default data category only if the project is being created
            if (_new)
            {
                _defaultDataVm = new ProjectEditDefaultDataViewModel(this, Database);
                // No Save delegate is given: CreateProject reads the modes and paths from
                // _defaultDataVm directly.
                Category catDefaultData = new Category("DefaultData")
                {
                    Content = _defaultDataVm
                };
                CategoriesVM.Categories.Add(catDefaultData);
            }

            // Table comments
            ProjectEditTableCommentsViewModel tableComments = new ProjectEditTableCommentsViewModel(this, Database);
            Category catComments = new Category("TableComments")
            {
                Content = tableComments,
                Save = tableComments.Save
            };
            CategoriesVM.Categories.Add(catComments);

            // Project specific settings
            ProjectEditProjectSettingsViewModel projectSettings = new ProjectEditProjectSettingsViewModel(this, Database);
            Category catSettings = new Category("ProjectSettings")
            {
                Content = projectSettings,
                Save = projectSettings.Save
            };
            CategoriesVM.Categories.Add(catSettings);

            // Project levels settings
            LevelSettingsViewModel levelsVm = new LevelSettingsViewModel(this, Database);
            // Awaited before the Levels category and the remaining categories are added, so the
            // levels are loaded first.
            await levelsVm.LoadLevels();

            Category catLevels = new Category("Levels")
            {
                Content = levelsVm,
                Save = levelsVm.Save
            };
            CategoriesVM.Categories.Add(catLevels);


            // Project attachments
            if (!_new)
            {
                // Added only for existing projects, keyed by the project's Guid and given no Save
                // delegate.
                Category catAttachments = new Category("Attachments")
                {
                    Content = new AttachmentsViewModel(this, default(Attachment.AttachmentTypes), ProjectDto.Guid, ProjectDto, Database)
                };
                CategoriesVM.Categories.Add(catAttachments);
            }

            // UDF
            ProjectEditUdfsViewModel udfVm = new ProjectEditUdfsViewModel(this, Database);
            Category catUdf = new Category("UserDefinedFields")
            {
                Content = udfVm,
                Save = udfVm.Save
            };
            CategoriesVM.Categories.Add(catUdf);


            // Mendatory fields
            ProjectEditMandatoryFieldsViewModel mandatoryFieldsVm = new ProjectEditMandatoryFieldsViewModel(this, Database);
            Category catMandatoryFields = new Category("MandatoryFields")
            {
                Content = mandatoryFieldsVm,
                Save = mandatoryFieldsVm.Save
            };
            CategoriesVM.Categories.Add(catMandatoryFields);

            Loading = false;
        }

        /// <summary>
        /// Resolves the default-data choices into data strings before anything is inserted, so any
        /// exception there occurs before the project row is added. It then inserts the project and
        /// saves once, so the project exists before the imports that reference its Guid and lookup
        /// tables. Finally it imports the chosen lookup tables, queries and charts and saves again.
        /// </summary>
        private async Task CreateProject()
        {
            // Thrown when Save reaches creation without Init having built the default-data page.
            if (_defaultDataVm == null)
            {
                throw new InvalidOperationException("Default data view model not initialized");
            }

            // Lookuptable data
            string lookuptableData = LookuptableManagerViewModel.GetLookuptablesData(_defaultDataVm.LookuptablesMode, _defaultDataVm.CustomLookuptablePath);

            string queriesData = QueryManagerViewModel.GetQueriesData(_defaultDataVm.QueriesMode,
                _defaultDataVm.CustomQueriesPath);
            string chartsData = ChartManagerViewModel.GetChartsData(_defaultDataVm.ChartsMode,
                _defaultDataVm.CustomChartsPath);

            // Insert project model
            ProjectDto.CreatedDate = DateTime.Now;
            // Copies the DTO edits, including the CreatedDate set just above, into the model that
            // is inserted.
            ProjectDto.MapToModelObject();

            Repository.Insert(ProjectDto.ModelObject);

            await Repository.SaveAsync();

            // Import default data
            if (lookuptableData != null)
            {
                LookuptableManagerViewModel.ImportLookuptables(lookuptableData, ProjectDto.GetAllLookuptables(), Repository);
            }

            if (queriesData != null)
            {
                // Import queries to project level
                QueryManagerViewModel.ImportQueries(queriesData, Repository, ProjectDto.Guid, false);
            }

            if (chartsData != null)
            {
                // Import charts to project level
                ChartManagerViewModel.ImportCharts(chartsData, Repository, ProjectDto.Guid, false);
            }

            // Commits the imported data; the project itself was already committed by the first
            // SaveAsync.
            await Repository.SaveAsync();
        }
    }
}
