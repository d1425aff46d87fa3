/*
 * Edits a map scale as text for a dialog. The string property carries the validation attributes,
 * and an integer view is derived from it. Ok closes the dialog with that integer only while
 * validation passes.
 */
using System;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map {
    public class MapScaleViewModel : DialogViewModelBase {
        private string value;

        public MapScaleViewModel() {
            Title = LocalizationHelper.GetLocalized("SetMapScaleTitle");
            // CanOk mirrors IsValid, so its change notice is raised whenever IsValid's is, which
            // keeps the confirm button in step with validation.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                    OnPropertyChanged(nameof(CanOk));
            };
            Validate();
        }

        /// <summary>
        /// Accepts whole numbers from 10 to 500,000,000; "5", "abc" or an empty box keeps the
        /// dialog from closing.
        /// </summary>
        [RequiredLocalized]
        [Int]
        [MinLocalized(10)]
        [MaxLocalized(500_000_000)]
        public string ValueString {
            get => value;
            set {
                if(string.Equals(this.value, value, StringComparison.Ordinal))
                    return;
                this.value = value;
                // Both properties are notified because Value is read from this text rather than
                // stored separately.
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(ValueString));
            }
        }
        [RequiredLocalized]
        public int? Value {
            get => ValueString.TryConvert<int?>();
            set {
                if(Equals(Value, value))
                    return;
                ValueString = value?.ToString();
                OnPropertyChanged(nameof(Value));
            }
        }

        public void Ok() {
            if(!CanOk)
                return;
            Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = Value });
        }

        public bool CanOk => IsValid;

        public void EnterPressed() => Ok();
    }
}
