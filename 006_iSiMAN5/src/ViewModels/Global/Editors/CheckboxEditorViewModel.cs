/*
 * Edits a bool field of a record of type T as a checkbox, which can also be shown as a toggle
 * button. Load reads the model value through GetValueFunc, keeps it as the baseline in
 * _originalValue and copies it into Value. Every change of Value is compared with that baseline to
 * set HasChanges, and with AutoUpdate it is pushed back at once through Update. Update writes
 * through SetValueFunc only when the editor is valid and changed, then makes the written value the
 * new baseline. Each delegate must be set before the call that uses it, or that call throws.
 */
using System;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;

namespace iSiMAN5.ViewModels.Global.Editors
{
    /// <summary>
    /// Editor pro bool
    /// </summary>
    /// <typeparam name="T">Typ modelu, se kterým pracuje</typeparam>
    internal class CheckboxEditorViewModel<T>: EditorBase<T>
    {
        #region Constructors

        /// <summary>
        /// Konstruktor Checkbox editoru
        /// </summary>
        /// <param name="id">Id editoru</param>
        /// <param name="getValueFunc">Function pro nastavení hodnoty textboxu tak, aby reflektoval model</param>
        /// <param name="setValueFunc">Funkce pro změnu hodnoty modelu</param>
        /// <param name="setTitle">Indikuje, zda je potřeba nastavit název property do Labelu</param>
        public CheckboxEditorViewModel(string id, Func<T, bool?> getValueFunc = null, Action<T, bool> setValueFunc = null, bool setTitle = true) 
            : base(id, setTitle)
        {
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;
            // Only Value notifications matter here. Because the handler calls Update, with
            // AutoUpdate every click that passes validation is written to LoadedObject straight
            // away.
            PropertyChanged += (o, e) =>
                                   {
                                       if (e.PropertyName != nameof(this.Value)) return;
                                       HasChanges = !(Value == _originalValue);
                                       if (AutoUpdate) Update();
                                   };
        }

        #endregion

        #region Properties

        /// <summary>
        /// This is the value last loaded from or written to the model, and Value is compared
        /// against it to decide HasChanges.
        /// </summary>
        private bool _originalValue = false;

        [Validate]
        public bool Value
        {
            get => _Value;
            set
            {
                if (_Value == value) return;
                _Value = value;
                OnPropertyChanged();
            }
        }

        private bool _Value;
            /// <summary>
        /// Function pro nastavení hodnoty Checkboxu tak, aby reflektoval model
        /// </summary>
        public Func<T, bool?> GetValueFunc
        {
            get => _GetValueFunc;
            set
            {
                if (Equals(GetValueFunc, value)) return;
                _GetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Func<T, bool?> _GetValueFunc;
            /// <summary>
        /// Action pro změnu modelu dle Checkbox editoru
        /// </summary>
        public Action<T, bool> SetValueFunc
        {
            get => _SetValueFunc;
            set
            {
                if (Equals(SetValueFunc, value)) return;
                _SetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Action<T, bool> _SetValueFunc;
                /// <summary>
        /// Indikuje, zda Checbox bude jeko Togle Button
        /// </summary>
        public bool IsToggle
        {
            get => _IsToggle;
            set
            {
                if (_IsToggle == value) return;
                _IsToggle = value;
                OnPropertyChanged();
            }
        }

        private bool _IsToggle;

        #endregion
        #region Methods

        public override void Load(T objectToLoad)
        {
            if (GetValueFunc == null)
            {
                throw new InvalidOperationException("GetValueFunc wasn't specified");
            }

            LoadedObject = objectToLoad;
            // A null from the model becomes false, so the box shows unchecked. The baseline is set
            // before Value, so the change handler sees no difference and any AutoUpdate call
            // writes nothing.
            _originalValue = GetValueFunc(objectToLoad).GetValueOrDefault();
            Value = _originalValue;

            // Cleared explicitly because the Value setter returns early when the box already holds
            // the loaded value, and then the handler does not run.
            HasChanges = false;
            Validate(nameof(Value));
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

                // The written value becomes the new baseline, so unchecking and rechecking later
                // is measured against what the model now holds.
                _originalValue = Value;
                HasChanges = false;
            }
        }

        /// <summary>
        /// No rule applies to a bool, so IsRequired has no effect and this editor never reports an
        /// error.
        /// </summary>
        protected internal override System.ComponentModel.DataAnnotations.ValidationResult ValidateValue(string propertyName)
        {
            return ValidationResult.Success;
        }

        #endregion

    }
}
