/*
 * Edits a nullable int field of a record through a text box. The bound text lives in ValueString,
 * and Value is parsed from it on every read. Load sets the baseline from GetValueFunc and shows it
 * as text. Each text change recomputes HasChanges and, with AutoUpdate, calls Update, which writes
 * through SetValueFunc only when the value is valid and changed. Validation enforces IsRequired
 * and the optional inclusive Min and Max on the parsed number.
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
    /// Editor pro int
    /// </summary>
    /// <typeparam name="T">Typ modelu, se kterým pracuje</typeparam>
    internal class IntegerEditorViewModel<T>: EditorBase<T>
    {
        #region Constructors

        /// <summary>
        /// Konstruktor Integer editoru
        /// </summary>
        /// <param name="id">Id editoru</param>
        /// <param name="setValueFunc">Funkce pro změnu hodnoty modelu</param>
        /// <param name="getValueFunc">Function pro nastavení hodnoty textboxu tak, aby reflektoval model</param>
        /// <param name="setTitle">Indikuje, zda je potřeba nastavit název property do Labelu</param>
        public IntegerEditorViewModel(string id, Func<T, int?> getValueFunc = null, Action<T, int?> setValueFunc = null, bool setTitle = true) 
            : base(id, setTitle)
        {
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;
            PropertyChanged += (o, e) =>
                                   {
                                       if (e.PropertyName != nameof(Value)) return;
                                       HasChanges = Value != _originalValue;
                                       // With AutoUpdate, every edit of the text is offered to
                                       // Update. Update writes only when the number passes
                                       // validation and differs from the baseline, so typing 1,
                                       // 12, 120 can write each valid step in turn.
                                       if (AutoUpdate) Update();
                                   };
        }

        #endregion

        #region Properties

        /// <summary>
        /// The baseline for HasChanges is the number last loaded or written, and it is compared
        /// against the parsed text.
        /// </summary>
        private int? _originalValue;

        /// <summary>
        /// Text v Integer editoru - on jeho zmene se provede validace a pripadny update modelu
        /// </summary>
        [Int]
        public string ValueString 
        {
            get => _ValueString;
            set
            {
                if (string.Equals(_ValueString, value, StringComparison.Ordinal)) return;
                _ValueString = value;
                // Value is raised before ValueString so the change handler runs for each edit of
                // the text, even though Value stores nothing itself.
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged();
            }
        }

        private string _ValueString;

        /// <summary>
        /// Hodnota v Integer editoru - jeji zmena provede validaci a pripadny update modelu
        /// </summary>
        public int? Value 
        {
            // Parsed from the text on every read, so the number always follows what is typed.
            get => ValueString.TryConvert<int?>();
            set
            {
                // Text that already parses to the requested number is left as typed. For example,
                // if the text 007 reads as 7, setting Value to 7 changes nothing and raises
                // nothing.
                if (Equals(Value, value)) return;
                ValueString = value.HasValue ? value.Value.ToString() : null;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hodnota minima, kterou lze zadat
        /// </summary>
        public int? Min
        {
            get => _Min;
            set
            {
                if (Equals(Min, value)) return;
                _Min = value;
                OnPropertyChanged();
            }
        }

        private int? _Min;

        /// <summary>
        /// Hodnota maxima, kterou lze zadat
        /// </summary>
        public int? Max
        {
            get => _Max;
            set
            {
                if (Equals(Max, value)) return;
                _Max = value;
                OnPropertyChanged();
            }
        }

        private int? _Max;

        /// <summary>
        /// Function pro nastavení hodnoty Integer textboxu tak, aby reflektoval model
        /// </summary>
        public Func<T, int?> GetValueFunc
        {
            get => _GetValueFunc;
            set
            {
                if (Equals(GetValueFunc, value)) return;
                _GetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Func<T, int?> _GetValueFunc;

        /// <summary>
        /// Function pro změnu modelu dle Integer editoru
        /// </summary>
        public Action<T, int?> SetValueFunc
        {
            get => _SetValueFunc;
            set
            {
                if (Equals(SetValueFunc, value)) return;
                _SetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Action<T, int?> _SetValueFunc;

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
            // If the text already reads as the loaded number, the setter returns without
            // notifying. That is why HasChanges is cleared explicitly below.
            Value = _originalValue;

            HasChanges = false;
            // Validation targets ValueString, the bound property, so any message shows on the text
            // box.
            Validate(nameof(ValueString));
        }

        public override void Update()
        {
            if (SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }

            if (IsValid && HasChanges)
            {
                SetValueFunc(LoadedObject, Value);

                // The written number becomes the baseline, so HasChanges turns true again only
                // after a further edit.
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

                // Bounds are inclusive. With Min 1 and Max 10, both 1 and 10 pass, while 0 fails
                // with the Min message naming 1. An empty value skips the bounds and fails only
                // when IsRequired.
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
