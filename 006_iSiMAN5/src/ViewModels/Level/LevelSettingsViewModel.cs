/*
 * Manages the ordered list of level definitions on the project edit screen. LoadLevels copies the
 * project model's LevelSettings, sorted by Depth, into DTOs. New, Edit and Delete change that list
 * through LevelSettingsEditViewModel dialogs and renumber depths from list position. Save pushes
 * the DTOs back into the model, merges them through the parent's repository, and issues deletes
 * for every level setting, UDF setting and UDF option flagged ToDelete. New is refused while the
 * project has inventory items, and Delete while levels exist at or below the selected depth; both
 * checks run before and after the dialog.
 */
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Extensions;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Project.Edit;
// ReSharper disable UnusedMember.Local

namespace iSiMAN5.ViewModels.Level
{
    public class LevelSettingsViewModel : ViewModelBase, IChild<ProjectEditViewModel>
    {
        private ProjectEditViewModel _parent;
        private ObservableCollection<LevelSettingsDto> _levelSettings;
        private LevelSettingsDto _selectedLevelSettings;

        public LevelSettingsViewModel(ProjectEditViewModel parent, IDatabase database) : base(database)
        {
            Parent = parent;
        }

        // properties
        public ProjectEditViewModel Parent
        {
            get { return _parent; }
            private set
            {
                if (Equals(_parent, value)) { return; }
                _parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }
        /// <summary>
        /// Revalidation on add or remove is wired only to the collection that LoadLevels creates; a
        /// collection assigned through this setter gets no such handler.
        /// </summary>
        public ObservableCollection<LevelSettingsDto> LevelSettings
        {
            get { return _levelSettings; }
            set
            {
                if (Equals(LevelSettings, value)) { return; }
                _levelSettings = value;
                OnPropertyChanged(nameof(LevelSettings));
            }
        }

        /// <summary>
        /// The validator checks the list, not the selection: it fails whenever LevelSettings is
        /// null or empty, so a project needs at least one level definition.
        /// </summary>
        [CustomValidation(typeof(LevelSettingsViewModel), nameof(ValidateSelectedLevelSettings))]
        public LevelSettingsDto SelectedLevelSettings
        {
            get { return _selectedLevelSettings; }
            set
            {
                if (Equals(_selectedLevelSettings, value)) { return; }
                _selectedLevelSettings = value;
                // CanEdit and CanDelete depend only on whether a selection exists, so they are
                // raised again on every change.
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(SelectedLevelSettings));
            }
        }

        // events
        public async void New()
        {
            if (!CanNew) { return; }

            // The check runs before the dialog to stop early, and again after it, because items
            // may have been added while the dialog was open.
            if (await HasInventoryItems()) { return; }

            var vm = new LevelSettingsEditViewModel(Database);

            var result = await ShowDialog(vm);
            if (result.Type != DialogResultType.Ok) { return; }

            if (await HasInventoryItems()) { return; }

            // The new DTO goes to the end, so RecalculateDepths gives it depth equal to Count; for
            // example, a fourth entry gets depth 4.
            LevelSettings.Add(vm.LevelSettings);
            RecalculateDepths();
            SelectedLevelSettings = vm.LevelSettings;
        }

        public async Task Edit()
        {
            if (!CanEdit) { return; }

            var vm = new LevelSettingsEditViewModel(Database, SelectedLevelSettings);

            var result = await ShowDialog(vm);
            if (result.Type != DialogResultType.Ok) { return; }

            // Editing changes the selected DTO in place, so the list needs no update; depths are
            // only reset from position, as after any other change.
            RecalculateDepths();
        }

        public async void Delete()
        {
            if (!CanDelete) { return; }
            // Passing the selected depth as the starting depth means levels at that depth or any
            // deeper one block the delete. For example, deleting depth 2 of 3 is refused if a
            // level exists at depth 2 or 3.
            if (await HasLevels(SelectedLevelSettings.Depth)) { return; }

            var result = await ShowDeleteDialog(LocalizationHelper.GetLocalized("LevelPlusName", SelectedLevelSettings.Name));
            if (result.Type != DialogResultType.Yes) { return; }

            // Checked again after confirmation, because levels may have been created while the
            // question was shown.
            if (await HasLevels(SelectedLevelSettings.Depth)) { return; }
            
            LevelSettings.Remove(SelectedLevelSettings);
            // Removing an entry from the middle moves later entries up one depth; for example,
            // deleting depth 2 turns the old depth 3 into depth 2.
            RecalculateDepths();
            // The selection falls back to the first entry, or to null once the list is empty,
            // which disables Edit and Delete.
            SelectedLevelSettings = LevelSettings.FirstOrDefault();
        }

        // can execute
        public bool CanNew => true;
        public bool CanEdit => SelectedLevelSettings != null;
        public bool CanDelete => SelectedLevelSettings != null;

        // validations
        public static ValidationResult ValidateSelectedLevelSettings(object o, ValidationContext context)
        {
            // The validator is static, so it takes the view model from the validation context; the
            // validated value o is ignored.
            var vm = (LevelSettingsViewModel) context.ObjectInstance;
            if (vm.LevelSettings == null || vm.LevelSettings.Count == 0)
            {
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.LevelRequired", true), new List<string> { nameof(ValidateSelectedLevelSettings) });
            }

            return ValidationResult.Success;
        }

        // methods
        public async void DoubleClickItem()
        {
            await Edit();
        }

        public async Task LoadLevels()
        {
            var levelSettings = new ObservableCollection<LevelSettingsDto>();

            // Only the loop runs on a worker thread, filling a collection nothing is bound to yet;
            // it is assigned to the property afterwards.
            await Task.Run(() =>
            {
                foreach (var level in Parent.ProjectDto.ModelObject.ProjectSettings.LevelSettings.OrderBy(x => x.Depth))
                {
                    levelSettings.Add(new LevelSettingsDto(level));
                }
            });
            LevelSettings = levelSettings;

            // Any add or remove revalidates the at-least-one-level rule.
            LevelSettings.CollectionChanged += (o, e) => { Validate(); };

            SelectedLevelSettings = LevelSettings.FirstOrDefault();
            // Validate is called explicitly because the handler above fires only on later changes.
            Validate();
        }

        public void Save()
        {
            // DTO edits must be copied into their model objects before the models are gathered for
            // the merge.
            LevelSettings.ForEach(x => x.MapToModelObject());
            var modelLevelSettings = LevelSettings.Select(x => x.ModelObject).ToList();
            Parent.ProjectDto.ModelObject.ProjectSettings.LevelSettings.Merge(modelLevelSettings, Parent.Repository);

            // The GUIDs are collected after the merge, so any ToDelete flags the merge set are
            // included.
            var guidsDeletedLevelSettings = Parent.ProjectDto.ModelObject.ProjectSettings.LevelSettings.Where(x => x.ToDelete).Select(x => x.Guid).ToList();
            Parent.Repository.Database.Queries.DeleteLevelSettings(guidsDeletedLevelSettings);

            // UDF settings and their options are gathered across all level settings, including
            // ones being deleted, and each kind goes to its own delete query.
            var guidsDeletedUdfSettings = Parent.ProjectDto.ModelObject.ProjectSettings.LevelSettings.SelectMany(x => x.UdfSettings).Where(x => x.ToDelete).Select(x => x.Guid).ToList();
            Parent.Repository.Database.Queries.DeleteUdfSettings(guidsDeletedUdfSettings);

            var guidsDeletedUdfOptions = Parent.ProjectDto.ModelObject.ProjectSettings.LevelSettings.SelectMany(x => x.UdfSettings).SelectMany(x => x.UdfOptions).Where(x => x.ToDelete).Select(x => x.Guid).ToList();
            Parent.Repository.Database.Queries.DeleteUdfOptions(guidsDeletedUdfOptions);
        }


        // private
        private void RecalculateDepths()
        {
            // Depth is the one-based list position, and only changed values are written. For
            // example, after removing the first of three entries, depths 2 and 3 become 1 and 2.
            for (var i = 0; i < LevelSettings.Count; i++)
            {
                var depth = i + 1;
                if (LevelSettings[i].Depth != depth)
                {
                    LevelSettings[i].Depth = depth;
                }
            }
        }

        private async Task<bool> HasInventoryItems()
        {
            // Each check uses its own repository, which is disposed afterwards.
            using (IRepository repo = GetRepository())
            {
                // Turning off RecordStateFilterEnabled lets the count include records that the
                // filter would otherwise exclude.
                repo.Context.RecordStateFilterEnabled = false;
                // Any nonzero count shows the warning and returns true, which tells the caller to
                // abort.
                if (await Parent.ProjectDto.GetItemsCount(repo) != 0)
                {
                    await ShowWarningDialog(LocalizationHelper.GetLocalized("Messages.ChangeLevelsNotAllowed", true));
                    return true;
                }
            }

            return false;
        }

        private async Task<bool> HasLevels(int startingDepth)
        {
            using (IRepository repo = GetRepository())
            {
                repo.Context.RecordStateFilterEnabled = false;
                if (await repo.GetQueryable<Data.Models.Level>().Where(x => x.LevelSettings.ProjectSettingsGuid == Parent.ProjectDto.Guid && x.LevelSettings.Depth >= startingDepth).CountAsync() != 0)
                {
                    await ShowWarningDialog(LocalizationHelper.GetLocalized("Messages.ChangeLevelsNotAllowed", true));
                    return true;
                }
            }

            return false;
        }
    }
}
