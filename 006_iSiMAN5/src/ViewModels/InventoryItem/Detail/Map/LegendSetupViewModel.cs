/*
 * Builds and edits the colour assigned to each value of one legend field on the map.
 * GetLegendItems turns the field's drop-down options, or the project's levels, into ColorItem
 * entries and takes any colour already saved for each value. New, Edit, Delete and RandomColor act
 * on the shared SelectedItems collection, and its count drives the Can* flags. When IsFixedList is
 * set, New and Delete are off and saved keys outside the field's own values are not added.
 * GetSetup turns the entries back into a value-to-colour dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Collections.ObjectModel;

using iSiMAN5.Data.Models;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.App.Comparers;
using iSiMAN5.App.Localization;
using CalroNia.Wpf.Tools;
using CalroNia.Wpf.Collections;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Controls.Map;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    internal class LegendSetupViewModel : DialogViewModelBase
    {
        private readonly IDataItem _legendItem;
        /// <summary>
        /// The saved value-to-colour map; it is only read, when InitItems seeds the entry colours.
        /// </summary>
        private readonly Dictionary<string, Color> _currentSetup;
        private readonly ProjectDto _project;

        private SortedObservableCollection<ColorItem> _items;
        public SortedObservableCollection<ColorItem> Items
        {
            get { return _items; }
            private set {
                if (Equals(Items, value))
                    return;

                _items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Created at declaration so the constructor can subscribe to its changes.
        /// </summary>
        private ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        public ObservableCollection<object> SelectedItems
        {
            get { return _selectedItems; }
            set {
                if (Equals(SelectedItems, value))
                    return;

                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }

        private int _selectedItemsCount;
        /// <summary>
        /// Updated only by the SelectedItems change handler. Its setter raises CanEdit, CanDelete
        /// and CanRandomColor, so the commands follow every add, remove or clear of the selection.
        /// </summary>
        private int SelectedItemsCount
        {
            get { return _selectedItemsCount; }
            set {
                if (_selectedItemsCount == value)
                    return;

                _selectedItemsCount = value;
                OnPropertyChanged("CanEdit");
                OnPropertyChanged("CanDelete");
                OnPropertyChanged("CanRandomColor");
                OnPropertyChanged("SelectedItemsCount");
            }
        }

        private bool _isFixedList = false;

        /// <summary>
        /// Only the constructor sets it. The setter raises CanNew and CanDelete because both depend
        /// on it.
        /// </summary>
        public bool IsFixedList
        {
            get { return _isFixedList; }
            private set
            {
                if (_isFixedList == value)
                    return;

                _isFixedList = value;
                OnPropertyChanged("CanNew");
                OnPropertyChanged("CanDelete");
                OnPropertyChanged("IsFixedList");
            }
        }

        public LegendSetupViewModel(IDataItem legendItem, Dictionary<string, Color> currentSetup, ProjectDto project)
        {
            Title = LocalizationHelper.GetLocalized("MapLegendSettings");

            _legendItem = legendItem;
            _currentSetup = currentSetup;
            _project = project;

            // A list is fixed when it is a drop-down from any table other than Udf, or when it
            // comes from the Level table. Example: a Udf drop-down stays open to new values, while
            // a Level column is fixed whatever its column type.
            IsFixedList = (legendItem.ColumnType == TableColumn.ColumnTypes.DropDown && legendItem.DatabaseTable != TableColumn.Tables.Udf) || legendItem.DatabaseTable == TableColumn.Tables.Level;

            // Recounts on every change, so SelectedItemsCount and the flags it raises track the
            // view's selection.
            SelectedItems.CollectionChanged += (o, e) => {
                SelectedItemsCount = SelectedItems?.Count ?? 0;
            };

            InitItems();
        }

        public async void New()
        {
            if (CanNew == false)
                return;

            try
            {
                ColorEditViewModel vm = new ColorEditViewModel() { 
                    Title = LocalizationHelper.GetLocalized("NewLegendItem")
                };
                DialogResult result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    // Cleared so that afterwards exactly the new or recoloured entry is selected.
                    SelectedItems.Clear();

                    // Text that matches an existing key recolours that entry instead of adding a
                    // second one.
                    ColorItem item = Items.Where(x => x.KeyValue == vm.Text).FirstOrDefault();
                    if (item != null) {
                        item.SetColor(vm.Color);
                        SelectedItems.Add(item);
                    }
                    else {
                        ColorItem newItem = new ColorItem(vm.Text, vm.Color);
                        Items.Add(newItem);
                        SelectedItems.Add(newItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public bool CanNew
        {
            get { return IsFixedList == false; }
        }

        public async Task Edit()
        {
            if (CanEdit == false)
                return;

            try
            {
                List<ColorItem> items = SelectedItems.Cast<ColorItem>().ToList();

                ColorEditViewModel vm = new ColorEditViewModel(items, IsFixedList) {
                    Title = LocalizationHelper.GetLocalized("EditLegendItem")
                };
                DialogResult result = await ShowDialog(vm);
                if (result.Type == DialogResultType.Ok)
                {
                    foreach (var item in items) {
                        // With several entries, or with a fixed list, only the colour is applied
                        // and the entered text is ignored. Text changes are taken only for a
                        // single entry in an editable list.
                        if (items.Count > 1 || IsFixedList) {
                            item.SetColor(vm.Color);
                        }
                        else {
                            // The object casts force a reference comparison, so the edited entry
                            // itself never matches. If another entry has the new text as its key,
                            // that entry takes the colour and text and becomes the only selection.
                            // Otherwise the edited entry is updated in place.
                            ColorItem i = Items.Where(x => x.KeyValue == vm.Text && (object)x != (object)item).FirstOrDefault();
                            if (i != null) {
                                i.SetColor(vm.Color);
                                i.Text = vm.Text;

                                SelectedItems.Clear();
                                SelectedItems.Add(i);
                            }
                            else {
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

        public bool CanEdit
        {
            get { return SelectedItemsCount > 0; }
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
                // Copied before the await, so the prompt and RemoveRange use the same entries.
                List<ColorItem> items = SelectedItems.Cast<ColorItem>().ToList();

                string text;
                if (items.Count == 1)
                    text = LocalizationHelper.GetLocalized("LegendItemPlusText", items.First().Text);
                else
                    text = LocalizationHelper.GetLocalized("SelectedLegendItemsPlusCount", items.Count.ToString());

                DialogResult result = await ShowDeleteDialog(text);
                if (result.Type == DialogResultType.Yes)
                {
                    Items.RemoveRange(items);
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
            get { return IsFixedList == false && SelectedItemsCount > 0; }
        }

        public async void RandomColor(bool same)
        {
            if (CanRandomColor == false)
                return;

            try
            {
                List<ColorItem> items = SelectedItems.Cast<ColorItem>().ToList();
                // With same set, one random colour is drawn and shared by all selected entries;
                // otherwise each entry gets its own draw.
                if (same) {
                    var color = RandomHelper.RandomColor();
                    foreach (var item in items) {
                        item.SetColor(color);
                    }
                }
                else {
                    foreach (var item in items) {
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

        public bool CanRandomColor
        {
            get { return SelectedItemsCount > 0; }
        }

        public void Ok()
        {
            Controller.CloseDialog(new DialogResult() { Type = DialogResultType.Ok });
        }

        /// <summary>
        /// Walks the entries in their current order and leaves out those without a colour. When
        /// keys repeat, the first entry wins. Example: A red, B with no colour, then A blue gives
        /// {A: red}. Null or empty Items returns null rather than an empty dictionary.
        /// </summary>
        public Dictionary<string, Color> GetSetup()
        {
            if (Items != null && Items.Count > 0) {
                Dictionary<string, Color> setup = new Dictionary<string, Color>();
                foreach (var item in Items) {
                    if (setup.ContainsKey(item.KeyValue) == false) {
                        if (item.Color.HasValue)
                            setup.Add(item.KeyValue, item.Color.Value);
                    }
                }
                return setup;
            }
            return null;
        }

        private void InitItems()
        {
            List<ColorItem> list = GetLegendItems(_legendItem, _currentSetup, _project, IsFixedList);

            Items = new SortedObservableCollection<ColorItem>(list, new NaturalComparer<ColorItem>(x => x.Text));
        }

        /// <summary>
        /// Drop-down fields yield entries from their options, Level fields from the project's
        /// levels, and any other field starts empty. Each entry's colour is looked up in
        /// currentSetup by its value, or by its text when it has no value.
        /// </summary>
        public static List<ColorItem> GetLegendItems(IDataItem legendItem, Dictionary<string, Color> currentSetup, ProjectDto project, bool isFixed)
        {
            List<ColorItem> legendItems = new List<ColorItem>();
            if (legendItem.ColumnType == TableColumn.ColumnTypes.DropDown) {
                if (legendItem.DropDownItems != null) {
                    // Fetched once per field and used only for int-valued options, to add a
                    // description to the shown text.
                    ILookuptable lookuptable = project.GetLookuptable(legendItem.DatabaseColumnName);
                    foreach (var item in legendItem.DropDownItems) {
                        string text = null;
                        string value = null;
                       
                        // Each option type supplies a display text and a stored value.
                        // UdfOptionItem has no separate value, so its text serves as the lookup
                        // key.
                        if (item is BaseModelDto dto && item is IComboboxItem v) {
                            text = v.DisplayText;
                            value = dto.Guid.ToString();
                        }
                        else if (item is UdfOptionItem uoi) {
                            text = uoi.Value;
                            value = null;
                        }
                        else if (item is ListBoxTextItem<InventoryItemTypes> typeOption) {
                            text = typeOption.Text;
                            value = typeOption.Value.ToString();
                        }
                        else if (item is ListBoxTextItem<int> intOption) {
                            text = intOption.Text;
                            int code = intOption.Value;
                            value = code.ToString();

                            // Example: an option with Value 3 whose lookup row has Code 3 and
                            // description Steel is shown as "3 - Steel", while its value stays
                            // "3".
                            if (lookuptable != null) {
                                foreach (var l in lookuptable.Data) {
                                    if (l is IIntCodedLookuptableDto n && n.Code == intOption.Value) {
                                        code = n.Code;
                                        text = code.ToString() + " - " + n.Description;
                                    }
                                }
                            }
                        }

                        // Options without text are skipped, so they get no entry and no colour.
                        if (string.IsNullOrEmpty(text) == false) {
                            Color? color = null;
                            if (currentSetup != null) {
                                if (currentSetup.ContainsKey(value ?? text)) {
                                    color = currentSetup[value ?? text];
                                }
                            }

                            var ci = new ColorItem(text, value, color);
                            // When two options share a key, only the first is kept.
                            if (legendItems.All(x => x.KeyValue != ci.KeyValue)) {
                                legendItems.Add(ci);
                            }
                        }

                    }
                }
            }
            else if (legendItem.DatabaseTable == TableColumn.Tables.Level) {
                // The project Guid comes from the part of the field's Id that Tail("_") returns.
                // If that is not a valid Guid string, the Guid constructor throws, and nothing
                // here catches it.
                Guid projectGuid = new Guid(legendItem.Id.Tail("_"));
                List<LevelDto> levels = project.GetLevels(projectGuid);
                foreach (LevelDto l in levels) {
                    string text = l.Name;
                    string value = l.Guid.ToString();

                    if (string.IsNullOrEmpty(text) == false) {
                        Color? color = null;
                        if (currentSetup != null) {
                            if (currentSetup.ContainsKey(value ?? text)) {
                                color = currentSetup[value ?? text];
                            }
                        }

                        legendItems.Add(new ColorItem(text, value, color));
                    }
                }
            }
            // Example: saved {X: red} where X is no longer among the field's values. For an
            // editable list, X is appended as its own red entry. For a fixed list it is dropped,
            // so it is missing from the next GetSetup.
            if (currentSetup != null && isFixed == false) {
                foreach (var item in currentSetup) {
                    if (legendItems.Any(x => x.KeyValue == item.Key) == false) {
                        legendItems.Add(new ColorItem(item.Key, item.Value));
                    }
                }
            }
            return legendItems;
        }

    }
}
