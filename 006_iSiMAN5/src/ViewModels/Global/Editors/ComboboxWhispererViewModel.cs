/*
 * Edits one string property of an object of type T through a text box that offers suggestions from
 * a list of strings. Load reads the value through GetValueFunc and keeps it as the baseline. Every
 * change of Text recomputes HasChanges against that baseline and, with AutoUpdate, writes at once
 * through Update. Update writes only a valid, changed value and then moves the baseline, so Load
 * must run before Update for LoadedObject to be set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Editors
{
    internal class ComboboxWhispererViewModel<T> : EditorBase<T>
    {
        /// <summary>
        /// Baseline from the last Load or successful Update. HasChanges is Text != this, which is
        /// an ordinal string comparison, so changing "abc" to "ABC" counts as a change.
        /// </summary>
        private string _originalValue;
        private string _text;
        private ObservableCollection<string> _items;
        private Func<T, string> _getValueFunc;
        private Action<T, string> _setValueFunc;

        public ComboboxWhispererViewModel(string id, ObservableCollection<string> items, Func<T, string> getValueFunc = null,
            Action<T, string> setValueFunc = null, bool setTitle = true) : base(id, setTitle)
        {

            // Items holds the same collection reference the caller passed, so suggestions added to
            // or removed from it show up here. The private setter keeps it from being swapped
            // later.
            Items = items;

            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            // Runs after each Text change, including the one Load makes. At that point
            // _originalValue is already set, so HasChanges comes out false and an automatic Update
            // writes nothing.
            PropertyChanged += (o,e) =>
            {
                if (e.PropertyName == nameof(Text))
                {
                    HasChanges = Text != _originalValue;
                    
                    if (AutoUpdate)
                    {
                        Update();
                    }
                }
            };
        }

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                {
                    return;
                }
                _text = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> Items
        {
            get => _items;
            private set
            {
                if(Equals(Items, value))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     If not specified, Load method will throws error.
        /// </summary>
        public Func<T, string> GetValueFunc
        {
            get => _getValueFunc;
            set
            {
                if(Equals(GetValueFunc, value))
                {
                    return;
                }
                _getValueFunc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     If not specified, Update method will throws error.
        /// </summary>
        public Action<T, string> SetValueFunc
        {
            get => _setValueFunc;
            set
            {
                if(Equals(SetValueFunc, value))
                {
                    return;
                }
                _setValueFunc = value;
                OnPropertyChanged();
            }
        }

        public override void Load(T objectToLoad)
        {
            if(GetValueFunc == null)
            {
                throw new InvalidOperationException("GetValueFunc wasn't specified");
            }

            LoadedObject = objectToLoad;

            _originalValue = GetValueFunc.Invoke(objectToLoad);
            Text = _originalValue;
            HasChanges = false;
            // Validated explicitly after loading, so a required but empty loaded value is flagged
            // at once, before the user edits anything.
            Validate(nameof(Text));
        }

        public override void Update()
        {
            if(SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }
            
            // An invalid or unchanged value is not written. For an invalid edit, HasChanges stays
            // true, so a later Update after the user corrects the text still writes it.
            if(IsValid && HasChanges)
            {
                SetValueFunc.Invoke(LoadedObject, Text);
                _originalValue = Text;
                HasChanges = false;
            }
        }

        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(Text))
            {
                // Null and empty both count as missing input. Whitespace such as " " passes this
                // check.
                if (string.IsNullOrEmpty(Text) && IsRequired)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true),
                        new[] { propertyName });
                }
            }

            return ValidationResult.Success;
        }
    }
}
