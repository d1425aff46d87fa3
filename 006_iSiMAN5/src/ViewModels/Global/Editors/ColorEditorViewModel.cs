/*
 * Edits a WPF Color of an object of type T. Load reads it through GetValueFunc into both the
 * baseline and Value. Every Value change recomputes HasChanges against the baseline and, with
 * AutoUpdate, writes through SetValueFunc at once. ValidateValue always succeeds, and Update
 * writes whenever the value differs from the baseline.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Editors
{
    internal class ColorEditorViewModel<T> : EditorBase<T>
    {
        /// <summary>
        /// Nullable so that it is null before the first Load. Until then any Value differs from it
        /// and counts as a change.
        /// </summary>
        private Color? _originalValue;
        private Color _value;
        private Func<T, Color> _getValueFunc;
        private Action<T, Color> _setValueFunc;

        public ColorEditorViewModel(string id, Func<T, Color> getValueFunc = null,
            Action<T, Color> setValueFunc = null, bool setTitle = true) : base(id, setTitle)
        {

            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            // NaN is the WPF value for automatic size, so a control whose Height is bound to this
            // sizes itself to its content.
            Height = double.NaN;

            PropertyChanged += (o,e) =>
            {
                if (e.PropertyName == nameof(Value))
                {
                    // Comparing a Color with a Color? is lifted: the result is equal only when the
                    // baseline is set and all channels match.
                    HasChanges = Value != _originalValue;
                    
                    if (AutoUpdate)
                    {
                        Update();
                    }
                }
            };
        }

        public Color Value
        {
            get => _value;
            set
            {
                if(Color.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     If not specified, Load method will throws error.
        /// </summary>
        public Func<T, Color> GetValueFunc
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
        public Action<T, Color> SetValueFunc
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
            // The baseline is set first so the change handler finds no change. Reading .Value
            // cannot fail here, because it was just assigned from a non-nullable Color.
            Value = _originalValue.Value;
            HasChanges = false;
        }

        public override void Update()
        {
            if(SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }

            // No IsValid check is made here. After writing, the baseline becomes Value, so calling
            // Update again writes nothing.
            if(HasChanges)
            {
                SetValueFunc.Invoke(LoadedObject, Value);
                _originalValue = Value;
                HasChanges = false;
            }
        }

        protected internal override System.ComponentModel.DataAnnotations.ValidationResult ValidateValue(string propertyName)
        {
            return System.ComponentModel.DataAnnotations.ValidationResult.Success;
        }
    }
}
