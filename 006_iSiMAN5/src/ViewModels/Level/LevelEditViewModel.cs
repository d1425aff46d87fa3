/*
 * Drives the dialog that creates or edits one level in the hierarchy and saves it to the database.
 * For a new level, the constructor builds an unsaved Level under the given parent, using the
 * project's level definition one depth below it; for an edit it keeps the given Level. Init
 * reloads the definition or the whole level, sets the title, and fills the categories with a
 * General page and, only for existing levels, an Attachments page. Save reloads, lets the
 * categories write their changes, attaches the parent and definition for new levels, inserts,
 * saves and closes with the Level.
 */
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.DataTemplates;
using iSiMAN5.ViewModels.Global;

namespace iSiMAN5.ViewModels.Level
{
    internal class LevelEditViewModel : DialogViewModelBase
    {
        private readonly bool _new;
        private readonly ProjectDto _project;
        private Data.Models.Level _level;
        private CategoriesViewModel _categoriesVM;

        /// <summary>
        /// edit defaults to false, so a caller that omits it creates a new level under level.
        /// </summary>
        public LevelEditViewModel(IDatabase database, Data.Models.Level level, ProjectDto project, bool edit = false) : base(database)
        {
            _project = project;
            _new = !edit;
            if (_new)
            {
                // data for new object
                var depth = level?.LevelSettings?.Depth ?? 0;
                var settings = _project.GetLevelSettings(depth + 1);
                Level = new Data.Models.Level
                {
                    ParentLevel = level,
                    LevelSettings = settings
                };
            }
            else
            {
                Level = level;
            }
        }



        public Data.Models.Level Level
        {
            get { return _level; }
            private set
            {
                if (Equals(_level, value)) { return; }
                _level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        public CategoriesViewModel CategoriesVM
        {
            get { return _categoriesVM; }
            set
            {
                if (Equals(_categoriesVM, value)) { return; }
                _categoriesVM = value;
                OnPropertyChanged(nameof(CategoriesVM));
            }
        }

        // events
        public async void Save()
        {
            if (!CanSave) { return; }

            var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData", true));
            try
            {
                // The repository is reset before anything is loaded, so every entity used below
                // comes through the repository that SaveAsync later uses.
                ResetRepository();

                if (!_new)
                {
                    // Editing reloads the level with its definition's UDF settings and its UDF
                    // data, so the category saves act on entities from the current repository
                    // rather than the instance loaded in Init.
                    Level = await Repository.GetQueryable<Data.Models.Level>()
                        .Where(x => x.Guid == Level.Guid)
                        .Include(x => x.LevelSettings.UdfSettings)
                        .Include(x => x.UdfData)
                        .FirstOrDefaultAsync();
                }

                // The categories write their changes into Level before the parent and definition
                // lookups below.
                CategoriesVM.Save();

                if (_new)
                {
                    if (Level.ParentLevel != null)
                    {
                        // The parent and the definition are replaced by instances fetched through
                        // this repository before Insert; if either is missing from the database,
                        // the save stops with an error.
                        Level.ParentLevel = await Repository.GetAsync<Data.Models.Level>(Level.ParentLevel.Guid);
                        if (Level.ParentLevel == null)
                        {
                            pd.CloseDialog();
                            await ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.ParentLevelNotFound", true));
                            return;
                        }
                    }

                    Level.LevelSettings = await Repository.GetAsync<LevelSettings>(Level.LevelSettings.Guid);
                    if (Level.LevelSettings == null)
                    {
                        pd.CloseDialog();
                        await ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.LevelSettingsNotFound", true));
                        return;
                    }

                    Repository.Insert(Level);
                }

                // An edit has no insert, so SaveAsync persists only the changes the categories
                // made to the reloaded Level.
                await Repository.SaveAsync();
            }
            catch (Exception ex)
            {
                // A failure is logged and shown, and the dialog stays open.
                Log.Error(ex);
                pd.CloseDialog();
                await ShowErrorDialog(ex.Message);
                return;
            }

            pd.CloseDialog();
            // Data carries the saved Level back to the caller.
            Controller.CloseDialog(new DialogResult{ Type = DialogResultType.Ok, Data = Level});
        }

        // can execute
        public bool CanSave => IsValid;

        // methods
        public async void Init()
        {
            if (_new)
            {
                // The definition taken from the project DTO is replaced by one loaded by GUID,
                // whose Name goes into the title.
                Level.LevelSettings = await Repository.GetAsync<LevelSettings>(Level.LevelSettings.Guid);
                LocalizationHelper.Localize(this, "NewLevelTitle", nameof(Title), Level.LevelSettings.Name);
            }
            else
            {
                Level = await Repository.GetQueryable<Data.Models.Level>()
                    .Where(x => x.Guid == Level.Guid)
                    .Include(x => x.LevelSettings.UdfSettings)
                    .Include(x => x.UdfData)
                    .FirstOrDefaultAsync();

                LocalizationHelper.Localize(this, "EditLevelTitle", nameof(Title), Level.LevelSettings.Name, Level.Name);
            }

            CategoriesVM = new CategoriesViewModel();
            // The categories' validity is copied into this dialog's IsValid, which the next
            // handler relays as CanSave.
            CategoriesVM.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    IsValid = CategoriesVM.IsValid;
                }
            };

            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanSave));
                }
            };

            var general = new LevelEditGeneralViewModel(this, Database);
            // Only the General category gets a Save delegate; the Attachments category has none.
            var generalCategory = new Category("General")
            {
                Content = general,
                Save = general.Save
            };
            CategoriesVM.Categories.Add(generalCategory);

            // The attachments page is keyed by the level's Guid and is added only when an existing
            // level is edited.
            if (!_new)
            {
                var am = new Category("Attachments")
                {
                    Content = new AttachmentsViewModel(this, Data.Models.Attachment.AttachmentTypes.Level, Level.Guid, _project, Database)
                };
                CategoriesVM.Categories.Add(am);
            }
        }
    }
}
