/*
 * Backs the dialog that creates one inventory item. Init fills the type list and hooks a handler
 * so that picking a type swaps DetailVM between a single-species editor and a group-species
 * editor. Validation checks number uniqueness on the level, tag uniqueness or requirement in the
 * project, and that the active editor is valid; that result drives CanSave. Save resolves the
 * chosen species through the repository, rejects species not allowed for the type or a level that
 * is not the deepest one, then inserts and saves the item and returns it as the dialog result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Create
{
    using InventoryItem = iSiMAN5.Data.Models.InventoryItem;

    public class InventoryItemAddViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Editor shown as DetailVM for Tree and Shrub; created once in the constructor and reused
        /// across type switches.
        /// </summary>
        private readonly AddSingleViewModel _singleVm;
        /// <summary>
        /// Editor shown as DetailVM for TreeGroup and ShrubGroup; its GroupSpecies list is cleared
        /// on each switch to a group type.
        /// </summary>
        private readonly GroupSpeciesViewModel _groupVm;
        private LevelDto _level;
        private ProjectDto _project;
        private ViewModelBase _detailVM;
        private List<ListBoxTextItem<InventoryItemTypes>> _types;
        private ListBoxTextItem<InventoryItemTypes> _selectedType;
        private string _numberString;
        private string _tagString;
        /// <summary>
        /// True by default, so Save inserts the item unless a caller clears this; when false the
        /// dialog only closes with Ok and no item.
        /// </summary>
        private bool _saveToDatabase = true;
        /// <summary>
        /// Keeps Init idempotent, so its PropertyChanged handler is attached only once.
        /// </summary>
        private bool _inited = false;

        public InventoryItemAddViewModel(IDatabase database, ProjectDto project, LevelDto level, bool allowEmptySpecies = false)
            : base(database)
        {
            LocalizationHelper.Localize(this, "NewInventoryItemTitle", "Title");
            Project = project;
            Level = level;
            _singleVm = new AddSingleViewModel(this, database, allowEmptySpecies);
            // A child editor's validity is only visible here through DetailVM's custom validation,
            // so each change to the child's IsValid re-runs that check and keeps the parent's
            // IsValid and CanSave in step.
            _singleVm.PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == nameof(IsValid))
                    {
                        Validate(nameof(DetailVM));
                    }
                };
            _groupVm = new GroupSpeciesViewModel(Project, database, this, allowEmptySpecies);
            _groupVm.PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == nameof(IsValid))
                    {
                        Validate(nameof(DetailVM));
                    }
                };
        }

        public LevelDto Level
        {
            get => _level;
            private set
            {
                if (Equals(_level, value)) return;
                _level = value;
                OnPropertyChanged();
            }
        }

        public ProjectDto Project
        {
            get => _project;
            private set
            {
                if (Equals(_project, value)) return;
                _project = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fails while no editor is set or the current editor is invalid; see ValidateDetailVM.
        /// </summary>
        [CustomValidation(typeof(InventoryItemAddViewModel), nameof(ValidateDetailVM))]
        public ViewModelBase DetailVM
        {
            get => _detailVM;
            set
            {
                if (Equals(_detailVM, value)) return;
                _detailVM = value;
                OnPropertyChanged();
            }
        }

        public List<ListBoxTextItem<InventoryItemTypes>> Types
        {
            get => _types;
            set
            {
                if (Equals(Types, value)) return;
                _types = value;
                OnPropertyChanged();
            }
        }

        [ValidateAlso(nameof(DetailVM))]
        public ListBoxTextItem<InventoryItemTypes> SelectedType
        {
            get => _selectedType;
            set
            {
                if (Equals(SelectedType, value)) return;
                _selectedType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checked against the current Level in ValidateNumberString; it must be unique among that
        /// level's items.
        /// </summary>
        [RequiredLocalized]
        [MinLocalized(1)]
        [CustomValidation(typeof(InventoryItemAddViewModel), nameof(ValidateNumberString))]
        public string NumberString
        {
            get => _numberString;
            set
            {
                if (String.Equals(_numberString, value, StringComparison.Ordinal)) return;
                _numberString = value;
                // Number is derived from this text on every read, so its change is raised together
                // with the text's.
                OnPropertyChanged(nameof(Number));
                OnPropertyChanged();
            }
        }

        [RequiredLocalized]
        [MinLocalized(1)]
        public int? Number
        {
            // Parsed from NumberString on each read; nothing is stored for it separately.
            get => NumberString.TryConvert<int?>();
            set
            {
                if (Equals(Number, value)) return;
                // Writes back through NumberString, so both change notifications are raised by
                // that setter; a null value clears the text.
                NumberString = value.HasValue ? value.Value.ToString() : null;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Uniqueness within the project and the per-type mandatory rule are checked in
        /// ValidateTag.
        /// </summary>
        [CustomValidation(typeof(InventoryItemAddViewModel), nameof(ValidateTag))]
        public string TagString
        {
            get => _tagString;
            set
            {
                if (String.Equals(_tagString, value, StringComparison.Ordinal)) return;
                _tagString = value;
                OnPropertyChanged();
            }
        }

        public bool SaveToDatabase
        {
            get => _saveToDatabase;
            set
            {
                if (_saveToDatabase == value) return;
                _saveToDatabase = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing unless CanSave holds, so the Number cast in CreateInventoryItem only runs
        /// once validation has accepted a number.
        /// </summary>
        public async void Save()
        {
            if (CanSave)
            {
                if (SaveToDatabase)
                {
                    ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.SavingData"));
                    InventoryItem inventoryItem;
                    try
                    {
                        // Runs before any lookup, so the entities loaded in CreateInventoryItem
                        // and the insert all come after the reset.
                        ResetRepository();
                        inventoryItem = await CreateInventoryItem();
                        Repository.Insert(inventoryItem);
                        await Repository.SaveAsync();
                    }
                    catch (Exception e)
                    {
                        // Any failure, including a species or level rule thrown as
                        // ISiManException, is logged and shown after the progress dialog closes; the
                        // method returns without closing this dialog, so the user can correct the
                        // input and save again.
                        Log.Error(e);
                        pd.CloseDialog(null);
                        await ShowErrorDialog(e.Message);
                        return;
                    }

                    pd.CloseDialog(null);
                    // The saved entity is handed back in Data so the caller can use the new item.
                    Controller.CloseDialog(new DialogResult()
                    {
                        Type = DialogResultType.Ok,
                        Data = inventoryItem
                    });
                }
                else
                {
                    Controller.CloseDialog(new DialogResult()
                    {
                        Type = DialogResultType.Ok,
                    });
                }
            }
        }

        public bool CanSave => IsValid;

        public void Init()
        {
            if (_inited) return;

            // This handler is attached before SelectedType is first set below. That order matters,
            // because the initial Tree selection must fire it to load species and set DetailVM;
            // otherwise DetailVM stays null and the dialog can never be saved.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    // CanSave only mirrors IsValid, so its change is raised whenever IsValid
                    // changes.
                    OnPropertyChanged(nameof(CanSave));
                }
                else if (args.PropertyName == nameof(SelectedType) && SelectedType != null)
                {
                    if (SelectedType.Value == InventoryItemTypes.Tree ||
                        SelectedType.Value == InventoryItemTypes.Shrub)
                    {
                        _singleVm.LoadSpecies(SelectedType.Value);
                        DetailVM = _singleVm;
                    }
                    else if (SelectedType.Value == InventoryItemTypes.TreeGroup ||
                             SelectedType.Value == InventoryItemTypes.ShrubGroup)
                    {
                        _groupVm.InventoryItemType = SelectedType.Value;
                        // Clearing stops species picked for one group type from carrying over to
                        // the other, for example from TreeGroup to ShrubGroup.
                        _groupVm.GroupSpecies.Clear();
                        DetailVM = _groupVm;
                    }

                    // DetailVM has just been replaced, so the whole dialog is re-validated against
                    // the new editor.
                    ValidateAsync();
                }
            };

            Types = new List<ListBoxTextItem<InventoryItemTypes>>
            {
                new ListBoxTextItem<InventoryItemTypes>
                {
                    Text = LocalizationHelper.GetLocalized("Tree"),
                    Value = InventoryItemTypes.Tree,
                },
                new ListBoxTextItem<InventoryItemTypes>
                {
                    Text = LocalizationHelper.GetLocalized("TreeGroup"),
                    Value = InventoryItemTypes.TreeGroup,
                },
                new ListBoxTextItem<InventoryItemTypes>
                {
                    Text = LocalizationHelper.GetLocalized("Shrub"),
                    Value = InventoryItemTypes.Shrub,
                },
                new ListBoxTextItem<InventoryItemTypes>
                {
                    Text = LocalizationHelper.GetLocalized("ShrubGroup"),
                    Value = InventoryItemTypes.ShrubGroup,
                },
            };

            // Preselects Tree, which through the handler above loads tree species into the single
            // editor.
            SelectedType = Types.Where(x => x.Value == InventoryItemTypes.Tree).FirstOrDefault();

            _inited = true;
        }

        /// <summary>
        /// Builds the entity without saving it. Only one of the two species lookups returns data
        /// for the selected type; the other returns null and goes unused. Trees and shrubs get a
        /// single PlantSpecies, groups get their species rows, and an unknown type is built as a
        /// Tree.
        /// </summary>
        public async Task<InventoryItem> CreateInventoryItem()
        {
            PlantSpecies species = await GetSelectedPlantSpecies();
            List<InventoryItemGroupSpecies> groupSpeciesList = await GetSelectedGroupPlantSpecies();
            InventoryItem inventoryItem;
            switch (SelectedType.Value)
            {
                case InventoryItemTypes.Shrub:
                    inventoryItem = new Shrub() { PlantSpecies = species };
                    break;
                case InventoryItemTypes.TreeGroup:
                    TreeGroup treeGroup = new TreeGroup();
                    groupSpeciesList.ForEach(x =>
                    {
                        treeGroup.InventoryItemGroupSpecies.Add(x);
                        // Each row is linked to the new group by its Guid as well as by being
                        // added to the collection.
                        x.InventoryItemGuid = treeGroup.Guid;
                    });
                    inventoryItem = treeGroup;
                    break;
                case InventoryItemTypes.ShrubGroup:
                    ShrubGroup shrubGroup = new ShrubGroup();
                    groupSpeciesList.ForEach(x =>
                    {
                        shrubGroup.InventoryItemGroupSpecies.Add(x);
                        x.InventoryItemGuid = shrubGroup.Guid;
                    });
                    inventoryItem = shrubGroup;
                    break;
                case InventoryItemTypes.Tree:
                default:
                    inventoryItem = new Tree() { PlantSpecies = species };
                    break;
            }

            // The level is reloaded through the repository; a missing level aborts creation.
            Data.Models.Level level = await Repository.GetAsync(Level.ModelObject);
            if (level == null) throw new ISiManException(LocalizationHelper.GetLocalized("Messages.LevelNotFound"));
            Data.Models.Project project = level.LevelSettings.ProjectSettings.Project;
            // Items may only be created on the deepest level of the project. For example, with
            // level depths 0, 1 and 2, a level at depth 1 throws NotLastLevel.
            if (level.LevelSettings.Depth != project.ProjectSettings.LevelSettings.Max(x => x.Depth))
            {
                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.NotLastLevel"));
            }

            inventoryItem.Project = level.LevelSettings.ProjectSettings.Project;
            inventoryItem.Level = level;
            // The cast throws if Number is null; Save only reaches this after validation has
            // accepted the number.
            inventoryItem.Number = (int)Number;
            inventoryItem.Tag = TagString;
            inventoryItem.Inspector = iSiMAN5.App.Program.Settings.Inspector;
            inventoryItem.FirstInspector = iSiMAN5.App.Program.Settings.Inspector;
            // Both inspection dates get the same timestamp, since the new item's current
            // inspection is also its first.
            inventoryItem.InspectionDate = inventoryItem.FirstInspectionDate = DateTime.Now;
            return inventoryItem;
        }

        /// <summary>
        /// A changed project is passed on to the group editor. Species are reloaded for the current
        /// type whether or not the project changed.
        /// </summary>
        public void SetProject(ProjectDto project)
        {
            if (Project != project)
            {
                Project = project;
                _groupVm.SetProject(project);
            }

            if (SelectedType != null)
            {
                _singleVm.LoadSpecies(SelectedType.Value);
            }
        }
        /// <summary>
        /// Level sets the scope of the number-uniqueness check and the level the item is created
        /// on.
        /// </summary>
        public void SetLevel(LevelDto level)
        {
            if (Level != level)
            {
                Level = level;
            }
        }

        #region Private methodes

        /// <summary>
        /// Returns null for group types or when no species is selected, so the item is then created
        /// without a species. A selected species is reloaded from the repository and must be
        /// flagged for the chosen type; otherwise creation fails with a localized message.
        /// </summary>
        private async Task<PlantSpecies> GetSelectedPlantSpecies()
        {
            if (SelectedType.Value == InventoryItemTypes.Tree || SelectedType.Value == InventoryItemTypes.Shrub)
            {
                if (_singleVm.SelectedSpecies != null)
                {
                    PlantSpecies ps = await Repository.GetAsync(_singleVm.SelectedSpecies.ModelObject);
                    if (ps == null) throw new ISiManException(LocalizationHelper.GetLocalized("Messages.PlantSpeciesNotFound"));

                    if (SelectedType.Value == InventoryItemTypes.Tree && !ps.ForTree)
                    {
                        throw new ISiManException(LocalizationHelper.GetLocalized("Messages.PlantSpeciesNotForTree"));
                    }

                    if (SelectedType.Value == InventoryItemTypes.Shrub && !ps.ForShrub)
                    {
                        throw new ISiManException(LocalizationHelper.GetLocalized("Messages.PlantSpeciesNotForShrub"));
                    }

                    // Reports the chosen species to the project only after all checks pass, so a
                    // rejected species is never reported.
                    Project.PlantSpeciesUsed(_singleVm.SelectedSpecies);

                    return ps;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for single types. Each group row is copied into a new model object, and its
        /// species is replaced with the repository instance after the type flag is checked; the
        /// first unsuitable species aborts the whole creation. An empty group list yields an empty
        /// list.
        /// </summary>
        private async Task<List<InventoryItemGroupSpecies>> GetSelectedGroupPlantSpecies()
        {
            if (SelectedType.Value == InventoryItemTypes.TreeGroup || SelectedType.Value == InventoryItemTypes.ShrubGroup)
            {
                List<InventoryItemGroupSpecies> ret = new List<InventoryItemGroupSpecies>();
                foreach (InventoryItemGroupSpeciesDto groupSpeciesDto in _groupVm.GroupSpecies)
                {
                    InventoryItemGroupSpecies groupSpecies = new InventoryItemGroupSpecies();
                    groupSpeciesDto.MapToModelObject(groupSpecies);

                    PlantSpecies ps = await Repository.GetAsync(groupSpeciesDto.PlantSpeciesDto.ModelObject);
                    if (ps == null) throw new ISiManException(LocalizationHelper.GetLocalized("Messages.PlantSpeciesNotFound"));

                    if (SelectedType.Value == InventoryItemTypes.TreeGroup && !ps.ForTreeGroup)
                    {
                        throw new ISiManException(LocalizationHelper.GetLocalized("Messages.PlantSpeciesNotForTreeGroup"));
                    }

                    if (SelectedType.Value == InventoryItemTypes.ShrubGroup && !ps.ForShrubGroup)
                    {
                        throw new ISiManException(LocalizationHelper.GetLocalized("Messages.PlantSpeciesNotForShrubGroup"));
                    }

                    groupSpecies.PlantSpecies = ps;
                    ret.Add(groupSpecies);
                }

                return ret;
            }

            return null;
        }

        #endregion

        #region Validations

        /// <summary>
        /// A non-empty tag that already exists in the project is a warning when the project allows
        /// duplicate tags and an error otherwise. An empty tag is an error only when the selected
        /// type's mandatory-items list contains "Tag".
        /// </summary>
        public static ValidationResult ValidateTag(object a, ValidationContext context)
        {
            InventoryItemAddViewModel vm = (InventoryItemAddViewModel)context.ObjectInstance;
            if (!String.IsNullOrEmpty(vm.TagString))
            {
                using (var repo = vm.GetRepository())
                {
                    // The query is scoped to the project, so the same tag on another project does
                    // not count.
                    if (repo.GetQueryable<InventoryItem>()
                        .Where(x => x.Tag == vm.TagString && x.ProjectGuid == vm.Project.Guid).Count() > 0)
                    {
                        if (vm.Project.ModelObject.ProjectSettings.DuplicateTags)
                        {
                            return new WarningValidationResult(LocalizationHelper.GetLocalized("Messages.TagUnique"),
                                new List<string>() { nameof(vm.TagString) });
                        }

                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.TagUnique"),
                            new List<string>() { nameof(vm.TagString) });
                    }
                }
            }
            else if ((vm.SelectedType.Value == InventoryItemTypes.Tree && vm.Project.TreeMandatoryItems.Contains("Tag")) ||
                     (vm.SelectedType.Value == InventoryItemTypes.TreeGroup && vm.Project.TreeGroupMandatoryItems.Contains("Tag")) ||
                     (vm.SelectedType.Value == InventoryItemTypes.Shrub && vm.Project.ShrubMandatoryItems.Contains("Tag")) ||
                     (vm.SelectedType.Value == InventoryItemTypes.ShrubGroup && vm.Project.ShrubGroupMandatoryItems.Contains("Tag")))
            {
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"),
                    new List<string>() { nameof(vm.TagString) });
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Passes when there is no level or the text does not parse; only a number already used on
        /// the same level fails, and the message names that level. For example, on a level holding
        /// items 1, 2 and 3, entering "2" fails.
        /// </summary>
        public static ValidationResult ValidateNumberString(object a, ValidationContext context)
        {
            InventoryItemAddViewModel vm = (InventoryItemAddViewModel)context.ObjectInstance;
            if (vm.Level != null)
            {
                if (vm.Number != null)
                {
                    using (var repo = vm.GetRepository())
                    {
                        if (repo.GetQueryable<InventoryItem>().Where(x => x.LevelGuid == vm.Level.Guid && x.Number == vm.Number.Value).Count() > 0)
                        {
                            return new ValidationResult(LocalizationHelper.GetLocalized("Messages.NumberUnique", vm.Level.Name),
                                new List<string>() { nameof(vm.NumberString) });
                        }
                    }
                }
            }

            return ValidationResult.Success;
        }

        public static ValidationResult ValidateDetailVM(object a, ValidationContext context)
        {
            InventoryItemAddViewModel vm = (InventoryItemAddViewModel)context.ObjectInstance;
            if (vm.DetailVM == null || !vm.DetailVM.IsValid)
            {
                // Carries no message; it only marks DetailVM invalid, which keeps IsValid and
                // CanSave false while the child editor shows its own errors.
                return new ValidationResult(null, new List<string>() { nameof(vm.DetailVM) });
            }

            return ValidationResult.Success;
        }

        #endregion
    }

}
