/*
 * Edits a reference of type IT on an object of type T through a combo box that shows Items by
 * DisplayPath and also accepts typed text. A changed SelectedItem, or Text typed while nothing is
 * selected, marks changes and, with AutoUpdate, calls Update. Update passes both the selected item
 * and the text to SetValueFunc, which decides how free text is stored. The required check fails
 * only when both the item and the text are empty, and Load must run first so that LoadedObject and
 * the baseline are set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Caliburn.Micro;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Editors
{
    internal class ComboboxEditorSimpleViewModel<T, IT> : EditorBase<T> where IT : class
    {
        private IT _originalValue;
        private IT _selectedItem;
        private string _text;
        private ObservableCollection<IT> _items;
        private Func<T, IT> _getValueFunc;
        private Action<T, IT, string> _setValueFunc;
        private string _displayPath;

        public ComboboxEditorSimpleViewModel(string id, string displayPath, ObservableCollection<IT> items, Func<T, IT> getValueFunc = null,
            Action<T, IT, string> setValueFunc = null, bool setTitle = true) : base(id, setTitle)
        {
            
            Items = items;
            DisplayPath = displayPath;
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            PropertyChanged += (o,e) =>
            {
                if (e.PropertyName == nameof(SelectedItem))
                {
                    // This is a reference comparison, because IT is constrained to class. An equal
                    // but distinct instance, for example a reloaded copy of the same record,
                    // therefore counts as changed.
                    HasChanges = SelectedItem != _originalValue;
                    
                    if (AutoUpdate)
                    {
                        Update();
                    }
                    
                }
                else if (e.PropertyName == nameof(Text) && SelectedItem == null)
                {
                    // Text typed with no item selected always counts as a change, even if it
                    // matches earlier text. While an item is selected, text changes are not
                    // tracked here.
                    HasChanges = true;

                    if (AutoUpdate)
                    {
                        Update();
                    }
                }
            };
        }

        /// <summary>
        /// ValidateValue below checks only this property name, so input made of text alone is
        /// checked through the SelectedItem rule.
        /// </summary>
        [Validate]
        public IT SelectedItem
        {
            get => _selectedItem;
            set
            {
                if(Equals(_selectedItem, value))
                {
                    return;
                }
                _selectedItem = value;
                OnPropertyChanged();
            }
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

        public ObservableCollection<IT> Items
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
        public Func<T, IT> GetValueFunc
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
        public Action<T, IT, string> SetValueFunc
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

        public string DisplayPath
        {
            get => _displayPath;
            set
            {
                if(string.Equals(_displayPath, value, StringComparison.Ordinal))
                {
                    return;
                }
                _displayPath = value;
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
            // The baseline is set first, so the change handler computes HasChanges as false. Load
            // leaves Text as it was.
            SelectedItem = _originalValue;
            HasChanges = false;
            Validate(nameof(SelectedItem));
        }

        public override void Update()
        {
            if(SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }
            
            // An invalid or unchanged value is not written, and an invalid edit keeps HasChanges
            // true until a later Update succeeds.
            if(IsValid && HasChanges)
            {
                SetValueFunc.Invoke(LoadedObject, SelectedItem, Text);
                // Only the item becomes the baseline and Text isn't recorded, so typing again with
                // no item selected marks a change again.
                _originalValue = SelectedItem;
                HasChanges = false;
            }
        }

        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(SelectedItem))
            {
                // For example, no item with text "abc" passes, while no item with empty text fails
                // when the field is required.
                if (SelectedItem == null && string.IsNullOrEmpty(Text) && IsRequired)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true),
                        new[] { propertyName });
                }
            }

            return ValidationResult.Success;
        }
    }
}
