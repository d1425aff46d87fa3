/*
 * A settings category pairing a localized title with its content view model, a save action and a
 * flag for showing a validation error mark.
 */
using System;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.App.Controls
{
    public class Category : NotifyPropertyChangedBase
    {
        private string title;
        private ViewModelBase content;
        /// <summary>
        /// Defaults to true, so a new category shows the mark unless it is turned off.
        /// </summary>
        private bool validationErrorMark = true;
        private Action save;

        /// <summary>
        /// The title is resolved to a string once, here, from the key, and is then held as plain
        /// text.
        /// </summary>
        public Category(string titleLocalizationKey)
        {
            Title = LocalizationHelper.GetLocalized(titleLocalizationKey, true);
        }

        public string Title
        {
            get => this.title;
            set
            {
                if (string.Equals(this.title, value)) return;
                this.title = value;
                OnPropertyChanged();
            }
        }

        public ViewModelBase Content
        {
            get => this.content;
            set
            {
                if (Equals(this.content, value)) return;
                this.content = value;
                OnPropertyChanged();
            }
        }

        public bool DisplayValidationErrorMark
        {
            get => this.validationErrorMark;
            set
            {
                if (this.validationErrorMark == value) return;
                this.validationErrorMark = value;
                OnPropertyChanged();
            }
        }

        public Action Save
        {
            get => this.save;
            set
            {
                // Delegates compare by target and method, so assigning an equivalent delegate
                // again raises no notification.
                if (Equals(this.save, value)) return;
                this.save = value;
                OnPropertyChanged();
            }
        }
    }
}
