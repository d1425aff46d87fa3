/*
 * A generic text and value pair for list entries, with check and tooltip state; each property
 * raises change notification only when its value actually differs.
 */
using System;
using iSiMAN5.App.Model.Base;

namespace iSiMAN5.App.Controls
{
    public class ListBoxTextItem<T> : NotifyPropertyChangedBase
    {
        private string text;
        private T value;
        private bool isChecked;
        private string toolTip;

        public ListBoxTextItem()
        {
        }

        /// <summary>
        /// With localizeText, the text argument is a localization key passed to LocalizationHelper
        /// for the Text property; otherwise it is used as the display text as given.
        /// </summary>
        public ListBoxTextItem(string text, T value, bool localizeText = false)
        {
            if (localizeText)
                Localization.LocalizationHelper.Localize(this, text, "Text");
            else
                Text = text;
            Value = value;
        }

        public string Text
        {
            get => this.text;
            set
            {
                if (string.Equals(this.text, value)) return;
                this.text = value;
                OnPropertyChanged();
            }
        }

        public T Value
        {
            get => this.value;
            set
            {
                // object.Equals compares value types by value, so setting the same number again
                // raises no notification.
                if (Equals(this.value, value)) return;
                this.value = value;
                OnPropertyChanged();
            }
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (this.isChecked == value) return;
                this.isChecked = value;
                OnPropertyChanged();
            }
        }

        public string ToolTip
        {
            get => this.toolTip;
            set
            {
                if (string.Equals(this.toolTip, value)) return;
                this.toolTip = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the display text, so lists without an item template show Text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
