/*
 * Four view models each tie one field of an inventory item to an editor. A getter delegate
 * supplies the value in Load, which records it as the original and validates it, and a setter
 * delegate writes it back in Update. A PropertyChanged handler in each type compares the live
 * value with the recorded original to keep ValueChanged current. Update writes only when IsValid
 * and ValueChanged are both true, then takes the written value as the new original, and it always
 * hands the setter the InventoryItem stored by the last Load. ValidateValue applies the built-in
 * checks first and then any CustomValidation, whose result is returned in place of success.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.ViewModels.Base;
using Caliburn.Micro;
using CalroNia.Wpf.Extensions;

using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Data;
using System.Collections.Generic;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem
{
	/// <summary>
	/// Integer field whose editor binds to the ValueString text, while Value is parsed from that
	/// text on every read, so the text is the only stored form of the number. Min and Max are
	/// optional inclusive bounds, and null disables either one.
	/// </summary>
	internal class IntegerItemViewModel<T> : BasicViewItemBase<T> where T : InventoryItemDto
	{
        #region Private variables
        /// <summary>
        /// Value read from the item by the last Load or written by the last Update; ValueChanged is
        /// measured against it.
        /// </summary>
        private int? _originalValue;
        private string _valueString;
        private int? _min;
        private int? _max;
        private Func<T, int?> _getValueFunc;
        private Action<T, int?> _setValueFunc;
        private Func<IntegerItemViewModel<T>, T, ValidationResult> _customValidation;
        #endregion



        #region Properties

        /// <summary>
        /// Properties can be transfered from or to this property
        /// at the same time, to properly handle empty values (null),
        /// this should be used as a bridge between ui and internal values
        /// </summary>
        [Int]
        public string ValueString
        {
            get { return _valueString; }
            set
            {
                if (_valueString == value)
                    return;

                _valueString = value;
                // Value is announced before ValueString because Value has no field of its own; the
                // constructor's handler listens for Value, so typing in the editor is what updates
                // ValueChanged.
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged();
            }
        }

        public int? Value
        {
            // Parsed afresh from ValueString through TryConvert on each read, so setting Value to
            // 42 stores "42" and setting it to null stores null text.
            get { return ValueString.TryConvert<int?>(); }
            set
            {
                // Comparing with the parsed current value means assigning the number already
                // shown, such as 7 over "7", changes nothing and raises nothing.
                if (Value == value)
                    return;

                // Assigning through ValueString keeps the text as the single stored form; that
                // setter already announces Value as well.
                ValueString = value?.ToString();
                OnPropertyChanged();
            }
        }

        public int? Min
        {
            get { return _min; }
            set
            {
                if (Min == value)
                    return;

                _min = value;
                OnPropertyChanged();
            }
        }

        public int? Max
        {
            get { return _max; }
            set
            {
                if (Max == value)
                    return;

                _max = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads this field's value from the item; Load requires it unless DisplayOnly is set.
        /// </summary>
        public Func<T, int?> GetValueFunc
        {
            get { return _getValueFunc; }
            set
            {
                if (Equals(GetValueFunc, value))
                    return;

                _getValueFunc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes the edited value to the item; Update requires it unless DisplayOnly is set.
        /// </summary>
        public Action<T, int?> SetValueFunc
        {
            get { return _setValueFunc; }
            set
            {
                if (Equals(SetValueFunc, value))
                    return;

                _setValueFunc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Optional rule run only after the required and range checks pass; it receives this view
        /// model and the loaded item, and its result is returned as is.
        /// </summary>
        public Func<IntegerItemViewModel<T>, T, ValidationResult> CustomValidation
        {
            get { return _customValidation; }
            set
            {
                if (Equals(CustomValidation, value))
                    return;

                _customValidation = value;
                OnPropertyChanged();
            }
        }

        public override bool CanCopyPaste => true;
        #endregion



        #region Public variables
        #endregion



        #region Constructors
        public IntegerItemViewModel(InventoryItemViewBase parent, string id,
            Func<T, int?> getValueFunc = null, Action<T, int?> setValueFunc = null) :
            base(parent, id, true)
        {
            AutoRaiseEditEnd = false;       // Otherwise changes are lost when user hit enter
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            // Nullable comparison treats two nulls as equal, so with an original of 5, typing "5"
            // leaves ValueChanged false, and clearing a field that was loaded empty does too. A
            // DisplayOnly item never marks itself changed here.
            PropertyChanged += delegate (object o, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Value))
                {
                    if (!DisplayOnly)
                        ValueChanged = !(Value == _originalValue);
                }
            };
        }
        #endregion



        #region Private methods
        #endregion



        #region Public methods
        public override void Load(T inventoryItem)
        {
            base.Load(inventoryItem);

            // A display-only item only keeps the item reference; it needs no getter and records no
            // original.
            if (!DisplayOnly)
            {
                if (GetValueFunc == null)
                    throw new InvalidOperationException("GetValueFunc wasn't specified");

                InventoryItem = inventoryItem;
                // The original is stored before ValueString is assigned so the change handler, firing
                // during the assignment, already compares against the new original; ValueChanged
                // is then cleared explicitly in any case.
                _originalValue = GetValueFunc(inventoryItem);
                ValueString = _originalValue?.ToString();
                ValueChanged = false;

                // Validating on load flags a missing required value or an out-of-range stored
                // number before the user edits anything.
                Validate(nameof(ValueString));

                return;
            }

            InventoryItem = inventoryItem;
        }

        public override void Update()
        {
            base.Update();

            // SetValueFunc is checked on every Update that is not display-only, so an item without
            // a setter throws even when nothing changed.
            if (!DisplayOnly)
            {
                if (SetValueFunc == null)
                    throw new InvalidOperationException("SetValueFunc wasn't specified");

                // Invalid or unchanged values stay in the view model and are not written; moving
                // the original to the written value makes a later identical edit count as
                // unchanged.
                if (IsValid && ValueChanged)
                {
                    SetValueFunc(InventoryItem, Value);
                    _originalValue = Value;
                    ValueChanged = false;
                }
            }
        }
        #endregion



        #region Protected\Internal methods
        /// <summary>
        /// Only ValueString is checked, matching the name Load validates; any other property name
        /// passes.
        /// </summary>
        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(ValueString))
            {
                // The required check applies only to an empty value and the bounds only to a
                // number, so an empty, non-required field goes straight to the custom rule.
                if (Value == null)
                {
                    if (IsRequired)
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true), new List<string> { propertyName });
                }
                else
                {
                    // Bounds are inclusive: with Min 1 and Max 10, a value of 0 returns the Min
                    // message with "1", 11 returns the Max message with "10", and 1 or 10 pass.
                    if (Min != null && Value < Min)
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Min", Min.ToString()), new List<string> { propertyName });

                    if (Max != null && Value > Max)
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Max", Max.ToString()), new List<string> { propertyName });
                }

                // The custom rule is reached only when the built-in checks passed, and its result,
                // success or failure, is what the method returns.
                if (CustomValidation != null)
                    return CustomValidation(this, InventoryItem);
            }

            return ValidationResult.Success;
        }
        #endregion
    }



    /// <summary>
    /// Checkbox field holding a plain bool; a null from the item loads as unchecked, and there is
    /// no required check because the value is always true or false.
    /// </summary>
    internal class CheckboxItemViewModel<T> : BasicViewItemBase<T> where T : InventoryItemDto
    {
        #region Private variables
        /// <summary>
        /// State as loaded or last written, with null from the getter stored as false.
        /// </summary>
        private bool _originalValue;

        private bool _value;
        private Func<T, bool?> _getValueFunc;
        private Action<T, bool> _setValueFunc;
        private Func<CheckboxItemViewModel<T>, T, ValidationResult> _customValidation;
        #endregion



        #region Properties
        [Validate]
        public bool Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;

                _value = value;
                OnPropertyChanged();
            }
        }

        public Func<T, bool?> GetValueFunc
        {
            get { return _getValueFunc; }
            set
            {
                if (Equals(GetValueFunc, value))
                    return;

                _getValueFunc = value;
                OnPropertyChanged();
            }
        }

        public Action<T, bool> SetValueFunc
        {
            get { return _setValueFunc; }
            set
            {
                if (Equals(SetValueFunc, value))
                    return;

                _setValueFunc = value;
                OnPropertyChanged();
            }
        }

        public Func<CheckboxItemViewModel<T>, T, ValidationResult> CustomValidation
        {
            get { return _customValidation; }
            set
            {
                if (Equals(CustomValidation, value))
                    return;

                _customValidation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checkbox values opt out of copy and paste, unlike the other three fields.
        /// </summary>
        public override bool CanCopyPaste => false;
        #endregion



        #region Public variables
        #endregion



        #region Constructors
        public CheckboxItemViewModel(InventoryItemViewBase parent, string id,
            Func<T, bool?> getValueFunc = null, Action<T, bool> setValueFunc = null) :
            base(parent, id, true)
        {
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            // Unlike the integer field, this handler has no DisplayOnly guard, and Load and Update
            // here always require both delegates.
            PropertyChanged += delegate (object o, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Value))
                    ValueChanged = !(Value == _originalValue);
            };
        }
        #endregion



        #region Private methods
        #endregion



        #region Public methods
        public override void Load(T inventoryItem)
        {
            base.Load(inventoryItem);

            if (GetValueFunc == null)
                throw new InvalidOperationException("GetValueFunc wasn't specified");

            InventoryItem = inventoryItem;
            // A null becomes false, so ticking and then unticking a field loaded as null ends
            // unchanged and writes nothing.
            _originalValue = GetValueFunc(inventoryItem) ?? false;
            Value = _originalValue;
            ValueChanged = false;

            // Validated under the name Value, the only name ValidateValue acts on.
            Validate(nameof(Value));
        }

        public override void Update()
        {
            base.Update();

            if (SetValueFunc == null)
                throw new InvalidOperationException("SetValueFunc wasn't specified");

            // Only a valid, changed state is written; afterwards the written state is the new
            // baseline.
            if (IsValid && ValueChanged)
            {
                SetValueFunc(InventoryItem, Value);
                _originalValue = Value;
                ValueChanged = false;
            }
        }
        #endregion



        #region Protected\Internal methods
        /// <summary>
        /// With no CustomValidation set, the checkbox is always valid.
        /// </summary>
        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(Value))
            {
                if (CustomValidation != null)
                    return CustomValidation(this, InventoryItem);
            }

            return ValidationResult.Success;
        }
        #endregion
    }



    /// <summary>
    /// List selection field: SelectedItem comes from Items, SortedItems is the view the editor can
    /// bind to, and SelectedItemText mirrors the selected item's DisplayText, following changes to
    /// that text while the item stays selected.
    /// </summary>
    internal class ComboboxItemViewModel<T, IT> : BasicViewItemBase<T> where T : InventoryItemDto where IT : class, IComboboxItem, INotifyPropertyChanged
	{
        #region Private variables
        /// <summary>
        /// Item as loaded or last written; ValueChanged compares SelectedItem with it by reference.
        /// </summary>
        private IT _originalValue;
        /// <summary>
        /// The one item currently subscribed for DisplayText changes, kept so the subscription can
        /// be removed when the selection moves.
        /// </summary>
        private IT _lastSelected;

        private IT _selectedItem;
        private string _selectedItemText;
        /// <summary>
        /// Defaults to the DisplayText member name of IComboboxItem for use as a display path; the
        /// setter is private and nothing here changes it.
        /// </summary>
        private string _displayPath = nameof(IComboboxItem.DisplayText);
        private ObservableCollection<IT> _items;
        private ICollectionView _sortedItems;
        private Func<T, IT> _getValueFunc;
        private Action<T, IT> _setValueFunc;
        private Func<ComboboxItemViewModel<T, IT>, T, ValidationResult> _customValidation;
        private object _extraContent;
		#endregion



		#region Properties
		[Validate]
        public IT SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Equals lets an override on IT decide equality, so an instance equal to the
                // current one does not replace it, while ValueChanged still compares by reference.
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;
                OnPropertyChanged();
            }
        }

        public string SelectedItemText
        {
            get { return _selectedItemText; }
            set
            {
                if (_selectedItemText == value)
                    return;

                _selectedItemText = value;
                OnPropertyChanged();
            }
        }

		public ObservableCollection<IT> Items
		{
            get { return _items; }
            private set
            {
                if (Equals(Items, value))
                    return;

                _items = value;
                OnPropertyChanged();
            }
        }

        public ICollectionView SortedItems
        {
            get { return _sortedItems; }
            private set
            {
                if (Equals(_sortedItems, value))
                    return;

                _sortedItems = value;
                OnPropertyChanged();
            }
        }

        public Func<T, IT> GetValueFunc
        {
            get { return _getValueFunc; }
            set
            {
                if (Equals(GetValueFunc, value))
                    return;

                _getValueFunc = value;
                OnPropertyChanged();
            }
        }

        public Action<T, IT> SetValueFunc
        {
            get { return _setValueFunc; }
            set
            {
                if (Equals(SetValueFunc, value))
                    return;

                _setValueFunc = value;
                OnPropertyChanged();
            }
        }

        public Func<ComboboxItemViewModel<T, IT>, T, ValidationResult> CustomValidation
        {
            get { return _customValidation; }
            set
            {
                if (Equals(CustomValidation, value))
                    return;

                _customValidation = value;
                OnPropertyChanged();
            }
        }

        public string DisplayPath
        {
            get { return _displayPath; }
            private set
            {
                if (_displayPath == value)
                    return;

                _displayPath = value;
                OnPropertyChanged();
            }
        }

        public override bool CanCopyPaste => true;

        public object ExtraContent
		{
			get { return _extraContent; }
			set
			{
				if (Equals(_extraContent, value))
					return;

				_extraContent = value;
				OnPropertyChanged();
			}
		}
		#endregion



		#region Public variables
		#endregion



		#region Constructors
		public ComboboxItemViewModel(InventoryItemViewBase parent, string id, ObservableCollection<IT> items,
            Func<T, IT> getValueFunc = null, Action<T, IT> setValueFunc = null, bool autoUpdateSorting = false, string sortProperty = null) :
			base(parent, id, true)
		{
			Items = items;
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            // Setup sorting
            SortedItems = CollectionViewSource.GetDefaultView(Items);
            // GetDefaultView returns the default view WPF keeps for the collection itself, so the
            // sort added below applies to every binding that uses the default view of the same
            // Items.
            if (sortProperty != null)
            {
                // Sorting is changed through Execute.OnUIThread because a collection view must be
                // changed on its dispatcher thread.
                Execute.OnUIThread(() =>
                {
                    SortedItems.SortDescriptions.Add(new SortDescription(sortProperty, ListSortDirection.Ascending));
                    // Live sorting re-sorts the list when sortProperty changes on an item, which
                    // the INotifyPropertyChanged constraint on IT makes reportable. It is turned
                    // on only when requested and when the view supports it; otherwise the order is
                    // kept until the view refreshes.
                    if (autoUpdateSorting && SortedItems is ICollectionViewLiveShaping liveSortedCollection && liveSortedCollection.CanChangeLiveSorting)
                    {
                        liveSortedCollection.LiveSortingProperties.Add(sortProperty);
                        liveSortedCollection.IsLiveSorting = true;
                    }
                });
            }

            // Watch for changes
            PropertyChangedEventManager.AddHandler(this, ComboboxItemViewModel_PropertyChanged, string.Empty);
		}
        #endregion



        #region Private methods
        /// <summary>
        /// Runs after every change of SelectedItem, through the constructor's handler, and moves
        /// the weak DisplayText subscription from the previous selection to the new one, so at most
        /// one item is watched at a time.
        /// </summary>
        private void SetupItemChangesWatch()
		{
			// Stop watching old selected value
			if (_lastSelected != null)
				PropertyChangedEventManager.RemoveHandler(_lastSelected, SelectedItem_PropertyChanged, string.Empty);

			// Start watching new selected value
			if (SelectedItem != null)
				PropertyChangedEventManager.AddHandler(SelectedItem, SelectedItem_PropertyChanged, string.Empty);

            _lastSelected = SelectedItem;
        }
        #endregion



        #region Public methods
        public override void Load(T inventoryItem)
		{
			base.Load(inventoryItem);

            if (GetValueFunc == null)
                throw new InvalidOperationException("GetValueFunc wasn't specified");

            InventoryItem = inventoryItem;
            // As in the other fields, the original is stored before SelectedItem so the change
            // handler compares against it; the same handler also starts watching the loaded item.
            _originalValue = GetValueFunc(inventoryItem);
            SelectedItem = _originalValue;
            ValueChanged = false;

            // Validated on load so an empty required selection is flagged at once.
            Validate(nameof(SelectedItem));
		}

		public override void Update()
		{
			base.Update();

            if (SetValueFunc == null)
                throw new InvalidOperationException("SetValueFunc wasn't specified");

            // Only a valid, changed selection is written; the written item becomes the baseline
            // for later comparisons.
            if (IsValid && ValueChanged)
            {
                SetValueFunc(InventoryItem, SelectedItem);
                _originalValue = SelectedItem;
                ValueChanged = false;
            }
        }
        #endregion



        #region Protected\Internal methods
        /// <summary>
        /// An empty selection fails only when required; otherwise the custom rule runs for both
        /// filled and empty selections, and its result is returned.
        /// </summary>
        protected internal override ValidationResult ValidateValue(string propertyName)
		{
			if (propertyName == nameof(SelectedItem))
			{
				if (SelectedItem == null)
				{
					if (IsRequired)
						return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true), new List<string> { nameof(SelectedItem) });
				}

				if (CustomValidation != null)
					return CustomValidation(this, InventoryItem);
			}

			return ValidationResult.Success;
		}
        #endregion



        #region Events
		/// <summary>
		/// Copies the new DisplayText whenever the watched selected item reports a change to it, so
		/// a renamed selection keeps its shown text current.
		/// </summary>
		private void SelectedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IComboboxItem.DisplayText) && SelectedItem != null)
				SelectedItemText = SelectedItem.DisplayText;
        }

        /// <summary>
        /// Receives this view model's own notifications for all property names through the weak
        /// manager registered in the constructor.
        /// </summary>
        private void ComboboxItemViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedItem))
            {
                // Reference comparison, since IT is only constrained to class: picking a different
                // instance with the same content still counts as a change.
                ValueChanged = SelectedItem != _originalValue;
                SetupItemChangesWatch();
            }

            // Keeps the text tied to the selection: with no selection the text is cleared, and
            // text that differs from the selected item's DisplayText is reset to it. Each
            // correction raises this event again, and the second pass finds the text consistent
            // and stops.
            if (e.PropertyName == nameof(SelectedItemText))
            {
                if (SelectedItem == null && !string.IsNullOrEmpty(SelectedItemText))
                    SelectedItemText = null;

                if (SelectedItem != null && SelectedItemText != SelectedItem.DisplayText)
                    SelectedItemText = SelectedItem.DisplayText;
            }
        }
        #endregion
    }



    /// <summary>
    /// Free-text field in which null and empty text count as the same value; AllowMultiline is only
    /// a flag stored for the view to read.
    /// </summary>
    internal class TextItemViewModel<T> : BasicViewItemBase<T> where T : InventoryItemDto
	{
        #region Private variables
        /// <summary>
        /// Text as loaded or last written; ValueChanged is measured against it.
        /// </summary>
        private string _originalValue;

        private string _text;
        private Func<T, string> _getValueFunc;
        private Action<T, string> _setValueFunc;
        private Func<TextItemViewModel<T>, T, ValidationResult> _customValidation;
		private bool _allowMultiline;
		#endregion



		#region Properties
		[Validate]
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;

                _text = value;
                OnPropertyChanged();
            }
        }

        public Func<T, string> GetValueFunc
        {
            get { return _getValueFunc; }
            set
            {
                if (Equals(GetValueFunc, value))
                    return;

                _getValueFunc = value;
                OnPropertyChanged();
            }
        }

        public Action<T, string> SetValueFunc
        {
            get { return _setValueFunc; }
            set
            {
                if (Equals(SetValueFunc, value))
                    return;

                _setValueFunc = value;
                OnPropertyChanged();
            }
        }

        public Func<TextItemViewModel<T>, T, ValidationResult> CustomValidation
        {
            get { return _customValidation; }
            set
            {
                if (Equals(CustomValidation, value))
                    return;

                _customValidation = value;
                OnPropertyChanged();
            }
        }

        public bool AllowMultiline
        {
            get { return _allowMultiline; }
            set
            {
                if (_allowMultiline == value)
                    return;

                _allowMultiline = value;
                OnPropertyChanged();
            }
        }

        public override bool CanCopyPaste => true;
		#endregion



		#region Public variables
		#endregion



		#region Constructors
		public TextItemViewModel(InventoryItemViewBase parent, string id,
            Func<T, string> getValueFunc = null, Action<T, string> setValueFunc = null) :
            base(parent, id, true)
        {
            AutoRaiseEditEnd = false;               // Otherwise changes are lost when user hit enter
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            PropertyChanged += delegate (object o, PropertyChangedEventArgs e)
            {
                // Null and empty are treated alike: with an original of null, an edit to "" is
                // unchanged, while "a" against null, or "" against "a", is a change.
                if (e.PropertyName == nameof(Text))
                    ValueChanged = Text != _originalValue && (!string.IsNullOrEmpty(Text) || !string.IsNullOrEmpty(_originalValue));
            };
        }
        #endregion



        #region Private methods
        #endregion



        #region Public methods
        public override void Load(T inventoryItem)
		{
			base.Load(inventoryItem);

            if (GetValueFunc == null)
                throw new InvalidOperationException("GetValueFunc wasn't specified");

            InventoryItem = inventoryItem;
            // Stored before Text so the change handler compares against it; ValueChanged is
            // cleared afterwards either way.
            _originalValue = GetValueFunc(inventoryItem);
            Text = _originalValue;
            ValueChanged = false;

            // Validated on load so empty text in a required field is flagged before any edit.
            Validate(nameof(Text));
        }

        public override void Update()
        {
            base.Update();

            if (SetValueFunc == null)
                throw new InvalidOperationException("SetValueFunc wasn't specified");

            // Only valid, changed text is written; after writing, the written text is the
            // baseline.
            if (IsValid && ValueChanged)
            {
                SetValueFunc(InventoryItem, Text);
                _originalValue = Text;
                ValueChanged = false;
            }
        }
        #endregion



        #region Protected\Internal methods
        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(Text))
            {
                // Only null or empty text fails the required check; text made of spaces alone
                // passes it and goes on to the custom rule.
                if (string.IsNullOrEmpty(Text))
                {
                    if (IsRequired)
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true), new List<string> { nameof(Text) });
                }

                // The custom rule runs whenever the required check did not fail, and its result is
                // returned as is.
                if (CustomValidation != null)
                    return CustomValidation(this, InventoryItem);
            }

            return ValidationResult.Success;
        }
        #endregion
    }
}
