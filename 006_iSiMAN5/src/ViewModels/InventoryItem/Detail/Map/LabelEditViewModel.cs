/*
 * Dialog for choosing one field to show in a tree marker label and, for drop-down fields, whether
 * its lookup value appears as code, description or both. The shorter constructor starts a new
 * item. The longer one preselects the field and format of an existing item and edits that same
 * object on Ok. The result is read from LabelItem after the dialog closes with Ok, and until then
 * LabelItem stays null.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using static iSiMAN5.App.Controls.TableColumn;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal class LabelEditViewModel : DialogViewModelBase
    {
        private readonly MarkerLabelItem _editedItem;
        private DataItem _selectedLabelItem;
        private LookuptableFormat _selectedLookuptableFormat;
        private MarkerLabelItem _labelItem;

        public List<DataItem> LabelItems { get; } = new List<DataItem>();

        public List<ListBoxTextItem<LookuptableFormat>> LookuptableFormats { get; } = new List<ListBoxTextItem<LookuptableFormat>>
        {
            new ListBoxTextItem<LookuptableFormat>("Code", LookuptableFormat.Code, true),
            new ListBoxTextItem<LookuptableFormat>("Description", LookuptableFormat.Description, true),
            new ListBoxTextItem<LookuptableFormat>("Both", LookuptableFormat.Both, true)
        };

        public LabelEditViewModel(List<DataItem> labelItems)
        {
            Title = LocalizationHelper.GetLocalized("NewLabelItem");
            LabelItems = labelItems;
            // CanOk mirrors IsValid, so every validity change is passed on as a CanOk change.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName ==nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanOk));
                }
            };
            // Validates at once, so IsValid and CanOk reflect the empty selection from the start.
            Validate();
        }

        public LabelEditViewModel(List<DataItem> labelItems, MarkerLabelItem labelItem) : this(labelItems)
        {
            Title = LocalizationHelper.GetLocalized("EditLabelItem");
            _editedItem = labelItem;
            // The field is matched by Id. If the stored field is no longer among LabelItems,
            // nothing is preselected and the selection stays null.
            SelectedLabelItem = LabelItems.Where(x => x.Id == labelItem.Id).FirstOrDefault();
            SelectedLookuptableFormat = labelItem.LookuptableFormat;
            // Validates again, because the selection changed after the check in the shorter
            // constructor.
            Validate();
        }

        [RequiredLocalized]
        public DataItem SelectedLabelItem
        {
            get => _selectedLabelItem;
            set
            {
                if (Equals(_selectedLabelItem, value)) return;
                _selectedLabelItem = value;
                // HasLookuptable is derived from the selection, so its change is raised here too.
                // With no selection it is false, since the null-conditional gives null rather than
                // DropDown.
                OnPropertyChanged(nameof(HasLookuptable));
                OnPropertyChanged(nameof(SelectedLabelItem));
            }
        }

        /// <summary>
        /// Selected item has lookuptable
        /// </summary>
        public bool HasLookuptable => SelectedLabelItem?.ColumnType == ColumnTypes.DropDown;

        /// <summary>
        /// Selected lookuptable format
        /// </summary>
        public LookuptableFormat SelectedLookuptableFormat
        {
            get => _selectedLookuptableFormat;
            set
            {
                if (_selectedLookuptableFormat == value) return;
                _selectedLookuptableFormat = value;
                OnPropertyChanged(nameof(SelectedLookuptableFormat));
            }
        }

        /// <summary>
        /// Return value, only if user click Ok
        /// </summary>
        public MarkerLabelItem LabelItem
        {
            get => _labelItem;
            private set
            {
                if (Equals(_labelItem, value)) return;
                _labelItem = value;
                OnPropertyChanged(nameof(LabelItem));
            }
        }

        /// <summary>
        /// Confirms entered data
        /// </summary>
        public void Ok()
        {
            if (CanOk)
            {
                // When editing, the caller's own MarkerLabelItem is changed in place; otherwise a
                // new one is created. Without Ok, LabelItem keeps its null value.
                LabelItem = _editedItem;
                if (LabelItem == null)
                {
                    LabelItem = new MarkerLabelItem();
                }
                LabelItem.Id = SelectedLabelItem.Id;
                LabelItem.Title = SelectedLabelItem.Title;
                // The format is copied even when the chosen field has no lookup table.
                LabelItem.LookuptableFormat = SelectedLookuptableFormat;
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
            }
        }

        /// <summary>
        /// Ok button is visible and enabled
        /// </summary>
        public bool CanOk => IsValid;
    }
}
