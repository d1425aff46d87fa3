/*
 * Holds the editable list of species entries for a tree or shrub group, each with a count and a
 * share of the total, and drives the add, edit and delete dialogs for it. Assigning GroupSpecies,
 * including the first assignment in the constructor, builds a view sorted by display text, resets
 * HasChanges, revalidates and recomputes shares. It also hooks the collection so that later adds
 * and removes revalidate and recompute too. New and Edit open a GroupSpeciesEditViewModel through
 * the dialog target, passing the current item type and project, and Edit lets that dialog write
 * into the selected entry in place. Count buttons and dialogs mark HasChanges, which only
 * ClearChanges or a newly assigned collection resets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Model.Dto.Lookuptables;

namespace iSiMAN5.ViewModels.InventoryItem
{
    /// <summary>
    /// View model for managing group species of tree group and shrub group.
    /// </summary>
    public class GroupSpeciesViewModel : ViewModelBase
    {
        /// <summary>
        /// Project model for species loading.
        /// </summary>
        private ProjectDto _project;

        /// <summary>
        /// Dialog target view model instance.
        /// </summary>
        private readonly ViewModelBase _dialogTarget;

        /// <summary>
        /// Indicating whether the model was initialized.
        /// </summary>
        private bool _inited;

        /// <summary>
        /// If <c>true</c> it permits "<see cref="GroupSpecies"/> is empty"
        /// </summary>
        private readonly bool _allowEmptySpecies;

        private ObservableCollection<InventoryItemGroupSpeciesDto> _groupSpecies;

        private ICollectionView _sortedGroupSpecies;

        private InventoryItemGroupSpeciesDto _selectedGroupSpecies;

        private InventoryItemTypes _inventoryItemType;

        /// <summary>
        /// Set by user actions (count buttons, add, edit, delete) and cleared when a new collection
        /// is assigned or ClearChanges is called; collection events alone never set it.
        /// </summary>
        private bool _hasChanges;

        /// <summary>
        /// Models constructor.
        /// </summary>
        /// <param name="project">Current project used for loading lookuptable data.</param>
        /// <param name="database">Database instance.</param>
        /// <param name="dialogTarget">
        /// View model which will handle confirmation dialogs.
        /// If set to <c>null</c> current model instance will be used.
        /// </param>
        /// <param name="allowEmptySpecies">
        /// If set to <c>true</c> model will allow use empty <see cref="GroupSpecies"/> collection.
        /// </param>
        public GroupSpeciesViewModel(ProjectDto project, IDatabase database, ViewModelBase dialogTarget = null,
            bool allowEmptySpecies = false)
            : base(database)
        {
            _project = project;
            // Confirmation and edit dialogs are shown through this model; without an explicit
            // target the view model shows them itself.
            _dialogTarget = dialogTarget ?? this;
            _allowEmptySpecies = allowEmptySpecies;

            // Subscribed before the first GroupSpecies assignment below so that the initial empty
            // collection also gets its sorted view, validation and collection hook; moving that
            // assignment ahead of this subscription would leave the initial collection without
            // them.
            PropertyChanged += (o, e) =>
            {
                // The setup runs only for a non-null collection.
                if (e.PropertyName == nameof(GroupSpecies) && GroupSpecies != null)
                {
                    SortedGroupSpecies = CollectionViewSource.GetDefaultView(GroupSpecies);
                    SortedGroupSpecies.SortDescriptions.Add(new SortDescription(nameof(PlantSpeciesDto.DisplayText),
                        ListSortDirection.Ascending));
                    // Live sorting, where the view supports it, re-sorts an entry when its
                    // DisplayText changes, as after an edit, instead of only when items are added
                    // or removed.
                    if (SortedGroupSpecies is ICollectionViewLiveShaping liveShaping && liveShaping.CanChangeLiveSorting)
                    {
                        liveShaping.LiveSortingProperties.Add(nameof(PlantSpeciesDto.DisplayText));
                        liveShaping.IsLiveSorting = true;
                    }

                    // A freshly assigned collection counts as the unchanged starting point.
                    HasChanges = false;
                    Validate(nameof(SortedGroupSpecies));
                    CalcPercentages();
                    // Adds and removes revalidate the non-empty rule and redistribute shares;
                    // HasChanges is set separately by the methods that change the list.
                    GroupSpecies.CollectionChanged += OnGroupSpeciesCollectionChanged;
                }
            };

            GroupSpecies = new ObservableCollection<InventoryItemGroupSpeciesDto>();
        }

        /// <summary>
        /// Gets <see cref="ObservableCollection{InventoryItemGroupSpeciesDto}"/> of group species.
        /// </summary>
        public ObservableCollection<InventoryItemGroupSpeciesDto> GroupSpecies
        {
            get => _groupSpecies;
            set
            {
                // Reference comparison: reassigning the same collection instance raises nothing
                // and does not rebuild the view.
                if (Equals(GroupSpecies, value))
                {
                    return;
                }

                if (_groupSpecies != null)
                {
                    _groupSpecies.CollectionChanged -= OnGroupSpeciesCollectionChanged;
                }

                _groupSpecies = value;
                OnPropertyChanged(nameof(GroupSpecies));
            }
        }

        /// <summary>
        /// Gets <see cref="ICollectionView"/> of sorted group species.
        /// </summary>
        [CustomValidation(typeof(GroupSpeciesViewModel), nameof(ValidateGroupSpecies))]
        public ICollectionView SortedGroupSpecies
        {
            get => _sortedGroupSpecies;
            private set
            {
                if (Equals(_sortedGroupSpecies, value))
                {
                    return;
                }

                _sortedGroupSpecies = value;
                OnPropertyChanged(nameof(SortedGroupSpecies));
            }
        }

        /// <summary>
        /// Gets or sets selected group specie.
        /// </summary>
        public InventoryItemGroupSpeciesDto SelectedGroupSpecies
        {
            get => _selectedGroupSpecies;
            set
            {
                if (Equals(_selectedGroupSpecies, value))
                {
                    return;
                }

                // CanEdit and CanDelete depend on the selection, so their change is raised
                // together with it.
                _selectedGroupSpecies = value;
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(SelectedGroupSpecies));
            }
        }

        /// <summary>
        /// Gets or sets edited group types.
        /// </summary>
        public InventoryItemTypes InventoryItemType
        {
            get => _inventoryItemType;
            set
            {
                if (_inventoryItemType == value)
                {
                    return;
                }

                _inventoryItemType = value;
                OnPropertyChanged(nameof(InventoryItemType));
            }
        }

        /// <summary>
        /// Gets value indicating whether changes has occurred.
        /// </summary>
        public bool HasChanges
        {
            get => _hasChanges;
            private set
            {
                if (_hasChanges == value)
                {
                    return;
                }

                _hasChanges = value;
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        /// <summary>
        /// Call this method before using model.
        /// </summary>
        public void Init()
        {
            // Validation is started only on the first call; later calls do nothing.
            if (!_inited)
            {
                ValidateAsync();
                _inited = true;
            }
        }

        /// <summary>
        /// Decrements count of selected specie.
        /// </summary>
        /// <param name="groupSpecies">Selected item.</param>
        public void CountMinus(InventoryItemGroupSpeciesDto groupSpecies)
        {
            // The count is never lowered below 1 here; a null count compares as not greater than 1
            // and is left alone.
            if (groupSpecies.Count > 1)
            {
                groupSpecies.Count--;
                CalcPercentages();
                HasChanges = true;
            }
        }

        /// <summary>
        /// Increments count of selected specie.
        /// </summary>
        /// <param name="groupSpecies">Selected item.</param>
        public void CountPlus(InventoryItemGroupSpeciesDto groupSpecies)
        {
            // Under nullable arithmetic a null Count stays null after the increment and keeps a
            // share of 0.
            groupSpecies.Count++;
            CalcPercentages();
            HasChanges = true;
        }

        /// <summary>
        /// Raise dialog for editing group specie.
        /// </summary>
        public async void RowDoubleClick(object source, MouseButtonEventArgs e)
        {
            if (source is FrameworkElement element && e != null)
            {
                Point point = e.GetPosition(element);
                // Only double-clicks more than 100 units left of the row's right edge open the
                // editor; for a row 500 wide, a click at X 450 leaves 50 and is ignored, while X
                // 300 leaves 200 and opens Edit.
                if (element.ActualWidth - point.X > 100)
                {
                    await Edit();
                }
            }
        }

        /// <summary>
        /// Sets project for loading lookuptable data.
        /// </summary>
        /// <param name="project">Project model.</param>
        public void SetProject(ProjectDto project)
        {
            // Only later New and Edit calls see the new project; entries already in the list are
            // not reloaded.
            _project = project;
        }

        /// <summary>
        /// Sets <see cref="HasChanges"/> property to <c>false</c>.
        /// </summary>
        public void ClearChanges()
        {
            HasChanges = false;
        }

        /// <summary>
        /// Revalidates and recomputes shares when the current collection changes.
        /// </summary>
        private void OnGroupSpeciesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Validate(nameof(SortedGroupSpecies));
            CalcPercentages();
        }

        /// <summary>
        /// Calcs percentage for <see cref="GroupSpecies"/>.
        /// </summary>
        private void CalcPercentages()
        {
            // Entries with a null count are skipped in the sum.
            var sum = GroupSpecies.Sum(x => x.Count) ?? 0;
            foreach (var groupSpecie in GroupSpecies)
            {
                // Shares are fractions of the total, not percents: counts 3 and 1 give a sum of 4
                // and shares 0.75 and 0.25. When the sum is 0, or an entry's count is null, the
                // share is 0, so there is no division by zero.
                groupSpecie.Percentage = groupSpecie.Count.HasValue && (decimal)sum > 0
                    ? ((decimal)groupSpecie.Count.Value / (decimal)sum)
                    : 0;
            }
        }

        /// <summary>
        /// Raise dialog for adding new group specie.
        /// </summary>
        public async void New()
        {
            if (CanNew)
            {
                // Species already in the list are passed as excluded so the dialog cannot offer
                // them again, which keeps each species in the list at most once.
                var vm = new GroupSpeciesEditViewModel(Database, InventoryItemType, _project)
                {
                    ExcludedSpecies = GroupSpecies.Select(x => x.PlantSpeciesDto.Guid).ToList(),
                };

                // The dialog model starts with a fresh entry counting 1; it is only added to the
                // list when the dialog returns Ok.
                var res = await _dialogTarget.ShowDialog(vm);
                if (res.Type == DialogResultType.Ok)
                {
                    // Adding fires CollectionChanged, which revalidates and recomputes all shares.
                    GroupSpecies.Add(vm.GroupSpecies);
                    SelectedGroupSpecies = vm.GroupSpecies;
                    HasChanges = true;
                }
            }
        }

        /// <summary>
        /// Gets value indicating whether it is possible to add new group specie.
        /// </summary>
        public bool CanNew => true;

        /// <summary>
        /// Raise dialog for editing selected group specie.
        /// </summary>
        public async Task Edit()
        {
            if (CanEdit)
            {
                // The dialog receives the selected entry itself and on Ok writes its changes into
                // that same object, so nothing is replaced in the list. Other entries' species are
                // excluded, but the edited entry's own species is not, so it stays selectable.
                var vm = new GroupSpeciesEditViewModel(Database, SelectedGroupSpecies, InventoryItemType, _project)
                {
                    ExcludedSpecies = GroupSpecies.Where(x => !ReferenceEquals(x, SelectedGroupSpecies) && x.PlantSpeciesDto != null)
                        .Select(x => x.PlantSpeciesDto.Guid)
                        .ToList(),
                };

                var res = await _dialogTarget.ShowDialog(vm);
                if (res.Type == DialogResultType.Ok)
                {
                    // Only shares need recomputing here, since the count may have changed without
                    // any collection event.
                    CalcPercentages();
                    HasChanges = true;
                }
            }
        }

        /// <summary>
        /// Gets value indicating whether it is possible to edit selected group specie.
        /// </summary>
        public bool CanEdit => SelectedGroupSpecies != null;

        /// <summary>
        /// Raise dialog for deleting selected group specie.
        /// </summary>
        public async void Delete()
        {
            if (CanDelete)
            {
                // The confirmation names the species of the selected entry; only an explicit Yes
                // removes it.
                var res = await _dialogTarget.ShowDeleteDialog(
                    LocalizationHelper.GetLocalized("GroupSpeciesPlusName", SelectedGroupSpecies.PlantSpeciesDto.DisplayText));

                if (res.Type == DialogResultType.Yes)
                {
                    // Removing fires CollectionChanged, which revalidates (possibly reporting an
                    // empty list) and redistributes the shares.
                    GroupSpecies.Remove(SelectedGroupSpecies);
                    HasChanges = true;
                }
            }
        }

        /// <summary>
        /// Gets value indicating whether it is possible to delete selected group specie.
        /// </summary>
        public bool CanDelete => SelectedGroupSpecies != null;

        /// <summary>
        /// Validates <see cref="GroupSpecies"/>.
        /// </summary>
        /// <param name="value">Value to validate.</param>
        /// <param name="context">Validation context.</param>
        /// <returns>Validation result.</returns>
        public static ValidationResult ValidateGroupSpecies(object value, ValidationContext context)
        {
            // Invoked through the CustomValidation attribute on SortedGroupSpecies; it ignores the
            // passed value and checks GroupSpecies of the instance in the context.
            var vm = (GroupSpeciesViewModel)context.ObjectInstance;
            // An empty list fails unless the constructor allowed empty species, and the message is
            // attached to SortedGroupSpecies.
            if (vm.GroupSpecies.Count == 0 && !vm._allowEmptySpecies)
            {
                return new ValidationResult(
                    LocalizationHelper.GetLocalized("Messages.OneGroupSpeciesRequired", true),
                    new[] { nameof(SortedGroupSpecies) });
            }

            return ValidationResult.Success;
        }
    }
}
