/*
 * Bindable entry for one map edit mode, holding its localized title, icon and enabled flag. Each
 * setter raises a change notification only when the value actually changes. The title is supplied
 * by LocalizationHelper under titleKey instead of being set directly.
 */
using System;
using iSiMAN5.App.Controls.Icons;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;

namespace iSiMAN5.App.Controls.Map
{
    internal class EditMode : NotifyPropertyChangedBase
    {
        private MapEditMode _mode;
        private string _title;
        private ISiIconKind _iconKind;
        /// <summary>
        /// Entries start enabled.
        /// </summary>
        private bool _isEnabled = true;

        public EditMode(MapEditMode mode, string titleKey, ISiIconKind iconKind)
        {
            Mode = mode;
            IconKind = iconKind;

            // The title is written through the Title property name, so localized text reaches
            // bindings through the normal notification.
            LocalizationHelper.Localize<EditMode>(target: this, vm: titleKey, viewModelProperty: nameof(Title));
        }

        public MapEditMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                {
                    return;
                }

                _mode = value;
                OnPropertyChanged(propertyName: nameof(Mode));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison, so only an exact text change raises a notification.
                if (string.Equals(a: _title, b: value, comparisonType: StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(propertyName: nameof(Title));
            }
        }

        public ISiIconKind IconKind
        {
            get => _iconKind;
            set
            {
                if (_iconKind == value)
                {
                    return;
                }

                _iconKind = value;
                OnPropertyChanged(propertyName: nameof(IconKind));
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                OnPropertyChanged(propertyName: nameof(IsEnabled));
            }
        }
    }
}
