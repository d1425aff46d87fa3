/*
 * Edits a reference-typed field of a record by choosing one item from a list shown in a combo box.
 * The constructor wraps Items in the WPF default collection view and can sort that view by one
 * property, live when the view supports it. Load takes the model's current item through
 * GetValueFunc as both baseline and selection, and Update writes SelectedItem back through
 * SetValueFunc only when valid and changed. Each change of SelectedItem recomputes HasChanges by
 * reference and moves a weak property-changed subscription to the new item, so SelectedItemText
 * can follow edits of that item's DisplayText.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Data;

namespace iSiMAN5.ViewModels.Global.Editors
{
    internal class ComboboxEditorViewModel<T, IT> : EditorBase<T> where IT : class, IComboboxItem, INotifyPropertyChanged
    {

        #region Constructor


        /// <summary>
        /// Umožní naplnit combobox, v metodě ComboEditor.Load(myObject) je nastavená hodnota combo boxu, tedy hodnota vlastnosti myObject.
        /// Tato hodnota je po validaci nastavená přes metodu SetValueFunc
        /// </summary>
        /// <param name="items">List položek co se mají vypsat</param>
        /// <param name="setValueFunc">Funkce pro nastavení hodnoty</param>
        /// <param name="getValueFunc">Funkce pro získání hodnoty</param>
        /// <param name="autoUpdateSorting">indikuje, zda změny položek se projeví v seřazení</param>
        /// <param name="sortProperty">nazev vlastnosti dle které bude daný list seřazen</param>
        public ComboboxEditorViewModel(string id, ObservableCollection<IT> items, Func<T, IT> getValueFunc = null,
            Action<T, IT> setValueFunc = null,bool autoUpdateSorting = false, string sortProperty = null, bool setTitle = true)
            : base(id, setTitle)
        {
            
            this.Items = items;
            this.GetValueFunc = getValueFunc;
            this.SetValueFunc = setValueFunc;
            
            // GetDefaultView returns the one default view of this collection. The sort added below
            // therefore also applies to every other binding that uses the default view of the same
            // Items.
            SortedItems = CollectionViewSource.GetDefaultView(Items);
            if (sortProperty != null)
            {
                SortedItems.SortDescriptions.Add(new SortDescription(sortProperty, ListSortDirection.Ascending));
                if (autoUpdateSorting)
                {
                    // Live sorting is switched on only when it is requested and the view reports
                    // that it can change it. Otherwise an item whose sort property changes keeps
                    // its place until the view is refreshed.
                    if (SortedItems is ICollectionViewLiveShaping liveShaping)
                    {
                        if (liveShaping.CanChangeLiveSorting)
                        {
                            liveShaping.LiveSortingProperties.Add(sortProperty);
                            liveShaping.IsLiveSorting = true;
                        }
                    }
                }
            }
            

            // The handler reacts only to SelectedItem and SelectedItemText. It does not call
            // Update, so this editor writes back only on an explicit Update call.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(SelectedItem))
                {
                    // Identity decides a change here: picking a different object with equal
                    // content still counts as a change, and picking the loaded object again clears
                    // HasChanges.
                    HasChanges = !ReferenceEquals(SelectedItem, _originalValue);
                    SetupItemChangesWatch();
                }else
                    if (e.PropertyName == nameof(SelectedItemText))
                    {
                        // The text may only mirror the selection. Text entered with nothing
                        // selected is cleared, and text that differs from the selected item's
                        // DisplayText is reset to it. Each reset raises this handler again, and on
                        // that pass it finds nothing to correct.
                        if (SelectedItem == null && !string.IsNullOrEmpty(SelectedItemText))
                        {
                            SelectedItemText = null;
                        }
                        if(SelectedItem != null && SelectedItemText != SelectedItem.DisplayText)
                        {
                            SelectedItemText = SelectedItem.DisplayText;

                        }
                    }

            };
        }

        #endregion

        #region Properties

        // hodnota which user select
        private IT _lastSelected;

        // Underlying value of model
        private IT _originalValue;

        /// <summary>
        /// Vybraná položka z Comboboxu
        /// </summary>
        [Validate]
        public IT SelectedItem
        {
            get => _SelectedItem;

            set
            {
                if (Equals(_SelectedItem, value)) return;
                _SelectedItem = value;
                OnPropertyChanged();
            }
        }

        private IT _SelectedItem;

        /// <summary>
        /// Vybraná položka z Comboboxu
        /// </summary>
        public string SelectedItemText
        {
            get => _SelectedItemText;
            set
            {
                if (string.Equals(_SelectedItemText, value, StringComparison.Ordinal)) return;
                _SelectedItemText = value;
                OnPropertyChanged();
            }
        }

        private string _SelectedItemText;

        /// <summary>
        /// Kolekce všech položek, které combobox zobrazuje
        /// </summary>
        public ObservableCollection<IT> Items
        {
            get => _Items;
            private set
            {
                if (Equals(Items, value)) return;
                _Items = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<IT> _Items;

        /// <summary>
        /// Zdrojová collectionView, která je předávaná do comboboxu
        /// </summary>
        public ICollectionView SortedItems
        {
            get => _SortedItems;
            private set
            {
                if (Equals(_SortedItems, value)) return;
                _SortedItems = value;
                OnPropertyChanged();
            }
        }

        private ICollectionView _SortedItems;

        /// <summary>
        /// Function pro nastavení hodnoty modelu do Comboboxu
        /// </summary>
        public Func<T, IT> GetValueFunc
        {
            get => _GetValueFunc;
            set
            {
                if (Equals(GetValueFunc, value)) return;
                _GetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Func<T, IT> _GetValueFunc;

        /// <summary>
        /// Action pro změnu modelu dle ComboboxEditoru
        /// </summary>
        public Action<T, IT> SetValueFunc
        {
            get => _SetValueFunc;
            set
            {
                if (Equals(SetValueFunc, value)) return;
                _SetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Action<T, IT> _SetValueFunc;

        public string DisplayPath
        {
            get => _DisplayPath;
            private set
            {
                if (string.Equals(_DisplayPath, value, StringComparison.Ordinal)) return;
                _DisplayPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is the member path the combo box shows for each item. Its setter is private, so it
        /// stays DisplayText.
        /// </summary>
        private string _DisplayPath = nameof(IComboboxItem.DisplayText);

        #endregion

        #region Methods

        /// <summary>
        /// Nastavení hodnoty comboboxu z actual modelu
        /// </summary>
        /// <param name="objectToLoad"></param>
        public override void Load(T objectToLoad)
        {
            if (GetValueFunc == null)
            {
                throw new InvalidOperationException("GetValueFunc wasn't specified");
            }

            LoadedObject = objectToLoad;
            _originalValue = GetValueFunc(objectToLoad);
            // The baseline is set before the selection so the SelectedItem handler finds no
            // change. Setting SelectedItem also moves the DisplayText watch to the loaded item.
            SelectedItem = _originalValue;

            HasChanges = false;
            Validate(nameof(SelectedItem));
        }

        public override void Update()
        {
            if (SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }

            if (IsValid && HasChanges)
            {
                SetValueFunc(LoadedObject, SelectedItem);

                _originalValue = SelectedItem;
                HasChanges = false;
            }
        }

        /// <summary>
        /// Only a missing selection fails, and only when IsRequired. The localized
        /// Messages.Required text is attached to SelectedItem.
        /// </summary>
        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(SelectedItem))
            {
                if (SelectedItem == null && IsRequired)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true), new List<string> { propertyName });
                }
            }

            return ValidationResult.Success;
        }


        /// <summary>
        /// Moves the subscription from the previously watched item to the current one, so at most
        /// one item is watched at a time. _lastSelected records which item holds the handler, so
        /// that it can be removed on the next change. PropertyChangedEventManager holds the
        /// listener weakly, so an item in the list does not keep this editor alive, and the empty
        /// property name subscribes to every property of the item.
        /// </summary>
        private void SetupItemChangesWatch()
        {
            // stop watching previous selected item
            if (_lastSelected != null)
            {
                PropertyChangedEventManager.RemoveHandler(_lastSelected, SelectedItem_PropertyChanged, string.Empty);
            }

            // watch changes on currently selected item
            if (SelectedItem != null)
            {
                PropertyChangedEventManager.AddHandler(SelectedItem, SelectedItem_PropertyChanged, string.Empty);
            }

            // remember currently selected item
            _lastSelected = SelectedItem;


        }

        /// <summary>
        /// Only DisplayText matters. The text is read from SelectedItem, which is the sender,
        /// because only the selected item is ever watched.
        /// </summary>
        private void SelectedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IComboboxItem.DisplayText) && SelectedItem != null)
            {

                SelectedItemText = SelectedItem.DisplayText;
            }
        }

        #endregion
    }
}
