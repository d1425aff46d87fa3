/*
 * Edits one user-defined field of an inventory item, either as a free-text value or as a pick from
 * the field's option list, depending on the field settings' mode. Load reads the item's entry for
 * this field into SelectedItem and Text and records it as the baseline. A PropertyChanged handler
 * keeps Text and SelectedItem in step and sets ValueChanged against that baseline. Update writes
 * the edited value back into the matching entry, adding one when the item has none. In Both mode it
 * also appends a new typed value to the shared option list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using static iSiMAN5.Data.Models.UdfSettings;
using iSiMAN5.ViewModels.Base;


namespace iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem
{
    internal class UdfItemViewModel<T> : BasicViewItemBase<T> where T : InventoryItemDto
    {
        /// <summary>
        /// Baseline for ValueChanged: the value read by Load or last written by Update, or null
        /// when the item has no entry for this field.
        /// </summary>
        private string _originalValue;
        private readonly ProjectUdfSettingsDto _udfSettings;


        /// <summary>
        /// The id is "UDF" plus the settings Guid, so each field gets its own id; AutoRaiseEditEnd
        /// is turned off here as in the decimal editor.
        /// </summary>
        public UdfItemViewModel(InventoryItemViewBase parent, ProjectUdfSettingsDto udfSettings) : base(parent, "UDF" + udfSettings.Guid, false)
        {
            AutoRaiseEditEnd = false;

            _udfSettings = udfSettings;

            Title = _udfSettings.Name;
            IsEnabled = true;
            IsConfigurable = true;

            // Only ChooseFromOptions mode restricts input to the options; every other mode lets the user type a
            // value.
            AllowCustomValue = _udfSettings.Mode != UdfSettingsModes.ChooseFromOptions;

            Items = _udfSettings.UdfOptionsList.Select(x => x.Value).OrderBy(x => x).ToList();

            // One handler serves both modes, since the user can change either Text or SelectedItem
            // and both must stay consistent.
            PropertyChanged += delegate (object o, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Text))
                {
                    if (AllowCustomValue)
                    {
                        // Null and empty count as the same value, so clearing an unset field is
                        // not a change: original null and Text "" gives false, while original "A"
                        // and Text "" gives true.
                        ValueChanged = Text != _originalValue && (!string.IsNullOrEmpty(Text) || !string.IsNullOrEmpty(_originalValue));
                    }
                    else
                    {
                        // In List mode typed text is rejected by forcing Text back to the selected
                        // option; the ordinal check in the Text setter stops this from looping.
                        if (Text != SelectedItem)
                        {
                            Text = SelectedItem;
                        }
                    }

                }
                else if (e.PropertyName == nameof(SelectedItem))
                {
                    if (!AllowCustomValue)
                    {

                        // In List mode the selection is the value, and copying it to Text keeps
                        // the Text validation and display current.
                        ValueChanged = SelectedItem != _originalValue;

                        Text = SelectedItem;

                    }
                }
            };
        }

        [Validate]
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public List<string> Items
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

        public bool AllowCustomValue
        {
            get => _allowCustomValue;
            private set
            {
                if (_allowCustomValue == value)
                {
                    return;
                }

                _allowCustomValue = value;
                OnPropertyChanged(nameof(AllowCustomValue));
            }
        }

        public string SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (string.Equals(_selectedItem, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        private bool _allowCustomValue;

        public override bool CanCopyPaste => true;

        private List<string> _items;
        private string _text;
        private string _selectedItem;


        public override void Load(T inventoryItem)
        {
            base.Load(inventoryItem);

            InventoryItem = inventoryItem;

            // Items is rebuilt on every Load, so options that Update appended in Both mode appear
            // once the item is loaded again.
            Items = _udfSettings.UdfOptionsList.Select(x => x.Value).OrderBy(x => x).ToList();

            // The entry is matched by settings Guid, and the first match is used.
            var tmpUdfData = InventoryItem.UdfDataDtos.Where(x => x.UdfSettings.Guid == _udfSettings.Guid).FirstOrDefault();

            if (tmpUdfData != null)
            {
                _originalValue = tmpUdfData.Value;
            }
            else
            {
                _originalValue = null;
            }


            if (AllowCustomValue)
            {
                SelectedItem = _originalValue;
                Text = _originalValue;
            }
            else
            {
                // Text is not set here because the SelectedItem handler copies the selection into
                // it; if the selection is unchanged, no event is raised.
                SelectedItem = _originalValue;


            }

            // This comes after the assignments above, whose handlers may have set ValueChanged to
            // true.
            ValueChanged = false;

            // Validates right away so that a required but empty field is flagged as soon as the
            // item loads.
            Validate(nameof(Text));
        }
        public override void Update()
        {
            base.Update();

            // Nothing is written while the input is invalid or unchanged.
            if (IsValid && ValueChanged)
            {

                var newVal = Text;
                if (!AllowCustomValue)
                {
                    newVal = SelectedItem;
                }

                var inventoryItemUdfData = InventoryItem.UdfDataDtos.Where(x => x.UdfSettings.Guid == _udfSettings.Guid).FirstOrDefault();

                // If the item has no entry for this field yet, a new entry without a stored row is
                // added, as the item's relations are mapped for a field with no stored value.
                if (inventoryItemUdfData != null)
                {
                    inventoryItemUdfData.Value = newVal;
                }
                else
                {
                    InventoryItem.UdfDataDtos.Add(new InventoryItemUdfDataDto(null, _udfSettings) { Value = newVal });
                }

               


                // Only in OptionOrAddCustom mode is a non-empty value that is not already an option added to
                // the settings' list, which the settings object keeps and shares.
                if (_udfSettings.Mode == UdfSettingsModes.OptionOrAddCustom && !string.IsNullOrEmpty(newVal) && _udfSettings.UdfOptionsList.Count(x => x.Value == newVal) == 0)
                {
                    _udfSettings.UdfOptionsList.Add(new UdfOptionDto(new Data.Models.UdfOption()) { Value = newVal });
                }

                _originalValue = newVal;

                ValueChanged = false;
            }
        }

        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(Text))
            {
                // A field counts as empty when it has empty text in typing modes or no selection
                // in List mode; emptiness is an error only when IsRequired is set.
                if (string.IsNullOrEmpty(Text) && AllowCustomValue || SelectedItem == null && !AllowCustomValue)
                {
                    if (IsRequired)
                    {
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string> { propertyName });
                    }
                }
            }


            return ValidationResult.Success;
        }
    }
}
