/*
 * Edits a nullable DateTime field of a record, with Value bound directly and no text parsing. Load
 * takes the baseline from GetValueFunc and copies it into Value. Every change of Value recomputes
 * HasChanges against that baseline. Update writes through SetValueFunc only when the editor is
 * valid and changed, then adopts the written value as the new baseline. The only rule is that
 * IsRequired forbids an empty date, and this handler never calls Update, so writing back always
 * waits for an explicit Update call.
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
    /// Editor pro DateTime
    /// </summary>
    /// <typeparam name="T">Typ modelu, se kterým pracuje</typeparam>
    internal class DateTimeEditorViewModel<T>: EditorBase<T>
    {
        #region Constructors

        /// <summary>
        /// Konstruktor DateTime editoru
        /// </summary>
        /// <param name="id">Id editoru</param>
        /// <param name="setValueFunc">Funkce pro změnu hodnoty modelu</param>
        /// <param name="getValueFunc">Function pro nastavení hodnoty textboxu tak, aby reflektoval model</param>
        /// <param name="setTitle">Indikuje, zda je potřeba nastavit název property do Labelu</param>
        public DateTimeEditorViewModel(string id, Func<T, DateTime?> getValueFunc = null, Action<T, DateTime?> setValueFunc = null, bool setTitle = true) 
            : base(id, setTitle)
        {
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;
            PropertyChanged += (o, e) =>
                                   {
                                       if (e.PropertyName != nameof(Value)) return;
                                       // Two nulls mean no change, and a null against a date means
                                       // a change. DateTime equality compares ticks only, so the
                                       // same ticks with a different Kind count as unchanged.
                                       HasChanges = Value != _originalValue;
                                   };
        }

        #endregion

        #region Properties

        private DateTime? _originalValue;

        /// <summary>
        /// Hodnota v DateTime editoru - jeji zmena provede validaci a pripadny update modelu
        /// </summary>
        [Validate]
        public DateTime? Value
        {
            get => _Value;
            set
            {
                // Uses the same tick-only equality, so a date that differs only in Kind is not
                // stored and raises nothing.
                if (Equals(Value, value)) return;
                _Value = value;
                OnPropertyChanged();
            }
        }

        private DateTime? _Value;
        /// <summary>
        /// Function pro nastavení hodnoty DateTime textboxu tak, aby reflektoval model
        /// </summary>
        public Func<T, DateTime?> GetValueFunc
        {
            get => _GetValueFunc;
            set
            {
                if (Equals(GetValueFunc, value)) return;
                _GetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Func<T, DateTime?> _GetValueFunc;
        /// <summary>
        /// Function pro změnu modelu dle DateTime editoru
        /// </summary>
        public Action<T, DateTime?> SetValueFunc
        {
            get => _SetValueFunc;
            set
            {
                if (Equals(SetValueFunc, value)) return;
                _SetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Action<T, DateTime?> _SetValueFunc;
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
            // The baseline is set before Value, so the change handler sees equal values and leaves
            // HasChanges false.
            Value = _originalValue;

            HasChanges = false;
            // Runs the IsRequired check right after loading, so a required but empty model date is
            // flagged before the user touches it.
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

                // The written date becomes the new baseline, so returning to it later counts as no
                // change.
                _originalValue = Value;
                HasChanges = false;
            }
        }

        protected internal override System.ComponentModel.DataAnnotations.ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(Value))
            {
                // Only an empty date fails, and only when IsRequired. The localized
                // Messages.Required text is attached to Value.
                if (Value == null && IsRequired)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true), new List<string> { propertyName });
                }
            }

            return ValidationResult.Success;
        }

        #endregion
    }
}
