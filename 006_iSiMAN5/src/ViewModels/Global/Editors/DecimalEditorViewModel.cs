/*
 * Edits a nullable decimal field of a record through a text box. The bound text is stored in
 * ValueString, and Value is parsed from that text on every read, so the two cannot drift apart.
 * Min and Max bound the number, and IsRequired forbids an empty value. Load sets the baseline from
 * GetValueFunc and fills the text from it, and each text change recomputes HasChanges against that
 * baseline. This change handler never calls Update, so the model is written only when Update is
 * called, and only if the value is valid and changed.
 */
using System;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Global.Editors
{
    /// <summary>
    /// Editor pro decimal
    /// </summary>
    /// <typeparam name="T">Typ modelu, se kterým pracuje</typeparam>
    internal class DecimalEditorViewModel<T>: EditorBase<T>
    {
        #region Constructors

        /// <summary>
        /// Konstruktor Decimal editoru
        /// </summary>
        /// <param name="id">Id editoru</param>
        /// <param name="setValueFunc">Funkce pro změnu hodnoty modelu</param>
        /// <param name="getValueFunc">Function pro nastavení hodnoty textboxu tak, aby reflektoval model</param>
        /// <param name="setTitle">Indikuje, zda je potřeba nastavit název property do Labelu</param>
        public DecimalEditorViewModel(string id, Func<T, decimal?> getValueFunc = null, Action<T, decimal?> setValueFunc = null, bool setTitle = true) 
            : base(id, setTitle)
        {
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;
            PropertyChanged += (o, e) =>
                                   {
                                       if (e.PropertyName != nameof(Value)) return;
                                       // This is a lifted comparison: null against null is no
                                       // change, and null against any number is a change.
                                       HasChanges = Value != _originalValue;
                                   };

        }

        #endregion

        #region Properties

        private decimal? _originalValue;

        /// <summary>
        /// Text v Decimal editoru - on jeho zmene se provede validace a pripadny update modelu
        /// </summary>
        [Decimal]
        public string ValueString
        {
            get => _ValueString;
            set
            {
                if (string.Equals(_ValueString, value, StringComparison.Ordinal)) return;
                _ValueString = value;
                // Value has no field of its own. Raising it here is what lets every edit of the
                // text reach the change handler.
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged();
            }
        }

        private string _ValueString;
            
        /// <summary>
        /// Hodnota v Decimal editoru - jeji zmena provede validaci a pripadny update modelu
        /// </summary>
        public decimal? Value
        {
            // The number is parsed from the text on each read rather than kept in a field.
            get => ValueString.TryConvertToInvariantDecimal();
            set 
            {
                // Setting Value goes through the text, so the text box shows the number. Value is
                // then announced a second time after ValueString has already raised it.
                ValueString = value.HasValue ? value.Value.ToString() : null;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hodnota minima, kterou lze zadat
        /// </summary>
        public decimal? Min
        {
            get => _Min;
            set
            {
                if (Equals(Min, value)) return;
                _Min = value;
                OnPropertyChanged();
            }
        }

        private decimal? _Min;

        /// <summary>
        /// Hodnota maxima, kterou lze zadat
        /// </summary>
        public decimal? Max
        {
            get => _Max;
            set
            {
                if (Equals(Max, value)) return;
                _Max = value;
                OnPropertyChanged();
            }
        }

        private decimal? _Max;

        /// <summary>
        /// Function pro nastavení hodnoty Decimal textboxu tak, aby reflektoval model
        /// </summary>
        public Func<T, decimal?> GetValueFunc
        {
            get => _GetValueFunc;
            set
            {
                if (Equals(GetValueFunc, value)) return;
                _GetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Func<T, decimal?> _GetValueFunc;

        /// <summary>
        /// Function pro změnu modelu dle Decimal editoru
        /// </summary>
        public Action<T, decimal?> SetValueFunc
        {
            get => _SetValueFunc;
            set
            {
                if (Equals(SetValueFunc, value)) return;
                _SetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Action<T, decimal?> _SetValueFunc;

        #endregion

        #region Methods

        public override void Load(T objectToLoad)
        {
            if (GetValueFunc == null)
            {
                throw new InvalidOperationException("GetValueFunc wasn't specified");
            }

            LoadedObject = objectToLoad;
            _originalValue = GetValueFunc(objectToLoad);
            // The baseline is set before the text, so the change handler compares equal values and
            // HasChanges stays false.
            Value = _originalValue;

            HasChanges = false;
            // The rules are checked on ValueString because that is the bound property, so any
            // message appears on the text box.
            Validate(nameof(ValueString));
        }

        public override void Update()
        {
            if (SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }

            // An invalid or unchanged value is silently kept in the editor and not written.
            if (IsValid && HasChanges)
            {
                SetValueFunc(LoadedObject, Value);

                _originalValue = Value;
                HasChanges = false;
            }
        }

        protected internal override System.ComponentModel.DataAnnotations.ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(ValueString))
            {
                if (Value == null && IsRequired)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true), new List<string> { propertyName });
                }

                // Bounds are inclusive. With Min 0 and Max 100, both 0 and 100 pass, while 150
                // fails with the Max message carrying 100. An empty value skips both checks and
                // fails only through IsRequired above.
                if (Value != null)
                {
                    if (Min != null && Value < Min)
                    {
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Min", Min.ToString()), new List<string> { propertyName });
                    }

                    if (Max != null && Value > Max)
                    {
                        return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Max", Max.ToString()), new List<string> { propertyName });
                    }
                }
            }

            return ValidationResult.Success;
        }

        #endregion
    }
}
