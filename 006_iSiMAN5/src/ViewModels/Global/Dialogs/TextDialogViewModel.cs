/*
 * Asks the user for a single required text, with an optional message and input hint. On OK it
 * returns the text as the dialog's data. CanOk follows the base class's IsValid, and a handler
 * raises a change notification for CanOk whenever IsValid changes.
 */
using System;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public class TextDialogViewModel : DialogViewModelBase
    {
        private string text;
        private string message;
        private string inputHint;

        public TextDialogViewModel()
        {
            // CanOk has no setter, so its notification is forwarded from IsValid to keep the OK
            // command up to date.
            this.PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == "IsValid")
                    {
                        this.OnPropertyChanged("CanOk");
                    }
                };

            // Validates at once, so the empty starting text makes the dialog invalid and OK is
            // disabled until something is entered.
            this.Validate();
        }

        /// <summary>
        /// The required rule is the only thing that decides IsValid here.
        /// </summary>
        [RequiredLocalized]
        public string Text
        {
            get { return this.text; }
            set
            {
                if (string.Equals(this.text, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.text = value;
                this.OnPropertyChanged("Text");
            }
        }

        public string Message
        {
            get { return this.message; }
            set
            {
                if (string.Equals(this.message, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.message = value;
                this.OnPropertyChanged("Message");
            }
        }

        public string InputHint
        {
            get { return this.inputHint; }
            set
            {
                if (string.Equals(this.inputHint, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.inputHint = value;
                this.OnPropertyChanged("InputHint");
            }
        }

        /// <summary>
        /// The guard also covers calls made through EnterPressed, so invalid text never closes the
        /// dialog.
        /// </summary>
        public void Ok()
        {
            if (this.CanOk)
            {
                this.Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok,
                    Data = this.Text
                });
            }
        }

        public bool CanOk
        {
            get { return this.IsValid; }
        }

        /// <summary>
        /// Enter submits through the same guard as the OK button.
        /// </summary>
        public void EnterPressed()
        {
            this.Ok();
        }
    }
}
