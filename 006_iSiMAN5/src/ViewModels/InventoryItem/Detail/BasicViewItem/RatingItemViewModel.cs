/*
 * Holds one rating on a five-step scale for an inventory item and maps it to and from a DTO
 * property through caller-supplied getter and setter functions. Load reads and decodes the stored
 * value and records it as the original. Changes to Value then set ValueChanged, and edits made
 * outside Load raise UserChangedValue. Update encodes and writes the value back only when it is
 * valid and changed. Step 1 means unrated and is stored as 0. A required item left at 1 fails
 * validation. The glossary text is rebuilt from the project's button labels each time a new
 * description dictionary is assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.BasicViewItem
{
    internal class RatingItemViewModel<T> : BasicViewItemBase<T>, IRatingVM where T : InventoryItemDto
    {
        #region Private data
        /// <summary>
        /// Decoded value from the last Load or successful Update. ValueChanged compares Value
        /// against this value.
        /// </summary>
        private int _originalValue;

        /// <summary>
        /// True while Load assigns Value, so the PropertyChanged handler updates ValueChanged but
        /// skips UserChangedValue.
        /// </summary>
        private bool _loadingValue;
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Creates a new instance of rating item view model.
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="id">View model id</param>
        /// <param name="getValueFunc">Function for returning the value from inventory item</param>
        /// <param name="setValueFunc">Function for setting the value into inventory item</param>
        public RatingItemViewModel(InventoryItemViewBase parent, string id,
            Func<T, int> getValueFunc = null, Action<T, int> setValueFunc = null) : base(parent, id, true)
        {
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;

            // The handler runs after every property change that this instance raises. It
            // recomputes ValueChanged on each change of Value, so editing back to the original
            // value clears the flag again.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(Value))
                {
                    ValueChanged = _originalValue != Value;
                    if (!_loadingValue)
                    {
                        OnUserChangedValue(Value);
                    }
                }
                else if (e.PropertyName == nameof(RatingButtonDescriptions))
                {
                    GenerateGlossary();
                }
            };

            // Items show a glossary by default. RatingBlockViewModel turns this off for its items.
            HasGlossary = true;

        }
        #endregion
        #region Public properties
        private int _value;
        /// <summary>
        /// Value
        /// </summary>
        [Validate]
        public int Value
        {
            get { return _value; }
            set
            {
                // Assigning an equal value raises no PropertyChanged. In that case neither
                // ValueChanged nor UserChangedValue is touched, which is why Load resets
                // ValueChanged explicitly.
                if (_value == value)
                    return;

                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        private Func<T, int> _getValueFunc;
        /// <summary>
        /// Function for returning the value from inventory item
        /// </summary>
        public Func<T, int> GetValueFunc
        {
            get { return _getValueFunc; }
            set
            {
                if (Equals(GetValueFunc, value))
                    return;

                _getValueFunc = value;
                OnPropertyChanged(nameof(GetValueFunc));
            }
        }

        private Action<T, int> _setValueFunc;
        /// <summary>
        /// Function for setting the value into inventory item
        /// </summary>
        public Action<T, int> SetValueFunc
        {
            get { return _setValueFunc; }
            set
            {
                if (Equals(SetValueFunc, value))
                    return;

                _setValueFunc = value;
                OnPropertyChanged(nameof(SetValueFunc));
            }
        }

        private bool _isTitleVisible = true;
        /// <summary>
        /// Indicates wheter the "Title" should be visible.
        /// </summary>
        public bool IsTitleVisible
        {
            get { return _isTitleVisible; }
            set
            {
                if (_isTitleVisible == value)
                    return;

                _isTitleVisible = value;
                OnPropertyChanged(nameof(IsTitleVisible));
            }
        }

        private Dictionary<int, string> _ratingButtonDescriptions;
        /// <summary>
        /// Description for RatingButtonDescriptions
        /// </summary>
        public Dictionary<int, string> RatingButtonDescriptions
        {
            get { return _ratingButtonDescriptions; }
            set
            {
                // Dictionary does not override Equals, so this compares references. Editing the
                // same dictionary in place does not rebuild the glossary; only assigning a new
                // instance does.
                if (Equals(RatingButtonDescriptions, value))
                    return;

                _ratingButtonDescriptions = value;
                OnPropertyChanged(nameof(RatingButtonDescriptions));
            }
        }

        /// <summary>
        /// Returns if CopyPaste feature is supported.
        /// </summary>
        public override bool CanCopyPaste
        {
            get
            {
                return false;
            }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// UserChangedValue event
        /// </summary>
        public event UserChangedValueHandler UserChangedValue;
        public delegate void UserChangedValueHandler(object myObject, UserChangedValueArgs myArgs);
        /// <summary>
        /// User changed value args class
        /// </summary>
        public class UserChangedValueArgs : EventArgs
        {
            #region Constructor & Destructor
            /// <summary>
            /// Creates a new instance of UserChangedValueArgs
            /// </summary>
            /// <param name="newValue">New value</param>
            public UserChangedValueArgs(int? newValue)
            {
                NewValue = newValue;
            }
            #endregion

            #region Public properties
            /// <summary>
            /// New value
            /// </summary>
            public int? NewValue { get; private set; }
            #endregion
        }

        /// <summary>
        /// Invokes handler for the event
        /// </summary>
        /// <param name="newValue">New value</param>
        private void OnUserChangedValue(int? newValue)
        {
            UserChangedValue?.Invoke(this, new UserChangedValueArgs(newValue));
        }

        /// <summary>
        /// Returns the string value for provided 'index'
        /// </summary>
        /// <param name="index">Value for which we return the string evaluation</param>
        /// <returns></returns>
        public string GetLabel(int index)
        {
            // Settings are reached through three levels of Parent. A null anywhere in the chain
            // gives null for every label, so GenerateGlossary then skips all entries.
            var textCollection = Parent?.Parent?.Parent?.Project?.ModelObject?.ProjectSettings;

            if (textCollection == null)
                return null;

            // Each index from 1 to 5 selects one of the project's evaluate-button label
            // properties. Any other index, including 0, returns null.
            switch (index)
            {
                case 1:
                    return textCollection.EvaluateButton0Label;
                case 2:
                    return textCollection.EvaluateButton2Label;
                case 3:
                    return textCollection.EvaluateButton3Label;
                case 4:
                    return textCollection.EvaluateButton4Label;
                case 5:
                    return textCollection.EvaluateButton5Label;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the string value for provided 'index' into array RatingButtonDescriptions
        /// </summary>
        /// <param name="index">Value for which we return the string evaluation</param>
        /// <returns></returns>
        public string GetDescription(int index)
        {
            // Returns null when no dictionary is set or the key is absent, so callers can test the
            // result for null.
            if (RatingButtonDescriptions != null && RatingButtonDescriptions.ContainsKey(index))
                return RatingButtonDescriptions[index];
            else
                return null;
        }

        /// <summary>
        /// Loads the value
        /// </summary>
        /// <param name="inventoryItem">Inventory item</param>
        public override void Load(T inventoryItem)
        {
            // The flag is set before any assignment to Value, so that the handler does not treat
            // loading as a user edit.
            _loadingValue = true;

            base.Load(inventoryItem);

            if (GetValueFunc == null)
                throw new InvalidOperationException($"{nameof(GetValueFunc)} wasn't specified");

            InventoryItem = inventoryItem;

            // Example: a stored null reaches the getter as 0 through GetValueOrDefault and decodes
            // to 1. A stored 4 stays 4.
            _originalValue = DecodeValue(GetValueFunc(inventoryItem));
            Value = _originalValue;
            // Required because the setter is silent when Value already equals the loaded value, so
            // the handler would not clear a flag left over from earlier edits.
            ValueChanged = false;

            _loadingValue = false;

            // Validation runs right after loading, so a required rating that is still unrated is
            // flagged before the user touches it.
            Validate(nameof(Value));
        }
        /// <summary>
        /// Updates the value
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (SetValueFunc == null)
                throw new InvalidOperationException($"{nameof(SetValueFunc)} wasn't specified");

            // An invalid value, such as 1 on a required item, is not written. ValueChanged stays
            // true and the DTO keeps its old value until the value becomes valid.
            if (IsValid && ValueChanged)
            {
                // Example: Value 1 is written as 0 and Value 3 as 3. The new original is the
                // decoded value, so a later Load of the same DTO gives back the same Value.
                SetValueFunc(InventoryItem, EncodeValue(Value));
                _originalValue = Value;
                ValueChanged = false;
            }
        }

        /// <summary>
        /// See <see cref="BasicViewItemBase{T}.ValidateValue"/>.
        /// </summary>
        /// <param name="propertyName">See <see cref="BasicViewItemBase{T}.ValidateValue"/></param>
        /// <returns>See <see cref="BasicViewItemBase{T}.ValidateValue"/></returns>
        protected internal override ValidationResult ValidateValue(string propertyName)
        {
            // Only step 1, the unrated value, can fail, and only when the item is required. Values
            // 2 to 5 always pass.
            if (propertyName == nameof(Value) && Value == 1 && IsRequired)
                return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string>() { propertyName });

            return ValidationResult.Success;
        }
        #endregion
        #region Private methods
        private void GenerateGlossary()
        {
            // genText starts as null, so the first entry gets no leading separator, and entries
            // after it are separated by a blank line. Example: keys 3 and 1 with labels A and C
            // give "A - d1", a blank line, then "C - d3". Entries with an empty label or empty
            // description are skipped, and if no entry remains, Glossary is null.
            var genText = default(string);
            if (RatingButtonDescriptions != null)
                foreach (var ckey in RatingButtonDescriptions.Keys.OrderBy(x => x))
                {
                    var label = GetLabel(ckey);
                    var description = RatingButtonDescriptions[ckey];
                    if (!string.IsNullOrEmpty(label) && !string.IsNullOrEmpty(description))
                    {
                        if (genText != null)
                            genText += Environment.NewLine + Environment.NewLine;
                        genText += $"{label} - {description}";
                    }
                }

            Glossary = genText;
        }

        /// <summary>
        /// Values 2 to 5 pass through unchanged. Anything else, including null, 0, 1 and
        /// out-of-range numbers, becomes step 1.
        /// </summary>
        internal static int DecodeValue(int? value)
        {
            switch (value)
            {
                case 2:
                    return 2;
                case 3:
                    return 3;
                case 4:
                    return 4;
                case 5:
                    return 5;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Values 2 to 5 pass through unchanged. Anything else becomes 0, so 1 is stored as 0 and a
        /// stored 0 decodes back to 1.
        /// </summary>
        internal static int EncodeValue(int? value)
        {
            switch (value)
            {
                case 2:
                    return 2;
                case 3:
                    return 3;
                case 4:
                    return 4;
                case 5:
                    return 5;
                default:
                    return 0;
            }
        }
        #endregion
    }
}
