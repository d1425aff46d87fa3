/*
 * Asks the user for a single required date, with an optional message and input hint. On OK it
 * returns the chosen date, which may be nullable, as the dialog's data. The date starts as today,
 * so the dialog is valid when it opens. CanOk follows the base class's IsValid through a handler
 * that forwards its change notification.
 */
using System;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public class DateDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Starts at today's date with the time removed, so the required rule is met from the
        /// start.
        /// </summary>
        private DateTime? date = DateTime.Now.Date;
        private string message;
        private string inputHint;

        public DateDialogViewModel()
        {
            // CanOk has no setter, so its change is announced whenever IsValid changes.
            this.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == "IsValid")
                {
                    this.OnPropertyChanged("CanOk");
                }
            };

            // Validates once in the constructor so that IsValid matches the initial date before
            // the view binds.
            this.Validate();
        }

        /// <summary>
        /// Clearing the date fails this rule, which disables OK.
        /// </summary>
        [RequiredLocalized]
        public DateTime? Value
        {
            get { return this.date; }
            set
            {
                if (Nullable.Equals(this.Value, value))
                {
                    return;
                }

                this.date = value;
                this.OnPropertyChanged("Value");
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
        /// The guard keeps Enter from closing the dialog while the date is empty.
        /// </summary>
        public void Ok()
        {
            if (this.CanOk)
            {
                this.Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok,
                    Data = this.Value
                });
            }
        }

        public bool CanOk
        {
            get { return this.IsValid; }
        }

        public void EnterPressed()
        {
            this.Ok();
        }
    }
}
