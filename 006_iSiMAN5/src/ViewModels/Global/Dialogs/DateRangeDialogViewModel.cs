/*
 * Asks for an optional start and end date, with a message and input hints. OK is allowed only when
 * validation passes. ValidateDates checks the pair as a whole and uses the RequireBoth,
 * AllowDisabling and Enabled flags, which is why those flags ask for StartDate to be validated
 * again when they change. CanOk follows the base class's IsValid, and a self-subscribed handler
 * raises a change notification for it so that the OK command updates. On OK the dialog closes
 * without data, and the dates stay on this instance's properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Dialogs
{
    public class DateRangeDialogViewModel : DialogViewModelBase
    {
        private bool requireBoth;
        private bool allowDisabling;
        private bool enabled;
        private DateTime? startDate;
        private DateTime? endDate;
        private string message;
        private string startInputHint;
        private string endInputHint;
        private string enableButtonLabel;

        public DateRangeDialogViewModel()
        {
            // CanOk has no setter of its own, so its change notification is raised whenever
            // IsValid reports a change.
            this.PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName == "IsValid")
                    {
                        this.OnPropertyChanged("CanOk");
                    }
                };
        }

        /// <summary>
        /// ValidateDates reads this flag, so StartDate's validation result depends on it.
        /// </summary>
        [ValidateAlso("StartDate")]
        public bool RequireBoth
        {
            get { return this.requireBoth; }
            set
            {
                if (this.requireBoth == value)
                {
                    return;
                }

                this.requireBoth = value;
                this.OnPropertyChanged("RequireBoth");
            }
        }

        /// <summary>
        /// When this is on and Enabled is off, ValidateDates skips the start-before-end check.
        /// </summary>
        [ValidateAlso("StartDate")]
        public bool AllowDisabling
        {
            get { return this.allowDisabling; }
            set
            {
                if (this.allowDisabling == value)
                {
                    return;
                }

                this.allowDisabling = value;
                this.OnPropertyChanged("AllowDisabling");
            }
        }

        /// <summary>
        /// Has an effect on validation only when AllowDisabling is on.
        /// </summary>
        [ValidateAlso("StartDate")]
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (this.enabled == value)
                {
                    return;
                }

                this.enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        [CustomValidation(typeof(DateRangeDialogViewModel), "ValidateDates")]
        public DateTime? StartDate
        {
            get { return this.startDate; }
            set
            {
                // Nullable.Equals treats null and null as equal and compares the values otherwise,
                // so setting the same date again raises no notification.
                if (Nullable.Equals(this.StartDate, value))
                {
                    return;
                }

                this.startDate = value;
                this.OnPropertyChanged("StartDate");
            }
        }

        [CustomValidation(typeof(DateRangeDialogViewModel), "ValidateDates")]
        public DateTime? EndDate
        {
            get { return this.endDate; }
            set
            {
                if (Nullable.Equals(this.EndDate, value))
                {
                    return;
                }

                this.endDate = value;
                this.OnPropertyChanged("EndDate");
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

        public string StartInputHint
        {
            get { return this.startInputHint; }
            set
            {
                if (string.Equals(this.startInputHint, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.startInputHint = value;
                this.OnPropertyChanged("StartInputHint");
            }
        }

        public string EndInputHint
        {
            get { return this.endInputHint; }
            set
            {
                if (string.Equals(this.endInputHint, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.endInputHint = value;
                this.OnPropertyChanged("EndInputHint");
            }
        }

        public string EnableButtonLabel
        {
            get { return this.enableButtonLabel; }
            set
            {
                if (string.Equals(this.enableButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.enableButtonLabel = value;
                this.OnPropertyChanged("EnableButtonLabel");
            }
        }

        /// <summary>
        /// Guarded by CanOk so that Enter or a direct call cannot close the dialog while the range
        /// is invalid; the result carries no data.
        /// </summary>
        public void Ok()
        {
            if (this.CanOk)
            {
                this.Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok
                });
            }
        }

        public bool CanOk
        {
            get { return this.IsValid; }
        }

        /// <summary>
        /// Enter goes through the same validity guard as OK.
        /// </summary>
        public void EnterPressed()
        {
            this.Ok();
        }

        /// <summary>
        /// Public and static with this signature because CustomValidation calls it by name for both
        /// StartDate and EndDate. Each error names both members, so the message shows on both
        /// inputs.
        /// </summary>
        public static ValidationResult ValidateDates(object value, ValidationContext context)
        {
            // If the context is not this type, no check runs and Success is returned.
            var instance = context.ObjectInstance as DateRangeDialogViewModel;
            if (instance != null)
            {
                // Fails when either date is empty. For example, with RequireBoth on, an empty
                // start and a set end fail this check.
                if (instance.RequireBoth
                    && (!instance.StartDate.HasValue
                    || !instance.EndDate.HasValue))
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.Required"), new List<string>
                        {
                            "StartDate", 
                            "EndDate"
                        });
                }

                // The comparison is strict: a start on day 10 and an end on day 1 fail, while
                // equal days pass. A date left empty also skips this check.
                if ((!instance.AllowDisabling || instance.Enabled)
                    && instance.StartDate.HasValue
                    && instance.EndDate.HasValue
                    && instance.StartDate > instance.EndDate)
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.EndDateMustBeLarger"), new List<string>
                        {
                            "StartDate", 
                            "EndDate"
                        });
                }

                // On success, the errors stored for both members are cleared. An error raised
                // earlier through one property then does not stay on the other once the pair is
                // valid.
                instance.RemoveErrors("StartDate", "EndDate");
            }

            return ValidationResult.Success;
        }
    }
}
