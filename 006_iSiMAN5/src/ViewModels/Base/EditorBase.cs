/*
 * Holds the shared state of a configurable field editor: an id, a title, size limits, enablement,
 * change and read-only flags, and a visibility rule that keeps a field shown while it is enabled,
 * invalid or changed. Validation first applies the data annotations on the named property and then
 * an editor-specific check, and passes the results to the inherited processing. The generic layer
 * adds a loaded object with abstract Load and Update. It also has static helpers that turn a list
 * of editors into saved id and enabled pairs and that reapply such pairs, restoring both
 * enablement and order.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;

using iSiMAN5.App;
using iSiMAN5.App.Model.Settings;
using iSiMAN5.Data;
using iSiMAN5.Data.Databases;

using CalroNia.Wpf.Extensions;

using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Model.Dto;
using System.ComponentModel.Design;
using iSiMAN5.App.Model.Dto.TableView;
using MahApps.Metro.Controls;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;

namespace iSiMAN5.ViewModels.Base
{
    /// <summary>
    /// LoadedObject can only be set by derived editors, which implement Load and Update for T.
    /// </summary>
    internal abstract class EditorBase<T>
        : EditorBase
    {

        #region Private Members
        private T? _loadedObject;
        #endregion

        #region Constructors
        public EditorBase(string id, bool setTitle = true)
#nullable disable
            : base(id, setTitle)
#nullable restore
        {
        }
        #endregion

        #region Public Properties
        public T? LoadedObject
        {
            get => _loadedObject;
            protected set
            {
                if (Equals(_loadedObject, value))
                    return;

                _loadedObject = value;
                OnPropertyChanged(nameof(LoadedObject));
            }
        }
        #endregion

        #region Methods
        public abstract void Load(T objectToLoad);
        public abstract void Update();

        /// <summary>
        /// Reorders the list in place so that editors named in settings come first, in settings
        /// order, and take their IsEnabled from settings. Editors absent from settings keep their
        /// flag and follow in their previous relative order. Example: editors [A, B, C] with
        /// settings [C, A] become [C, A, B]. Ids with no matching editor are skipped without
        /// advancing the slot, and a null settings list leaves everything unchanged.
        /// </summary>
        public static void LoadSettings(IList<EditorBase<T>> editors, IList<EditorSettings>? settings)
        {
            if (settings != null)
            {
                var i = 0;
                foreach (var itemSetup in settings)
                {
                    var item = editors.FirstOrDefault(x => x.Id == itemSetup.Id);
                    if (item != null)
                    {
                        // Changing IsEnabled raises SetupChanged through the handler set up in the
                        // base constructor.
                        item.IsEnabled = itemSetup.IsEnabled;

                        // Remove followed by Insert at slot i moves the item. A duplicated id in
                        // settings moves it again, so [A, B] with settings [A, A] ends as [B, A].
                        editors.Remove(item);
                        editors.Insert(i, item);
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Captures the id and enabled state in the list's current order, which LoadSettings can
        /// later replay; a null list yields an empty result.
        /// </summary>
        public static List<EditorSettings> GetSettings(IList<EditorBase<T>>? editors)
        {
            var result = new List<EditorSettings>();

            if (editors != null)
            {
                foreach (var editor in editors)
                {
                    result.Add(new EditorSettings
                    {
                        Id = editor.Id,
                        IsEnabled = editor.IsEnabled
                    });
                }
            }
            return result;
        }

        #endregion
    }

    public abstract class EditorBase
        : ViewModelBase
    {
        #region Private Members
        private string? _title;
        private string? _id;
        private bool _isEnabled;
        /// <summary>
        /// Default size is 200 by 54, with no maximum and a zero minimum, until something sets
        /// otherwise.
        /// </summary>
        private double _width = 200;
        private double _height = 54;
        private double _maxHeight = double.PositiveInfinity;
        private double _maxWidth = double.PositiveInfinity;
        private double _minHeight;
        private double _minWidth;
        private bool _hasChanges;
        private bool _fullWidth;
        private bool _isRequired;
        private bool _isReadOnly;
        /// <summary>
        /// True by default, so an invalid disabled editor stays visible; see IsVisible.
        /// </summary>
        private bool _forceVisibility = true;
        private bool _displayOnly;
        private bool _isFocused;
        private bool _autoUpdate;
        #endregion

        #region Constructors
        public EditorBase(string id, bool setTitle)
        {
            Id = id;

            // The editor is handed to LocalizationHelper with its id and the Title property name
            // only when setTitle is true; otherwise Title stays null until assigned.
            if (setTitle)
                LocalizationHelper.Localize(this, id, nameof(Title));

            // Any real change of IsEnabled, whether from the setter, ItemSetupClick or
            // LoadSettings, raises SetupChanged.
            this.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(IsEnabled))
                {
                    OnSetupChanged();
                }
            };
        }
        #endregion

        #region Public Properties

        public string? Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string? Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal))
                    return;

                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                // IsVisible depends on IsEnabled, so it is announced as well.
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                if (_width == value)
                    return;

                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                if (_height == value)
                    return;

                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        public double MaxHeight
        {
            get => _maxHeight;
            set
            {
                if (_maxHeight == value)
                    return;

                _maxHeight = value;
                OnPropertyChanged(nameof(MaxHeight));
            }
        }

        public double MinHeight
        {
            get => _minHeight;
            set
            {
                if (_minHeight == value)
                    return;

                _minHeight = value;
                OnPropertyChanged(nameof(MinHeight));
            }
        }

        public double MaxWidth
        {
            get => _maxWidth;
            set
            {
                if (_maxWidth == value)
                    return;

                _maxWidth = value;
                OnPropertyChanged(nameof(MaxWidth));
            }
        }

        public double MinWidth
        {
            get => _minWidth;
            set
            {
                if (_minWidth == value)
                    return;

                _minWidth = value;
                OnPropertyChanged(nameof(MinWidth));
            }
        }

        public virtual bool HasChanges
        {
            get => _hasChanges;
            set
            {
                if (_hasChanges == value)
                    return;

                _hasChanges = value;
                // Setting HasChanges also refreshes IsVisible, because a changed editor is shown
                // even when disabled.
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public bool FullWidth
        {
            get => _fullWidth;
            set
            {
                if (_fullWidth == value)
                    return;

                _fullWidth = value;
                OnPropertyChanged(nameof(FullWidth));
            }
        }

        public virtual bool IsRequired
        {
            get => _isRequired;
            set
            {
                if (_isRequired == value)
                    return;

                _isRequired = value;
                OnPropertyChanged(nameof(IsRequired));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            // Only code in this assembly can make an editor read-only; read-only editors always
            // pass Validate.
            internal set
            {
                if (_isReadOnly == value)
                    return;

                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public virtual bool IsVisible
        {
            // Equivalent to IsEnabled || HasChanges || (!IsValid && ForceVisibility). Example: a
            // disabled, unchanged editor that fails validation is visible while ForceVisibility is
            // true and hidden when it is false.
            get => ((IsEnabled || !(IsValid || !ForceVisibility)) || HasChanges);
        }

        public bool ForceVisibility
        {
            get => _forceVisibility;
            set
            {
                if (_forceVisibility == value)
                    return;

                _forceVisibility = value;
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged(nameof(ForceVisibility));
            }
        }

        public bool DisplayOnly
        {
            get => _displayOnly;
            set
            {
                if (_displayOnly == value)
                    return;

                _displayOnly = value;
                OnPropertyChanged(nameof(DisplayOnly));
            }
        }

        public bool IsFocused
        {
            get => _isFocused;
            set
            {
                if (_isFocused == value)
                    return;

                _isFocused = value;
                OnPropertyChanged(nameof(IsFocused));
            }
        }

        public bool AutoUpdate
        {
            get => _autoUpdate;
            set
            {
                if (_autoUpdate == value)
                    return;

                _autoUpdate = value;
                OnPropertyChanged(nameof(AutoUpdate));
            }
        }
        #endregion

        #region Events
        public event EventHandler? SetupChanged;
        private void OnSetupChanged()
        {
            // The sender is always null, so a subscriber that needs the editor must capture it
            // when subscribing.
            SetupChanged?.Invoke(null, new EventArgs());
        }

        public event EventHandler? EditEnd;
        public void OnEditEnd()
        {
            EditEnd?.Invoke(null, new EventArgs());
        }
        #endregion

        #region Methods

        public void ItemSetupClick()
        {
            // Toggling IsEnabled also raises SetupChanged.
            IsEnabled = !IsEnabled;
        }

        public override bool Validate(string propertyName)
        {
            // Read-only editors pass without running any rule and without calling
            // ProcessValidationResults.
            if (IsReadOnly)
            {
                return true;
            }

            var context = new ValidationContext(this)
            {
                MemberName = propertyName
            };

            var results = new List<ValidationResult>();
            // The data annotation attributes on the named property are checked first, against the
            // property's current value.
            Validator.TryValidateProperty(this.GetPropertyValue(propertyName), context, results);

            // The editor-specific check runs only when the annotations passed, so it adds nothing
            // when an annotation has already failed.
            if (results.Count == 0)
            {
                var result = ValidateValue(propertyName);

                if (result != null && result != ValidationResult.Success)
                    results.Add(result);
            }

            // Results go to the inherited processing under the property name, even when the list
            // is empty.
            ProcessValidationResults(results, new List<string> { propertyName });

            return results.Count == 0;
        }

        /// <summary>
        /// Returning null and returning ValidationResult.Success both mean the value is accepted.
        /// </summary>
        protected internal abstract ValidationResult? ValidateValue(string propertyName);

        #endregion

    }
}
