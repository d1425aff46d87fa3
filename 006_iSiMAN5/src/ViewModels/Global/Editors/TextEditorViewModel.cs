/*
 * Edits a string field of a record through a text box, which may accept multiple lines. Load
 * copies the model text from GetValueFunc into both the baseline and Text. Each change of Text
 * sets HasChanges, treating null and empty as the same, and with AutoUpdate calls Update, which
 * writes through SetValueFunc only when valid and changed. In DisplayOnly mode, Load, Update and
 * change tracking all do nothing, so neither delegate is needed.
 */
using System;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.ViewModels.Global.Editors
{
    /// <summary>
    /// Editor pro string
    /// </summary>
    /// <typeparam name="T">Typ modelu, se kterým pracuje</typeparam>
    internal class TextEditorViewModel<T>:EditorBase<T>
    {
        #region Constructors

        /// <summary>
        /// Konstruktor Text editoru
        /// </summary>
        /// <param name="id">Id editoru</param>
        /// <param name="setValueFunc">Funkce pro změnu hodnoty modelu</param>
        /// <param name="getValueFunc">Function pro nastavení hodnoty textboxu tak, aby reflektoval model</param>
        /// <param name="setTitle">Indikuje, zda je potřeba nastavit název property do Labelu</param>
        public TextEditorViewModel(string id, Func<T, string> getValueFunc = null, Action<T, string> setValueFunc = null, bool setTitle = true) 
            : base(id, setTitle)
        {
            GetValueFunc = getValueFunc;
            SetValueFunc = setValueFunc;
            PropertyChanged += (o, e) =>
                                   {
                                       if (e.PropertyName != nameof(Text)) return;
                                       // In display-only mode, changes of Text never mark the
                                       // editor dirty and never write back.
                                       if (DisplayOnly) return;
                                       // Null and empty count as the same value. With an original
                                       // of null and Text set to empty there is no change, while
                                       // an original of a and Text set to empty is a change.
                                       HasChanges = Text != _originalValue && (!string.IsNullOrEmpty(Text) || !string.IsNullOrEmpty(_originalValue));
                                       if (AutoUpdate) Update();
                                   };

        }

        #endregion

        #region Properties

        private string _originalValue;

        /// <summary>
        /// Hodnota v Text editoru - on jeho zmene se provede validace a pripadny update modelu
        /// </summary>
        [Validate]
        public string Text
        {
            get => _Text;
            set
            {
                // The comparison is ordinal, so a change in letter case alone is a real edit and
                // raises notification.
                if (string.Equals(_Text, value, StringComparison.Ordinal)) return;
                _Text = value;
                OnPropertyChanged();
            }
        }

        private string _Text;

        /// <summary>
        /// Function pro nastavení hodnoty Text textboxu tak, aby reflektoval model
        /// </summary>
        public Func<T, string> GetValueFunc
        {
            get => _GetValueFunc;
            set
            {
                if (Equals(GetValueFunc, value)) return;
                _GetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Func<T, string> _GetValueFunc;

        /// <summary>
        /// Function pro změnu modelu dle Text editoru
        /// </summary>
        public Action<T, string> SetValueFunc
        {
            get => _SetValueFunc;
            set
            {
                if (Equals(SetValueFunc, value)) return;
                _SetValueFunc = value;
                OnPropertyChanged();
            }
        }

        private Action<T, string> _SetValueFunc;

        /// <summary>
        /// Indikuje, zda textbox bude mít nastaveno vlastnost AcceptReturn
        /// </summary>
        public bool AllowMultiline
        {
            get => _AllowMultiline;
            set
            {
                if (_AllowMultiline == value) return;
                _AllowMultiline = value;
                OnPropertyChanged();
            }
        }

        private bool _AllowMultiline;

        #endregion
        #region Methods

        public override void Load(T objectToLoad)
        {
            // A display-only editor loads nothing. LoadedObject, the baseline and Text keep
            // whatever they held, and GetValueFunc is not required.
            if (DisplayOnly)
            {
                return;
            }

            if (GetValueFunc == null)
            {
                throw new InvalidOperationException("GetValueFunc wasn't specified");
            }

            LoadedObject = objectToLoad;
            _originalValue = GetValueFunc(objectToLoad);
            // The baseline is set before Text, so the change handler sees no difference, and any
            // AutoUpdate call writes nothing.
            Text = _originalValue;

            HasChanges = false;
            Validate(nameof(Text));
        }

        public override void Update()
        {
            // Display-only mode writes nothing, even if Text was set from outside.
            if (DisplayOnly)
            {
                return;
            }

            if (SetValueFunc == null)
            {
                throw new InvalidOperationException("SetValueFunc wasn't specified");
            }

            if (IsValid && HasChanges)
            {
                SetValueFunc(LoadedObject, Text);

                // The written text becomes the baseline, so an identical later edit is not written
                // twice.
                _originalValue = Text;
                HasChanges = false;
            }
        }

        protected internal override System.ComponentModel.DataAnnotations.ValidationResult ValidateValue(string propertyName)
        {
            if (propertyName == nameof(Text))
            {
                // An empty string fails IsRequired just like null does, while text made only of
                // spaces passes.
                if (string.IsNullOrEmpty(Text) && IsRequired)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required", true), new List<string> { propertyName });
                }
            }

            return ValidationResult.Success;
        }

        #endregion
    }
}
