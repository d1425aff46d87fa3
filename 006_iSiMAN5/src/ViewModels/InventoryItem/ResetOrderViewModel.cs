/*
 * Asks for a number value and a tag value, at least one of which must be given. Each is checked by
 * a MinLocalized(1) rule and parsed to a nullable int. Ok closes with an Ok result that carries no
 * data, so the caller reads NumberValue and TagValue from this view model afterwards.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App;

namespace iSiMAN5.ViewModels.InventoryItem
{
    public class ResetOrderViewModel : DialogViewModelBase
    {
        private string numberValueString;
        private string tagValueString;

        public ResetOrderViewModel()
        {
            this.Localize("ResetOrderTitle", nameof(Title));
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanOk));
                }
            };
            // Validating at once marks the empty dialog invalid, so Ok stays disabled until a
            // value is entered.
            Validate();
        }

        [MinLocalized(1)]
        [CustomValidation(typeof(ResetOrderViewModel), nameof(ValidateValues))]
        public string NumberValueString
        {
            get { return numberValueString; }
            set
            {
                if (string.Equals(numberValueString, value)) return;
                numberValueString = value;

                OnPropertyChanged(nameof(NumberValue));
                OnPropertyChanged(nameof(NumberValueString));
            }
        }

        public int? NumberValue
        {
            get
            {
                // Null when the text is empty or is not a number; TagValue follows the same rule.
                return NumberValueString.TryConvert<int?>(null);
            }
            set
            {
                if (NumberValue == value) return;

                NumberValueString = value?.ToString();
                OnPropertyChanged(nameof(NumberValue));
            }
        }

        [MinLocalized(1)]
        [CustomValidation(typeof(ResetOrderViewModel), nameof(ValidateValues))]
        public string TagValueString
        {
            get { return tagValueString; }
            set
            {
                if (string.Equals(tagValueString, value)) return;
                tagValueString = value;

                OnPropertyChanged(nameof(TagValue));
                OnPropertyChanged(nameof(TagValueString));
            }
        }

        public int? TagValue
        {
            get
            {
                return TagValueString.TryConvert<int?>(null);
            }
            set
            {
                if (TagValue == value) return;

                TagValueString = value?.ToString();
                OnPropertyChanged(nameof(TagValue));
            }
        }
 
        public void Ok()
        {
            if (CanOk)
            {
                Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok
                });
            }
        }

        public bool CanOk => IsValid;


        /// <summary>
        /// Goes through Ok, so Enter does not close the dialog while input is invalid.
        /// </summary>
        public void EnterPressed()
        {
            Ok();
        }

        /// <summary>
        /// Shared by both text properties. With both empty, it returns one error tagged with both
        /// property names. Otherwise it also clears both properties' errors, which removes the
        /// stale one-of-required error still shown on the other field. Example: both fields are
        /// empty and the user types 3 in the number field. This runs for NumberValueString and also
        /// clears the error on TagValueString.
        /// </summary>
        public static ValidationResult ValidateValues(object a, ValidationContext context)
        {
            var vm = context.ObjectInstance as ResetOrderViewModel;
            if (vm != null)
            {
                if (string.IsNullOrEmpty(vm.NumberValueString) && string.IsNullOrEmpty(vm.TagValueString))
                {
                    return new ValidationResult(LocalizationHelper.GetLocalized("Messages.OneOfRequired"), new List<string>{nameof(NumberValueString), nameof(TagValueString)});
                }
                vm.RemoveErrors(nameof(NumberValueString), nameof(TagValueString));
            }
            return ValidationResult.Success;
        }
    }
}
