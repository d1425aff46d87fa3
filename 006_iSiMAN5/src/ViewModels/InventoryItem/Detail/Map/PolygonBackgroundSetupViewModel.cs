/*
 * Lets the user edit a table that maps category keys to polygon fill colours. The constructor
 * turns the given dictionary into a list of ColorItem sorted by text. New, Edit, Delete and
 * RandomColor change that list through ColorEditViewModel dialogs and the current selection.
 * GetSetup builds a new dictionary from the items once the dialog closes. The selection size is
 * mirrored into SelectedItemsCount so that the Caliburn.Micro Can* guards refresh. Exceptions in
 * the actions are logged and shown in an error dialog instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal class PolygonBackgroundSetupViewModel : DialogViewModelBase
    {
        /// <summary>
        /// The dictionary passed in; it is read only by InitItems and never written, so edits reach
        /// the caller only through GetSetup.
        /// </summary>
        private readonly Dictionary<string, Color> _currentSetup;

        private SortedObservableCollection<ColorItem> _items;
        private ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        private int _selectedItemsCount;
        private bool _isFixedList;

        public PolygonBackgroundSetupViewModel(Dictionary<string, Color> currentSetup)
        {
            Title = LocalizationHelper.GetLocalized("PolygonBackgroundSettings");
            _currentSetup = currentSetup;

            // Keeps SelectedItemsCount equal to the selection size, and its setter then re-raises
            // the guard notifications.
            SelectedItems.CollectionChanged += (o, e) => SelectedItemsCount = SelectedItems?.Count ?? 0;
            InitItems();
        }

        #region Properties

        public SortedObservableCollection<ColorItem> Items
        {
            get => _items;
            private set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<object> SelectedItems
        {
            get => _selectedItems;
            set
            {
                if (Equals(SelectedItems, value))
                {
                    return;
                }

                _selectedItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The only place that notifies CanEdit, CanDelete and CanRandomColor when the selection
        /// size changes.
        /// </summary>
        private int SelectedItemsCount
        {
            get => _selectedItemsCount;
            set
            {
                if (_selectedItemsCount == value)
                {
                    return;
                }

                _selectedItemsCount = value;
                OnPropertyChanged(nameof(CanEdit));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged(nameof(CanRandomColor));
                OnPropertyChanged(nameof(SelectedItemsCount));
            }
        }

        /// <summary>
        /// When true, New and Delete are disabled, Edit applies colours only, and GetColorItems
        /// returns no items.
        /// </summary>
        public bool IsFixedList
        {
            get => _isFixedList;
            private set
            {
                if (_isFixedList == value)
                {
                    return;
                }

                _isFixedList = value;
                OnPropertyChanged(nameof(CanNew));
                OnPropertyChanged(nameof(CanDelete));
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        public async void New()
        {
            if (CanNew)
            {
                try
                {
                    var vm = new ColorEditViewModel
                    {
                        Title = LocalizationHelper.GetLocalized("NewPolygonBackgroundItem"),
                        TextRequired = false
                    };
                    if ((await ShowDialog(vm)).Type == DialogResultType.Ok)
                    {
                        // Cleared first so that only the added or updated item is selected
                        // afterwards.
                        SelectedItems.Clear();

                        // An existing key is reused instead of being duplicated; for example,
                        // entering "Forest" with red when "Forest" exists recolours that item red
                        // and selects it.
                        ColorItem item = Items.Where(x => x.KeyValue == vm.Text).FirstOrDefault();                        
                        if (item != null)
                        {
                            item.SetColor(vm.Color);

                            SelectedItems.Add(item);
                        }
                        else
                        {
                            var citem = new ColorItem(vm.Text, vm.Color);

                            Items.Add(citem);
                            SelectedItems.Add(citem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanNew => !IsFixedList;

        public async Task Edit()
        {
            if (CanEdit)
            {
                try
                {
                    // A snapshot is taken because the loop below may clear and refill
                    // SelectedItems while iterating.
                    var items = SelectedItems.Cast<ColorItem>().ToList();

                    var vm = new ColorEditViewModel(items, IsFixedList)
                    {
                        Title = LocalizationHelper.GetLocalized("EditPolygonBackgroundItem"),
                        TextRequired = false
                    };

                    if ((await ShowDialog(vm)).Type == DialogResultType.Ok)
                    {
                        foreach (ColorItem item in items)
                        {
                            // With several items selected, or with a fixed list, only the colour
                            // is applied and the dialog's text is ignored.
                            if (items.Count > 1 || IsFixedList)
                            {
                                item.SetColor(vm.Color);
                            }
                            else
                            {
                                // If a single item is renamed to another item's key, that other
                                // item takes the colour and text and becomes the selection, and
                                // the edited item keeps its old values; for example, editing "A"
                                // to "B" with blue turns the existing "B" blue and leaves "A"
                                // unchanged.
                                ColorItem citem = Items.Where(x => x.KeyValue == vm.Text && x != item).FirstOrDefault();
                                if (citem != null)
                                {
                                    citem.SetColor(vm.Color);
                                    citem.Text = vm.Text;

                                    SelectedItems.Clear(); ;
                                    SelectedItems.Add(citem);
                                }
                                else
                                { 
                                    item.SetColor(vm.Color);
                                    item.Text = vm.Text;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanEdit => SelectedItemsCount > 0;

        /// <summary>
        /// Routes through Edit, so a double-click does nothing while CanEdit is false.
        /// </summary>
        public async void ItemDoubleClick()
        {
            await Edit();
        }

        public async void Delete()
        {
            if (CanDelete)
            {
                try
                {
                    var items = SelectedItems.Cast<ColorItem>().ToList();

                    string text;
                    // The confirmation names the item when one is selected and otherwise shows the
                    // count.
                    if (items.Count == 1)
                    {
                        text = LocalizationHelper.GetLocalized("PolygonBackgroundItemPlusText", items.First().Text);
                    }
                    else
                    {
                        text = LocalizationHelper.GetLocalized("SelectedPolygonBackgroundItemsPlusCount", items.Count.ToString());
                    }

                    if ((await ShowDeleteDialog(text)).Type == DialogResultType.Yes)
                    {
                        // Items are removed only after the user answers Yes.
                        Items.RemoveRange(items);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanDelete => !IsFixedList && SelectedItemsCount > 0;

        public async void RandomColor(bool same)
        {
            if (CanRandomColor)
            {
                try
                {
                    var items = SelectedItems.Cast<ColorItem>().ToList();

                    // When same is true, one colour is drawn and shared by all selected items;
                    // otherwise each item gets its own draw.
                    if (same)
                    {
                        Color color = RandomHelper.RandomColor();
                        foreach (ColorItem item in items)
                        {
                            item.SetColor(color);
                        }
                    }
                    else
                    {
                        foreach (ColorItem item in items)
                        {
                            item.SetColor(RandomHelper.RandomColor());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    await ShowErrorDialog(ex.Message);
                }
            }
        }

        public bool CanRandomColor => SelectedItemsCount > 0;

        public void Ok()
        {
            // The caller reads the result through GetSetup after this closes the dialog with Ok.
            Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
        }

        public Dictionary<string, Color> GetSetup()
        {            
            // Returns null rather than an empty dictionary when there are no items.
            if (Items != null && Items.Count > 0)
            {
                var res = new Dictionary<string, Color>();
                foreach (ColorItem item in Items)
                {
                    // The first item with a given KeyValue wins and items with a null Color are
                    // skipped; for example, (A, red), (A, blue), (B, null) gives {A: red}.
                    if (!res.ContainsKey(item.KeyValue))
                    {
                        if (item.Color != null)
                        {
                            res.Add(item.KeyValue, (Color)item.Color);
                        }
                    }
                }

                return res;
            }

            return null;
        }

        private void InitItems()
        {
            var items = GetColorItems(_currentSetup, IsFixedList);
            // The collection is sorted by Text through NaturalComparer, so items added later are
            // inserted in order.
            Items = new SortedObservableCollection<ColorItem>(items, new NaturalComparer<ColorItem>(x => x.Text));
        }

        /// <summary>
        /// Static, so it can be called without creating the dialog; it returns an empty list for a
        /// null setup or when isFixed is true, and skips any key already present by KeyValue.
        /// </summary>
        public static List<ColorItem> GetColorItems(Dictionary<string, Color> currentSetup, bool isFixed)
        {
            var items = new List<ColorItem>();
            if (currentSetup != null)
            {
                if (!isFixed)
                {
                    foreach (var item in currentSetup)
                    {
                        if (!items.Any(x => x.KeyValue == item.Key))
                        {
                            items.Add(new ColorItem(item.Key, item.Value));
                        }
                    }
                }
            }

            return items;
        }

        #endregion
    }
}
