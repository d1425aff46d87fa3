/*
 * Edits one nullable decimal property of an inventory item, read and written through delegates
 * that the caller supplies. The text box binds ValueString and the number lives in Value. A
 * PropertyChanged handler parses typed text into the number, and the Value setter formats a number
 * back into text. A flag stops each direction from triggering the other. Load takes the baseline
 * from GetValueFunc. Update passes valid, changed values to SetValueFunc. Validation checks
 * required, then Min, then Max, then an optional custom rule.
 */
using System;
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem
{
    internal class DecimalItemViewModel<T> : BasicViewItemBase<T> where T : InventoryItemDto
    {
        private decimal? _originalValue;
        /// <summary>
        /// Prints up to 29 decimal places and drops trailing zeros, so 1.50m shows as "1.5" and 3m
        /// shows as "3".
        /// </summary>
        private string _stringFormat = "0.#############################";

        public DecimalItemViewModel(InventoryItemViewBase parent, string id, Func<T, decimal?> getValueFunc = null, Action<T, decimal?> setValueFunc = null) : base(parent, id, true)
        {
            AutoRaiseEditEnd = false;
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(Value))
                {
                    // Any change of Value, whether typed or set in code, compares it with the
                    // baseline, and null equals only null.
                    ValueChanged = Value != _originalValue;
                }
                else if (e.PropertyName == nameof(ValueString))
                {
                    // When the Value setter formats text, the number is already correct, so
                    // re-parsing is skipped.
                    if (_valueSetting) return;

                    // Writes the backing field directly instead of the Value setter, so the user's
                    // text is not reformatted while they type; raising Value afterwards updates
                    // ValueChanged.
                    _value = _valueString.TryConvertToInvariantDecimal(null);
                    Validate(nameof(ValueString));
                    OnPropertyChanged(nameof(Value));
                }

            };

        }

        [Decimal]
        public string ValueString
        {
            get { return _valueString; }
            set
            {
                if (string.Equals(_valueString, value, System.StringComparison.Ordinal)) return;
                _valueString = value;
                OnPropertyChanged(nameof(ValueString));
            }
        }      

        private decimal? _value;
        /// <summary>
        /// True only while the Value setter assigns ValueString, and read by the ValueString
        /// handler.
        /// </summary>
        private bool _valueSetting;
        private string _valueString;

        public decimal? Value
        {
            get { return _value; }
            set
            {
                // The flag is set before ValueString is assigned, because that assignment raises
                // the ValueString event synchronously.
                _valueSetting = true;
                _value = value;

                ValueString = value.HasValue ? value.Value.ToString(StringFormat) : null;

                _valueSetting = false;
                // This is raised even when the value is equal, so ValueChanged is recomputed every
                // time.
                OnPropertyChanged(nameof(Value));
            }
        }

        public decimal? Min
        {
            get { return _min; }
            set
            {
                // Min and Max use lifted comparisons, and null means no limit on that side.
                if (Min == value) return;
                _min = value;
                OnPropertyChanged(nameof(Min));
            }
        }

        public decimal? Max
        {
            get { return _max; }
            set
            {
                if (Max == value) return;
                _max = value;
                OnPropertyChanged(nameof(Max));
            }
        }

        public string StringFormat
        {
            get { return _stringFormat; }
            set
            {
                if (string.Equals(_stringFormat, value, StringComparison.Ordinal)) return;
                _stringFormat = value;
                OnPropertyChanged(nameof(StringFormat));
            }
        }

        public Func<T, decimal?> GetValueFunc
        {
            get { return _getValueFunc; }
            set
            {
                if (Equals(GetValueFunc, value)) return;
                _getValueFunc = value;
                OnPropertyChanged(nameof(GetValueFunc));
            }
        }

        public Action<T, decimal?> SetValueFunc
        {
            get { return _setValueFunc; }
            set
            {
                if (Equals(SetValueFunc, value)) return;
                _setValueFunc = value;
                OnPropertyChanged(nameof(SetValueFunc));
            }
        }

        /// <summary>
        /// Runs after the built-in checks pass and gets this editor and the current item, so it can
        /// compare against other properties.
        /// </summary>
        public Func<DecimalItemViewModel<T>, T, ValidationResult> CustomValidation
        {
            get { return _customValidation; }
            set
            {
                if (Equals(CustomValidation, value)) return;
                _customValidation = value;
                OnPropertyChanged(nameof(CustomValidation));
            }
        }

        public override bool CanCopyPaste => true;

        private decimal? _min;
        private decimal? _max;
        private Func<T, decimal?> _getValueFunc;
        private Action<T, decimal?> _setValueFunc;
        private Func<DecimalItemViewModel<T>, T, ValidationResult> _customValidation;

        public override void Load(T inventoryItem)
        {
            base.Load(inventoryItem);

            // This check runs after base.Load, so the base class has already loaded the item when
            // the exception is thrown.
            if (GetValueFunc == null)
            {
                throw new InvalidOperationException("GetValueFunc wasn't specified");
            }

            InventoryItem = inventoryItem;

            _originalValue = GetValueFunc(inventoryItem);
            // Going through the setter fills ValueString with the formatted baseline for display.
            Value = _originalValue;
            // Reset explicitly after the assignment above, which recomputes ValueChanged.
            ValueChanged = false;

            Validate(nameof(ValueString));
        }

        public override void Update()
        {
            base.Update();

            // This throws on every Update without a setter, even when nothing changed.
            if (SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }

            if (IsValid && ValueChanged)
            {
                SetValueFunc(InventoryItem, Value);
                // The saved value becomes the new baseline, so further edits compare against it.
                _originalValue = Value;
                ValueChanged = false;
            }
        }

        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(ValueString))
            {
                // An empty or unparsable entry leaves Value null, which is an error only when
                // IsRequired is set.
                if (!Value.HasValue && IsRequired)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new[] { propertyName });
                }
                else if (Value.HasValue)
                {
                    // Range checks apply only to a number, and the first failure wins: with Min 0
                    // and Value -1, the Min message is returned with "0".
                    if (Min.HasValue && Value < Min)
                    {
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Min", Min.ToString()), new[] { propertyName });
                    }
                    if (Max.HasValue && Value > Max)
                    {
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Max", Max.ToString()), new[] { propertyName });
                    }

                }

                // This also runs when Value is null and the field is not required, so the custom
                // rule must handle null.
                if (CustomValidation != null)
                {
                    return CustomValidation(this, InventoryItem);
                }
            }

            return ValidationResult.Success;
        }
    }
}
