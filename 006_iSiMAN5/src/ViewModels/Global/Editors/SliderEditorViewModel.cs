/*
 * Edits an integer of an object of type T with a slider described by Min, Max and Step, which
 * default to 0, 100 and 1. Load reads the value through GetValueFunc into the baseline and into
 * Value. Each Value change recomputes HasChanges and, with AutoUpdate, writes at once through
 * Update. ValidateValue always succeeds, so Update writes whenever the value differs from the
 * baseline and then moves the baseline.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Editors
{
    internal class SliderEditorViewModel<T> : EditorBase<T>
    {
        /// <summary>
        /// Null before the first Load. Until then even a Value of 0 counts as a change, because 0
        /// != null.
        /// </summary>
        private int? _originalValue;
        private int _value;
        private int _min;
        private int _max = 100;
        private int _step = 1;
        private Func<T, int> _getValueFunc;
        private Action<T, int> _setValueFunc;

        public SliderEditorViewModel(string id, Func<T, int> getValueFunc = null,
            Action<T, int> setValueFunc = null, bool setTitle = true) : base(id, setTitle)
        {

            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            PropertyChanged += (o,e) =>
            {
                if (e.PropertyName == nameof(Value))
                {
                    // Example: with a baseline of 40, moving the slider to 45 gives true, and
                    // moving it back to 40 gives false, so a round trip leaves nothing to write.
                    HasChanges = Value != _originalValue;
                    
                    if (AutoUpdate)
                    {
                        Update();
                    }
                }
            };
        }

        public int Value
        {
            get => _value;
            set
            {
                if(_value == value)
                {
                    return;
                }
                _value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Min, Max and Step are only stored and announced. Neither Load nor the Value setter
        /// clamps or snaps to them, so a loaded 150 stays 150 even with Max at 100.
        /// </summary>
        public int Min
        {
            get => _min;
            set
            {
                if(_min == value)
                {
                    return;
                }
                _min = value;
                OnPropertyChanged();
            }
        }

        public int Max
        {
            get => _max;
            set
            {
                if(_max == value)
                {
                    return;
                }
                _max = value;
                OnPropertyChanged();
            }
        }

        public int Step
        {
            get => _step;
            set
            {
                if(_step == value)
                {
                    return;
                }
                _step = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     If not specified, Load method will throws error.
        /// </summary>
        public Func<T, int> GetValueFunc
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
        public Action<T, int> SetValueFunc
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
            // cannot fail, because it was just assigned from an int.
            Value = _originalValue.Value;
            HasChanges = false;
        }

        public override void Update()
        {
            if(SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }

            // Writes only when the value changed. Afterwards the baseline equals Value, so
            // repeated Updates don't write again.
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
