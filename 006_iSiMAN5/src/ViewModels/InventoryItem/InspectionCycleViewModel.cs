/*
 * Dialog model for picking one inspection cycle from the project's lookup data, listed
 * alphabetically by display text. The constructor loads the items, keeps the combo box text in
 * step with the selection and validates at once, so Ok stays unavailable until an item is chosen.
 * Ok closes with the chosen cycle as result data, and Enter does the same.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem
{
    /// <summary>
    /// View model for choosing inspection cycle.
    /// </summary>
    public class InspectionCycleViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Models constructor.
        /// </summary>
        /// <param name="project">Project model.</param>
        public InspectionCycleViewModel(ProjectDto project)
        {
            LocalizationHelper.Localize(this, "InspectionCycleTitle", nameof(Title));
            // Items are loaded once here and sorted by DisplayText; they are not refreshed later.
            Items = project.GetLookuptableData<InspectionCycleDto>()
                .OrderBy(x => x.DisplayText).ToObservableCollection();

            // Relays IsValid to CanOk and keeps SelectedItemText consistent with SelectedItem.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanOk));
                }
                else if (args.PropertyName == nameof(SelectedItemText))
                {
                    // Text that does not match a chosen item is cleared, and with an item chosen
                    // the text is reset to its display text. Setting the text again re-enters this
                    // handler once, where neither condition holds.
                    if (SelectedItem == null && !string.IsNullOrEmpty(SelectedItemText))
                    {
                        SelectedItemText = null;
                    }

                    if (SelectedItem != null && SelectedItemText != SelectedItem.DisplayText)
                    {
                        SelectedItemText = SelectedItem.DisplayText;
                    }
                }
            };

            // With no item selected yet, the required check fails, so CanOk starts false.
            Validate();
        }

        private InspectionCycleDto _selectedItem;

        /// <summary>
        /// Gets or sets selected item.
        /// </summary>
        [RequiredLocalized]
        public InspectionCycleDto SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        private string _selectedItemText;

        /// <summary>
        /// Gets or sets text of combo box text input.
        /// </summary>
        public string SelectedItemText
        {
            get => _selectedItemText;
            set
            {
                if (string.Equals(_selectedItemText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedItemText = value;
                OnPropertyChanged(nameof(SelectedItemText));
            }
        }

        private ObservableCollection<InspectionCycleDto> _items;

        /// <summary>
        /// Gets or sets available items.
        /// </summary>
        public ObservableCollection<InspectionCycleDto> Items
        {
            get => _items;
            private set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Ok command implementation.
        /// </summary>
        public void Ok()
        {
            if (CanOk)
            {
                // The chosen cycle is handed back as the result's Data.
                Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok,
                    Data = SelectedItem
                });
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
            // Goes through the same CanOk check, so Enter does nothing while the dialog is
            // invalid.
            Ok();
        }
    }
}
