/*
 * Edits a file path string of an object of type T, typed in or picked with the standard open-file
 * dialog. Load reads the path into both the baseline and Path. Each change of Path recomputes
 * HasChanges and, with AutoUpdate, calls Update, which writes only a valid change. When
 * DisplayOnly is set, Load, Update and change tracking all do nothing, so the editor shows
 * whatever Path holds without reading from or writing to the object.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Microsoft.Win32;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Editors
{
    internal class PathEditorViewModel<T> : EditorBase<T>
    {
        private string _originalValue;
        private string _path;
        private bool _allowMultiline = true;
        private Func<T, string> _getValueFunc;
        private Action<T, string> _setValueFunc;
        /// <summary>
        /// Filter string handed to OpenFileDialog in Browse, in the dialog's "Description|pattern"
        /// form.
        /// </summary>
        private string _openFileDialogFilter;

        public PathEditorViewModel(string id, Func<T, string> getValueFunc = null, Action<T, string> setValueFunc = null, bool setTitle = true) : base(id, setTitle)
        {
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;
            
            PropertyChanged += (o,e) =>
            {
                if (e.PropertyName == nameof(Path) && !DisplayOnly)
                {
                    // Null and "" count as the same value. For example, an original of null with
                    // Path "" gives false, while an original of null with Path "a.txt" gives true.
                    HasChanges = Path != _originalValue && (!string.IsNullOrEmpty(Path) || !string.IsNullOrEmpty(_originalValue));
                    
                    if (AutoUpdate)
                    {
                        Update();
                    }
                }
            };
        }

        [Validate]
        public string Path
        {
            get => _path;
            set
            {
                if (string.Equals(_path, value, StringComparison.Ordinal))
                {
                    return;
                }
                _path = value;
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
        
        public bool AllowMultiline
        {
            get => _allowMultiline;
            set
            {
                if (_allowMultiline == value)
                {
                    return;
                }
                _allowMultiline = value;
                OnPropertyChanged();
            }
        }
        

        public string OpenFileDialogFilter
        {
            get => _openFileDialogFilter;
            set
            {
                if(string.Equals(_openFileDialogFilter, value, StringComparison.Ordinal))
                {
                    return;
                }
                _openFileDialogFilter = value;
                OnPropertyChanged();
            }
        }

        public void Browse()
        {
            // CheckFileExists makes the dialog accept only files that exist.
            var dialog = new OpenFileDialog()
            {
                Filter = OpenFileDialogFilter,
                CheckFileExists = true,
            };
            // ShowDialog returns bool?, and only true (OK) sets Path, so cancelling leaves Path
            // unchanged. Setting Path runs the change handler, so with AutoUpdate a picked file is
            // written immediately.
            if (dialog.ShowDialog() == true)
            {
                Path = dialog.FileName;
            }
        }

        public override void Load(T objectToLoad)
        {
            // In display-only mode nothing is read and LoadedObject isn't set, so GetValueFunc may
            // be null.
            if (!DisplayOnly)
            {
                if (GetValueFunc == null)
                {
                    throw new InvalidOperationException("GetValueFunc wasn't specified");
                }

                LoadedObject = objectToLoad;

                _originalValue = GetValueFunc.Invoke(objectToLoad);
                // The baseline is set first, so the change handler computes HasChanges as false.
                Path = _originalValue;
                HasChanges = false;
                // Validated at once, so a required but empty path shows its error before any edit.
                Validate(nameof(Path));
            }
        }

        public override void Update()
        {
            if (!DisplayOnly)
            {
                if (SetValueFunc == null)
                {
                    throw new InvalidOperationException("SetValueFunc wasn't specified");
                }

                // An invalid or unchanged path is not written, and HasChanges stays true after an
                // invalid edit.
                if (IsValid && HasChanges)
                {
                    SetValueFunc.Invoke(LoadedObject, Path);
                    _originalValue = Path;
                    HasChanges = false;
                }
            }
        }

        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(Path))
            {
                // Null and empty count as missing. Whether the file exists isn't checked here;
                // only the Browse dialog checks that.
                if (string.IsNullOrEmpty(Path) && IsRequired)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true),
                        new[] { propertyName });
                }
            }

            return ValidationResult.Success;
        }
    }
}
