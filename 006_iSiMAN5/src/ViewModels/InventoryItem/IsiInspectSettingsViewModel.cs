/*
 * Lets the user choose which item-list columns are shown and in what order, and set a date range
 * for the inspection-date column. The caller passes in the list items and the column settings
 * list. The check, preset and move commands toggle or rearrange those same item objects.
 * Check-state changes on every item feed CanOk, and changes to the selection collection feed
 * CanMoveUp and CanMoveDown. DateRange may append a hidden inspection-date column to the caller's
 * list and edits its start and end dates in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;

namespace iSiMAN5.ViewModels.InventoryItem
{
    internal class IsiInspectSettingsViewModel : DialogViewModelBase
    {
        private ObservableCollection<ListBoxTextItem<string>> _items;
        private ObservableCollection<object> _selectedItems;
        /// <summary>
        /// Mapping names that Default checks and moves to the top, in this order; names with no
        /// matching item are skipped.
        /// </summary>
        private List<string> _defaultInventoryItemListColumnsOrder = new List<string>
        {
            "SelectorColumn",
            "OverallRating",
            "Number",
            "Tag",
            "Species"
        };

        /// <summary>
        /// Mapping names for the inspection preset, applied the same way as the default order.
        /// </summary>
        private List<string> _iSiInspectInventoryItemListColumnsOrder = new List<string>
        {
            "InspectionDate",
            "SelectorColumn",
            "OverallRating",
            "TreeWork",
            "MapLocation",
            "Photo",
            "Cabling",
            "Number",
            "Tag",
            "Species"
        };

        /// <summary>
        /// Columns that do not count toward CanOk: checking only these leaves Ok disabled.
        /// </summary>
        private List<string> UnrealColumns { get; } = new List<string>
            {
                "SelectorColumn"
            };

        private List<IsiInspectColumnSettingsBase> _inventoryItemListColumns;
        private InspectionDateColumnSettings _inventoryItemInspectionColumn;
        private bool _autoInspectionDate;

        public IsiInspectSettingsViewModel(ObservableCollection<ListBoxTextItem<string>> items, List<IsiInspectColumnSettingsBase> inventoryItemListColumns)
        {
            Title = LocalizationHelper.GetLocalized("ISiInspectSettings");
            // Registered before SelectedItems is first assigned so that the initial collection
            // also gets its CollectionChanged handler; each later replacement of SelectedItems
            // gets a handler of its own.
            PropertyChanged += (o, e) =>
                {
                    if (e.PropertyName == nameof(SelectedItems) && SelectedItems != null)
                    {
                        SelectedItems.CollectionChanged += (a, b) =>
                            {
                                OnPropertyChanged(nameof(CanMoveUp));
                                OnPropertyChanged(nameof(CanMoveDown));
                            };
                    }
                };
            Items = items;
            SelectedItems = new ObservableCollection<object>();
            // Weak subscriptions to every item present now, so that an IsChecked change
            // re-evaluates CanOk; PreSet and DoMove only reorder these same objects, so they stay
            // subscribed.
            foreach (var item in Items)
                PropertyChangedEventManager.AddHandler(item, Item_PropertyChanged, string.Empty);
            // The list reference is stored as given, so DateRange adding a column changes the
            // caller's list too.
            InventoryItemListColumns = inventoryItemListColumns;
        }

        public ObservableCollection<ListBoxTextItem<string>> Items
        {
            get { return _items; }
            set
            {
                if (Equals(Items, value))
                    return;
                _items = value;
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged(nameof(Items));
            }
        }

        public ObservableCollection<object> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                if (Equals(SelectedItems, value))
                    return;
                _selectedItems = value;
                OnPropertyChanged(nameof(CanMoveUp));
                OnPropertyChanged(nameof(CanMoveDown));
                OnPropertyChanged(nameof(SelectedItems));
            }
        }

        private List<string> DefaultInventoryItemListColumnsOrder
        {
            get { return _defaultInventoryItemListColumnsOrder; }
            set
            {
                if (Equals(DefaultInventoryItemListColumnsOrder, value))
                    return;
                _defaultInventoryItemListColumnsOrder = value;
                OnPropertyChanged(nameof(DefaultInventoryItemListColumnsOrder));
            }
        }

        private List<string> ISiInspectInventoryItemListColumnsOrder
        {
            get { return _iSiInspectInventoryItemListColumnsOrder; }
            set
            {
                if (Equals(ISiInspectInventoryItemListColumnsOrder, value))
                    return;
                _iSiInspectInventoryItemListColumnsOrder = value;
                OnPropertyChanged(nameof(ISiInspectInventoryItemListColumnsOrder));
            }
        }

        public List<IsiInspectColumnSettingsBase> InventoryItemListColumns
        {
            get { return _inventoryItemListColumns; }
            set
            {
                if (Equals(InventoryItemListColumns, value))
                    return;
                _inventoryItemListColumns = value;
                OnPropertyChanged(nameof(InventoryItemListColumns));
            }
        }

        public InspectionDateColumnSettings InventoryItemInspectionColumn
        {
            get { return _inventoryItemInspectionColumn; }
            set
            {
                if (Equals(_inventoryItemInspectionColumn, value))
                    return;
                _inventoryItemInspectionColumn = value;
                OnPropertyChanged(nameof(InspectionDateRange));
                OnPropertyChanged(nameof(InventoryItemInspectionColumn));
            }
        }

        /// <summary>
        /// Builds the summary with the culture's short date pattern: start only gives "StartsOn"
        /// and the start date, end only gives "EndsOn" and the end date, both give "start - end",
        /// and no column or no dates give an empty string.
        /// </summary>
        public string InspectionDateRange
        {
            get {
                var result = "";
                if (InventoryItemInspectionColumn is { } x)
                {
                    if (x.StartDate.HasValue)
                    {
                        if (!x.EndDate.HasValue)   
                            result += LocalizationHelper.GetLocalized("StartsOn") + " ";
                        result += x.StartDate.Value.ToString("d");
                    }

                    if (x.EndDate.HasValue)
                    {
                        if (!x.StartDate.HasValue)
                            result += LocalizationHelper.GetLocalized("EndsOn") + " ";
                        else
                            result += " - ";
                        result += x.EndDate.Value.ToString("d");
                    }

                }
                return result;
            }
        }

        public bool AutoInspectionDate
        {
            get { return _autoInspectionDate; }
            set
            {
                if (_autoInspectionDate == value)
                    return;
                _autoInspectionDate = value;
                OnPropertyChanged(nameof(AutoInspectionDate));
            }
        }

        public void CheckAll()
        {
            Items.ForEach(x => x.IsChecked = true);
        }

        public void UncheckAll()
        {
            Items.ForEach(x => x.IsChecked = false);
        }

        public async void MoveUp()
        {
            if (CanMoveUp)
                await DoMove(true);
        }

        public bool CanMoveUp => SelectedItems.Count > 0;

        public async void MoveDown()
        {
            if (CanMoveDown)
                await DoMove(false);
        }

        public bool CanMoveDown => SelectedItems.Count > 0;

        /// <summary>
        /// Works in two passes: first every item is checked exactly when its value is in the
        /// preset, then the preset items are moved to the front in preset order. The insert index
        /// only advances for names that exist. For preset [A, B, C] and items [C, X, A], B is
        /// skipped, A goes to position 0 giving [A, C, X], and C goes to position 1, leaving [A, C,
        /// X]; unchecked items keep their relative order after them.
        /// </summary>
        public void PreSet(List<string> preset)
        {
            var index = 0;
            foreach (var item in Items)
            {
                if (preset.Contains(item.Value))
                    item.IsChecked = true;
                else
                    item.IsChecked = false;
            }

            foreach (var mappingName in preset)
            {
                var item = Items.FirstOrDefault(x => x.Value == mappingName);
                if (item != null)
                {
                    item.IsChecked = true;
                    Items.Remove(item);
                    Items.Insert(index++, item);
                }
            }
        }

        public void Default()
        {
            PreSet(DefaultInventoryItemListColumnsOrder);
        }

        public void ISiInspect()
        {
            PreSet(ISiInspectInventoryItemListColumnsOrder);
        }

        /// <summary>
        /// Closing only reports Ok; the chosen columns, order and date range live in the
        /// collections and objects passed to the constructor.
        /// </summary>
        public async void Ok()
        {
            if (CanOk)
            {
                try
                {
                    Controller.CloseDialog(new DialogResult
                    {
                        Type = DialogResultType.Ok
                    });
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
                finally
                {
                    Loading = false;
                }
            }
        }

        public bool CanOk
        {
            get
            {
                var list = Items.Where(x => x.IsChecked).Select(x => x.Value).ToList();

                // Example: if only SelectorColumn is checked, the list is non-empty but holds only
                // an unreal column, so Ok stays disabled.
                return list.Count > 0 && list.Any(x => !UnrealColumns.Contains(x));
            }
        }

        public async void DateRange()
        {
            try
            {
                // The inspection-date column is created on first use as a hidden column and
                // appended to the shared column list; it stays there even if the date dialog is
                // then cancelled.
                if (InventoryItemInspectionColumn == null)
                {
                    InventoryItemInspectionColumn = new InspectionDateColumnSettings {
                        MappingName = "InspectionDate",
                        IsHidden = true
                    };
                    InventoryItemListColumns.Add(InventoryItemInspectionColumn);
                }
                
                var vm = new DateRangeDialogViewModel
                {
                    Title = LocalizationHelper.GetLocalized("InspectionDateRange"),
                    Message = LocalizationHelper.GetLocalized("Messages.DateRangeInstructions"),
                    StartDate = InventoryItemInspectionColumn.StartDate,
                    EndDate = InventoryItemInspectionColumn.EndDate,
                    StartInputHint = LocalizationHelper.GetLocalized("StartDate"),
                    EndInputHint = LocalizationHelper.GetLocalized("EndDate")
                };
                var result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    InventoryItemInspectionColumn.StartDate = vm.StartDate;
                    InventoryItemInspectionColumn.EndDate = vm.EndDate;
                    // Changing the dates on the column object bypasses this class's setters, so
                    // the summary text must be raised by hand.
                    OnPropertyChanged(nameof(InspectionDateRange));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Moves each selected item one place up or down, while a selected block that already
        /// touches the edge keeps its internal order.
        /// </summary>
        private async Task DoMove(bool up)
        {
            try
            {
                // Sorting by current index, and reversing for a downward move, makes the item
                // nearest the target edge move first so it frees the slot for the next one.
                var list = SelectedItems.Cast<ListBoxTextItem<string>>().OrderBy(x => Items.IndexOf(x)).ToList();
                if (!up)
                    list.Reverse();
                foreach (var selected in list)
                {
                    var oldIndex = Items.IndexOf(selected);
                    var selectedIndex = list.IndexOf(selected);
                    // An item moves only if its index is greater than the number of selected items
                    // ahead of it in the list. Going up in [A, B, C, D], selecting A and C leaves
                    // A at 0 and moves C to 1, giving [A, C, B, D]; selecting A and B moves
                    // neither, since B's index 1 is not greater than its place 1. Going down,
                    // selecting C and D leaves both, since D is last and C's index 2 is not below
                    // 4 - 1 - 1.
                    if (up && oldIndex > 0 && oldIndex > selectedIndex)
                        Items.Move(oldIndex, oldIndex - 1);
                    else if (!up && oldIndex < Items.Count - 1 && oldIndex < Items.Count - selectedIndex - 1)
                        Items.Move(oldIndex, oldIndex + 1);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Only IsChecked is watched because CanOk depends on nothing else in an item.
        /// </summary>
        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsChecked")
                OnPropertyChanged(nameof(CanOk));
        }
    }
}
