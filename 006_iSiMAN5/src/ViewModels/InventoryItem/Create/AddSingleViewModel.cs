/*
 * Lets the user pick one plant species when adding an inventory item. LoadSpecies fills Species
 * with the parent project's favourite species for trees or shrubs, and it clears the current
 * selection each time it runs. Favorite opens FavoriteSpeciesViewModel as a dialog and, on Ok,
 * reloads the list using the type it remembered. Init must be called to attach a handler that
 * keeps SelectedSpeciesText in step with SelectedSpecies and to run validation, and
 * SelectedSpecies is required unless the constructor allowed an empty species.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Create
{
    public class AddSingleViewModel : ViewModelBase, IChild<InventoryItemAddViewModel>
    {
        /// <summary>
        /// Makes Init run only once, so the handler is not attached twice and validation does not
        /// run again.
        /// </summary>
        private bool _inited;

        /// <summary>
        /// Read by ValidateSelectedSpecies: when true, a null SelectedSpecies passes validation.
        /// </summary>
        private readonly bool _allowEmptySpecies;

        public AddSingleViewModel(InventoryItemAddViewModel parent, IDatabase database, bool allowEmptySpecies) : base(database)
        {
            Parent = parent;

            _allowEmptySpecies = allowEmptySpecies;
        }

        private InventoryItemAddViewModel _parent;

        public InventoryItemAddViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(Parent, value))
                {
                    return;
                }

                _parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        private ObservableCollection<PlantSpeciesDto> _species;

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
        /// Called through the CustomValidation attribute on SelectedSpecies, and it casts the
        /// context's ObjectInstance to this type. It returns a localized required message tied to
        /// SelectedSpecies only when nothing is selected and empty species are not allowed.
        /// </summary>
        public static ValidationResult ValidateSelectedSpecies(object o, ValidationContext context)
        {
            var vm = (AddSingleViewModel)context.ObjectInstance;

            if (vm.SelectedSpecies == null && !vm._allowEmptySpecies)
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new[] { nameof(SelectedSpecies) });

            return ValidationResult.Success;
        }

        private PlantSpeciesDto _selectedSpecies;

        [CustomValidation(typeof(AddSingleViewModel), nameof(ValidateSelectedSpecies))]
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

        private string _selectedSpeciesText;

        public string SelectedSpeciesText
        {
            get => _selectedSpeciesText;
            set
            {
                if (string.Equals(_selectedSpeciesText, value))
                {
                    return;
                }

                _selectedSpeciesText = value;
                OnPropertyChanged(nameof(SelectedSpeciesText));
            }
        }

        public void Init()
        {
            if (!_inited)
            {
                // Runs on every change of SelectedSpeciesText, including the ones it makes itself;
                // those re-enter the handler, but the conditions then hold and it stops. For
                // example, text typed with no species selected is cleared, and text that differs
                // from the selected species' DisplayText is set back to that DisplayText.
                PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == nameof(SelectedSpeciesText))
                    {
                        if (SelectedSpecies == null && !string.IsNullOrEmpty(SelectedSpeciesText))
                        {
                            SelectedSpeciesText = null;
                        }

                        if (SelectedSpecies != null && SelectedSpeciesText != SelectedSpecies.DisplayText)
                        {
                            SelectedSpeciesText = SelectedSpecies.DisplayText;
                        }
                    }
                };

                // Runs validation when the view model is initialised.
                ValidateAsync();

                _inited = true;
            }
        }

        /// <summary>
        /// Stays null until LoadSpecies is first called; after that, ReloadSpecies uses it to
        /// rebuild the list with the same filter.
        /// </summary>
        private InventoryItemTypes? _lastType;

        public void LoadSpecies(InventoryItemTypes type)
        {
            _lastType = type;

            // The selection is cleared before the list is replaced, so no species from the old
            // list stays selected. The text is cleared second, and the handler then finds nothing
            // to fix.
            SelectedSpecies = null;
            SelectedSpeciesText = null;

            if (type == InventoryItemTypes.Tree)
            {
                Species = Parent.Project.GetFavoritePlantSpecies(x => x.ForTree).ToObservableCollection();
            }
            else if (type == InventoryItemTypes.Shrub)
            {
                Species = Parent.Project.GetFavoritePlantSpecies(x => x.ForShrub).ToObservableCollection();
            }
            else
            {
                // Types other than Tree and Shrub get no species list.
                Species = null;
            }
        }

        /// <summary>
        /// Because this is async void, no caller can await it, so errors are caught here, logged
        /// and shown in a dialog.
        /// </summary>
        public async void Favorite()
        {
            try
            {
                var vm = new FavoriteSpeciesViewModel(Database, Parent.Project);

                var result = await Parent.ShowDialog(vm);

                if (result.Type == App.Controls.Dialogs.DialogResultType.Ok)
                {
                    ReloadSpecies();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing until LoadSpecies has been called at least once.
        /// </summary>
        private void ReloadSpecies()
        {
            if (_lastType.HasValue)
            {
                LoadSpecies(_lastType.Value);
            }
        }
    }
}
