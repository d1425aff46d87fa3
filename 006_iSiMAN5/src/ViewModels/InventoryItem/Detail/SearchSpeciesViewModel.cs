/*
 * Sorts the species list of a combobox item for a picker dialog, with favourites first and then
 * the rest, each part ordered by DisplayText. For example, favourites Oak and Ash with Birch as a
 * non-favourite give Ash, Oak, Birch. Confirming, by the Ok button or a row double-click, moves
 * the chosen species to the top of this list, sets it as the combobox selection and closes the
 * dialog with Ok.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using static iSiMAN5.App.Program;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    internal class SearchSpeciesViewModel<T> : DialogViewModelBase where T : InventoryItemDto
    {
        private readonly ComboboxItemViewModel<T, PlantSpeciesDto> _comboboxItemViewModel;
        private ObservableCollection<PlantSpeciesDto> _species;
        private PlantSpeciesDto _selectedSpecies;

        public SearchSpeciesViewModel(ComboboxItemViewModel<T, PlantSpeciesDto> comboboxItemViewModel)
        {
            Title = LocalizationHelper.GetLocalized("PlantSpecies");
            _comboboxItemViewModel = comboboxItemViewModel;

            // The favourite flag is read once, when the dialog is built.
            List<PlantSpeciesDto> fav = new List<PlantSpeciesDto>();
            List<PlantSpeciesDto> other = new List<PlantSpeciesDto>();
            foreach (PlantSpeciesDto plantSpecies in _comboboxItemViewModel.Items)
            {
                if (plantSpecies.IsFavorite)
                {
                    fav.Add(plantSpecies);
                }
                else
                {
                    other.Add(plantSpecies);
                }
            }

            fav = fav.OrderBy(x => x.DisplayText).ToList();
            fav.AddRange(other.OrderBy(x => x.DisplayText));

            Species = fav.ToObservableCollection();
        }

        public ObservableCollection<PlantSpeciesDto> Species
        {
            get => _species;
            set
            {
                if (Equals(Species, value)) return;
                _species = value;
                OnPropertyChanged();
            }
        }

        public PlantSpeciesDto SelectedSpecies
        {
            get => _selectedSpecies;
            set
            {
                if (Equals(_selectedSpecies, value)) return;
                _selectedSpecies = value;
                // Keeps the Ok button's enabled state in step with the selection.
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged();
            }
        }

        public async void Ok()
        {
            try
            {
                if (CanOk)
                {
                    PlantSpeciesDto selected = SelectedSpecies;
                    int idx = Species.IndexOf(selected);
                    // Moves the chosen species to the top of this dialog's list after it has been
                    // picked.
                    Species.Move(idx, 0);
                    _comboboxItemViewModel.SelectedItem = selected;
                    // Errors from setting the selection or closing are logged and shown, and the
                    // dialog stays open.
                    Controller.CloseDialog(new DialogResult() { Type = DialogResultType.Ok });
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        public bool CanOk => SelectedSpecies != null;

        /// <summary>
        /// Goes through Ok, so a double-click obeys the same CanOk guard.
        /// </summary>
        public void RowDoubleClick()
        {
            Ok();
        }
    }
}
