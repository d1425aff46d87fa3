/*
 * Backs the dialog for creating or editing one species entry of a group. It offers the project's
 * favourite plant species that suit the item type and are not excluded, and takes a count. The
 * first constructor starts a new entry with count 1, while the second edits an existing entry
 * object in place. Init has to run after ExcludedSpecies is assigned, because it loads the species
 * list with that filter; it then fills this model from the entry with MapTo, restores the
 * selection when editing and validates. Ok copies the values back into the same entry, sets its
 * species, reports the species as used to the project and closes with the entry as result data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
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
    /// View model for editing <see cref="InventoryItemGroupSpeciesDto"/>.
    /// </summary>
    internal class GroupSpeciesEditViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Model represents new species or edit.
        /// </summary>
        private readonly bool _new;

        /// <summary>
        /// Edited group species type.
        /// </summary>
        private readonly InventoryItemTypes _type;

        /// <summary>
        /// Project model.
        /// </summary>
        private readonly ProjectDto _project;

        /// <summary>
        /// The entry the dialog works on; in edit mode this is the caller's own object, so Ok
        /// changes it directly.
        /// </summary>
        private InventoryItemGroupSpeciesDto _groupSpecies;

        /// <summary>
        /// Raw count text as typed; Count is parsed from it each time it is read.
        /// </summary>
        private string _countString;

        private ObservableCollection<PlantSpeciesDto> _species;

        private PlantSpeciesDto _selectedSpecies;

        /// <summary>
        /// Combo box text, kept in step with SelectedSpecies by the handler added in Init.
        /// </summary>
        private string _selectedSpeciesText;

        /// <summary>
        /// Focus flags raised to move input focus: to the species box after a new dialog opens, and
        /// to the count box when a species is picked for a new entry with no count.
        /// </summary>
        private bool _isSpeciesFocused;

        private bool _isCountFocused;

        /// <summary>
        /// Models constructor.
        /// </summary>
        /// <param name="database">Database instance.</param>
        /// <param name="type">Lookuptable type of <see cref="InventoryItemGroupSpeciesDto"/>.</param>
        /// <param name="project">Project model.</param>
        public GroupSpeciesEditViewModel(IDatabase database, InventoryItemTypes type, ProjectDto project)
            : base(database)
        {
            // A new entry starts with no species and a count of 1; the species is filled in by Ok.
            GroupSpecies = new InventoryItemGroupSpeciesDto(null, null)
            {
                Count = 1
            };
            _new = true;
            _type = type;
            _project = project;
        }

        /// <summary>
        /// Models constructor.
        /// </summary>
        /// <param name="database">Database instance.</param>
        /// <param name="groupSpecies"><see cref="InventoryItemGroupSpeciesDto"/> to edit.</param>
        /// <param name="type">Lookuptable type of <see cref="InventoryItemGroupSpeciesDto"/>.</param>
        /// <param name="project">Project model.</param>
        public GroupSpeciesEditViewModel(IDatabase database, InventoryItemGroupSpeciesDto groupSpecies,
            InventoryItemTypes type, ProjectDto project) : base(database)
        {
            // _new stays false here, so Init restores the entry's species and uses the edit title.
            GroupSpecies = groupSpecies;
            _type = type;
            _project = project;
        }

        /// <summary>
        /// Gets or sets edited <see cref="InventoryItemGroupSpeciesDto"/>.
        /// </summary>
        public InventoryItemGroupSpeciesDto GroupSpecies
        {
            get => _groupSpecies;
            private set
            {
                if (Equals(_groupSpecies, value))
                {
                    return;
                }

                _groupSpecies = value;
                OnPropertyChanged(nameof(GroupSpecies));
            }
        }

        /// <summary>
        /// Gets or sets <see cref="Count"/> as string.
        /// </summary>
        [RequiredLocalized]
        [MinLocalized(0)]
        public string CountString
        {
            get => _countString;
            set
            {
                if (string.Equals(_countString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _countString = value;
                // Count is derived from this text, so its change is raised too and both get
                // revalidated.
                OnPropertyChanged(nameof(Count));
                OnPropertyChanged(nameof(CountString));
            }
        }

        /// <summary>
        /// Gets or sets count.
        /// </summary>
        [RequiredLocalized]
        [MinLocalized(0)]
        public int? Count
        {
            // Count has no field of its own; every read is parsed from CountString through
            // TryConvert.
            get => CountString.TryConvert<int?>();
            set
            {
                if (Equals(Count, value))
                {
                    return;
                }

                // Writing goes through CountString, which stores the text form.
                CountString = value?.ToString();
                OnPropertyChanged(nameof(Count));
            }
        }

        /// <summary>
        /// Gets or sets available species.
        /// </summary>
        public ObservableCollection<PlantSpeciesDto> Species
        {
            get => _species;
            set
            {
                if (Equals(Species, value))
                {
                    return;
                }

                _species = value;
                OnPropertyChanged(nameof(Species));
            }
        }

        /// <summary>
        /// Gets or sets selected specie.
        /// </summary>
        [RequiredLocalized]
        public PlantSpeciesDto SelectedSpecies
        {
            get => _selectedSpecies;
            set
            {
                if (Equals(_selectedSpecies, value))
                {
                    return;
                }

                _selectedSpecies = value;
                OnPropertyChanged(nameof(SelectedSpecies));
            }
        }

        /// <summary>
        /// Gets or sets text of combo box text input.
        /// </summary>
        public string SelectedSpeciesText
        {
            get => _selectedSpeciesText;
            set
            {
                if (string.Equals(_selectedSpeciesText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedSpeciesText = value;
                OnPropertyChanged(nameof(SelectedSpeciesText));
            }
        }

        /// <summary>
        /// Gets or sets <see cref="List{Guid}"/> of excluded species guids.
        /// </summary>
        private List<Guid> _excludedSpecies = new List<Guid>();

        /// <summary>
        /// Gets or sets <see cref="List{Guid}"/> of excluded species guids.
        /// </summary>
        public List<Guid> ExcludedSpecies
        {
            get => _excludedSpecies;
            set
            {
                if (Equals(ExcludedSpecies, value))
                {
                    return;
                }

                // Only read when LoadSpecies runs in Init, so assigning it after Init does not
                // change the offered species.
                _excludedSpecies = value;
                OnPropertyChanged(nameof(ExcludedSpecies));
            }
        }

        /// <summary>
        /// Gets or sets focus after opening dialog to species combo box.
        /// </summary>
        public bool IsSpeciesFocused
        {
            get => _isSpeciesFocused;
            set
            {
                if (_isSpeciesFocused == value)
                {
                    return;
                }

                _isSpeciesFocused = value;
                OnPropertyChanged(nameof(IsSpeciesFocused));
            }
        }

        /// <summary>
        /// Gets or sets focus after opening dialog to count text box.
        /// </summary>
        public bool IsCountFocused
        {
            get => _isCountFocused;
            set
            {
                if (_isCountFocused == value)
                {
                    return;
                }

                _isCountFocused = value;
                OnPropertyChanged(nameof(IsCountFocused));
            }
        }

        /// <summary>
        /// Ok command implementation.
        /// </summary>
        public void Ok()
        {
            if (CanOk)
            {
                // This model's values are copied into the entry first; the species is then set
                // from the selection.
                this.MapTo(GroupSpecies);
                GroupSpecies.PlantSpeciesDto = SelectedSpecies;
                // Reports the chosen species to the project as used.
                _project.PlantSpeciesUsed(SelectedSpecies);
                // The result carries the same entry object the caller already holds.
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = GroupSpecies });
            }
        }

        /// <summary>
        /// Gets value indicating whether it is possible to execute <see cref="Ok"/> command.
        /// </summary>
        public bool CanOk => IsValid;

        /// <summary>
        /// Enter pressed event handler.
        /// </summary>
        /// <remarks>
        /// Use this method as <see cref="Ok"/> method in key binding.
        /// </remarks>
        public void EnterPressed()
        {
            Ok();
        }

        /// <summary>
        /// Call this method before using model.
        /// </summary>
        public void Init()
        {
            if (_new)
            {
                LocalizationHelper.Localize(this, "NewGroupSpeciesTitle", nameof(Title));
            }
            else
            {
                LocalizationHelper.Localize(this, "EditGroupSpeciesTitle", nameof(Title));
            }

            // Subscribed before LoadSpecies and the mapping below, so the selection and text
            // changes they cause already run through it.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    // CanOk is derived from IsValid, so its change is relayed for command
                    // availability.
                    OnPropertyChanged(nameof(CanOk));
                }
                else if (args.PropertyName == nameof(SelectedSpeciesText))
                {
                    // Typed text that does not resolve to a species is cleared, and with a species
                    // chosen the text is forced to its display text. Setting the text again
                    // re-enters this handler once, where neither condition holds any longer.
                    if (SelectedSpecies == null && !string.IsNullOrEmpty(SelectedSpeciesText))
                    {
                        SelectedSpeciesText = null;
                    }

                    if (SelectedSpecies != null && SelectedSpeciesText != SelectedSpecies.DisplayText)
                    {
                        SelectedSpeciesText = SelectedSpecies.DisplayText;
                    }
                }
                else if (args.PropertyName == nameof(SelectedSpecies))
                {
                    // Only for a new entry: when a species is picked while Count has no value,
                    // focus moves to the count box.
                    if (_new)
                    {
                        if (!Count.HasValue)
                        {
                            IsCountFocused = true;
                        }
                    }
                }
            };

            // Loading first resets the selection and replaces the list; MapTo then fills this
            // model from the entry.
            LoadSpecies();
            GroupSpecies.MapTo(this);

            if (!_new)
            {
                // The species is matched by Guid against the loaded list; if it is not there,
                // SelectedSpecies stays null and the required check fails until the user picks
                // one.
                SelectedSpecies =
                    Species.Where(x => GroupSpecies.PlantSpeciesDto?.Guid == x.Guid).FirstOrDefault();
            }

            // Validation runs after the values are in place, so IsValid and CanOk reflect them
            // from the start.
            Validate();
            if (_new)
            {
                // The species focus flag is set about 100 ms later on a task continuation rather
                // than at once.
                Task.Delay(100).ContinueWith(x => IsSpeciesFocused = true);
            }
        }

        /// <summary>
        /// Loads <see cref="Species"/> items.
        /// </summary>
        private void LoadSpecies()
        {
            // Resets the selection and its text before the list is replaced.
            SelectedSpecies = null;
            SelectedSpeciesText = null;

            // Tree groups get species flagged for tree groups and shrub groups those flagged for
            // shrub groups, both limited to the project's favourites minus ExcludedSpecies; any
            // other type gets no list.
            if (_type == InventoryItemTypes.TreeGroup)
            {
                Species =
                    _project.GetFavoritePlantSpecies(x => !ExcludedSpecies.Contains(x.Guid) && x.ForTreeGroup)
                        .ToObservableCollection();
            }
            else if (_type == InventoryItemTypes.ShrubGroup)
            {
                Species =
                    _project.GetFavoritePlantSpecies(x => !ExcludedSpecies.Contains(x.Guid) && x.ForShrubGroup)
                        .ToObservableCollection();
            }
            else
            {
                Species = null;
            }
        }
    }
}
