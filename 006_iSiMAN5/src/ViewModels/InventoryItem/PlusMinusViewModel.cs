/*
 * Asks for one required integer and returns it as the Data of an Ok dialog result. The text field
 * carries the Int and required rules, and Value is its parsed form, which is null when the text is
 * empty or not a number.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem
{
    public class PlusMinusViewModel : DialogViewModelBase
    {
        private string valueString;

        public PlusMinusViewModel()
        {
            this.Localize("PlusMinusTitle", nameof(Title));
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                {
                    OnPropertyChanged(nameof(CanOk));
                }
            };
            // Validating at once makes the empty start invalid, which keeps Ok disabled until an
            // integer is typed.
            Validate();
        }

        [RequiredLocalized]
        [Int]
        public string ValueString
        {
            get { return valueString; }
            set
            {
                if (string.Equals(valueString, value)) return;
                valueString = value;

                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(ValueString));
            }
        }

        [RequiredLocalized]
        public int? Value
        {
            get
            {
                return ValueString.TryConvert<int?>(null);
            }
            set
            {
                if (Value == value) return;

                ValueString = value?.ToString();
                OnPropertyChanged(nameof(Value));
            }
        }

        public void Ok()
        {
            if (CanOk)
            {
                Controller.CloseDialog(new DialogResult
                {
                    Type = DialogResultType.Ok,
                    Data = Value
                });
            }
        }

        public bool CanOk => IsValid;


        /// <summary>
        /// Routed through Ok, so Enter closes the dialog only with valid input.
        /// </summary>
        public void EnterPressed()
        {
            Ok();
        }
    }
}
