/*
 * Holds the list of data fields shown as labels on map markers while the dialog is open. The
 * constructor rebuilds that list from the saved setup, checked against the fields that can be
 * chosen. New and Edit open a LabelEditViewModel that offers only fields not already listed, and
 * Delete removes the selected entry after a confirmation. SelectedItem drives CanEdit and
 * CanDelete. Ok only closes the dialog, and Items holds the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using iSiMAN5.App.Model;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.App.Controls.Map;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal class LabelSetupViewModel : Base.DialogViewModelBase
    {
        /// <summary>
        /// The full set of choosable fields, fixed at construction; both InitItems and
        /// GetNotUsedLabelItems filter against it.
        /// </summary>
        private readonly List<DataItem> _labelItems;

        private ObservableCollection<MarkerLabelItem> _items;
        public ObservableCollection<MarkerLabelItem> Items
        {
            get { return _items; }
            private set
            {
                if (Equals(Items, value))
                    return;

                _items = value;
                OnPropertyChanged("Items");
            }
        }

        private MarkerLabelItem _selectedItem;
        public MarkerLabelItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;
                // CanEdit and CanDelete are computed from SelectedItem and have no setters, so
                // raising them here is what refreshes the bound commands.
                OnPropertyChanged("CanEdit");
                OnPropertyChanged("CanDelete");
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="labelItems">z poloľky</param>
        public LabelSetupViewModel(List<DataItem> labelItems, List<MarkerLabelItem> currentSetup)
        {
            Title = LocalizationHelper.GetLocalized("MapLabelSettings");

            _labelItems = labelItems;
            InitItems(currentSetup);
        }

        public async void New()
        {
            try
            {
                LabelEditViewModel vm = new LabelEditViewModel(GetNotUsedLabelItems());
                DialogResult result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    // Stops the same field being listed twice: if the chosen Id is already in
                    // Items, the dialog result is dropped and the selection stays as it was.
                    if (Items.Any(x => x.Id == vm.LabelItem.Id))
                        return;

                    Items.Add(vm.LabelItem);
                    SelectedItem = vm.LabelItem;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public async Task Edit()
        {
            if (CanEdit == false)
                return;

            try
            {
                // Passing true keeps the selected field among the choices, so the edit dialog can
                // still offer the field being edited although it is already in Items.
                LabelEditViewModel vm = new LabelEditViewModel(GetNotUsedLabelItems(true), SelectedItem);
                await ShowDialog(vm);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanEdit
        {
            get { return SelectedItem != null; }
        }

        public async void ItemDoubleClick()
        {
            await Edit();
        }

        public async void Delete()
        {
            if (CanDelete == false)
                return;

            try
            {
                DialogResult result = await ShowDeleteDialog(LocalizationHelper.GetLocalized("LabelItemPlusText", SelectedItem.Title));
                if (result.Type == DialogResultType.Yes)
                {
                    Items.Remove(SelectedItem);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanDelete
        {
            get { return SelectedItem != null; }
        }

        public void Ok()
        {
            Controller.CloseDialog(new DialogResult() { Type = DialogResultType.Ok });
        }

        /// <summary>
        /// Each saved entry is rebuilt as a new MarkerLabelItem. It keeps only Id and
        /// LookuptableFormat from the saved entry and takes its title from the current field list.
        /// Saved entries whose Id is missing from _labelItems are dropped, and a null setup gives
        /// an empty list. Example: saved [A, X] with fields [A, B] gives Items [A].
        /// </summary>
        private void InitItems(List<MarkerLabelItem> currentSetup)
        {
            List<MarkerLabelItem> items = new List<MarkerLabelItem>();
            if (currentSetup != null)
            {
                foreach (MarkerLabelItem item in currentSetup)
                {
                    DataItem dataItem = _labelItems.Where(x => x.Id == item.Id).FirstOrDefault();
                    if (dataItem != null)
                    {
                        items.Add(new MarkerLabelItem() {
                            Id = item.Id,
                            Title = dataItem.Title,
                            LookuptableFormat = item.LookuptableFormat
                        });
                    }
                }
            }
            
            Items = items.ToObservableCollection();
        }
        
        /// <summary>
        /// Keeps fields whose Id is not yet in Items, plus the selected one when asked. Example:
        /// fields [A, B, C], Items [A, B], B selected: without includeSelected the result is [C];
        /// with it, [B, C].
        /// </summary>
        private List<DataItem> GetNotUsedLabelItems(bool includeSelected = false)
        {
            List<DataItem> list = _labelItems.Where(x =>
                    Items.All(y => y.Id != x.Id || (includeSelected && x.Id == SelectedItem?.Id))
                )
                .ToList();

            return list;
        }
    }
}
