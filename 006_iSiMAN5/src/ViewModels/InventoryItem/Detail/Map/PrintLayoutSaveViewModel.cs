/*
 * Collects a name for a print layout, either for a new one or, when an existing layout is passed,
 * for the layout being edited. On Ok it checks the print view model's layouts for a name clash and
 * asks before overwriting. It then closes the dialog with the name as result data.
 */
using System.Linq;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map {
    internal class PrintLayoutSaveViewModel : DialogViewModelBase {
        private readonly GisPrintViewModel _gisPrintViewModel;
        private readonly App.Model.Settings.Map.PrintLayout _printLayout;
        private string layoutName;
        private bool saveMapLocation;

        public PrintLayoutSaveViewModel(GisPrintViewModel gpvm, App.Model.Settings.Map.PrintLayout layout = null) {
            _gisPrintViewModel = gpvm;
            _printLayout = layout;

            // Editing prefills the name from the layout being edited.
            if(IsEditing) {
                Title = LocalizationHelper.GetLocalized("LayoutTitleEditing");
                LayoutName = _printLayout.Name;
            }
            else {
                Title = LocalizationHelper.GetLocalized("LayoutTitle");
            }

            // Republishes IsValid changes as CanOk so the confirm button follows validation.
            PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(IsValid))
                    OnPropertyChanged(nameof(CanOk));
            };
            Validate();
        }

        [RequiredLocalized]
        public string LayoutName {
            get => layoutName;
            set {
                if(string.Equals(layoutName, value, System.StringComparison.Ordinal))
                    return;
                layoutName = value;
                OnPropertyChanged(nameof(LayoutName));
            }
        }

        public bool IsEditing => _printLayout != null;

        public bool SaveMapLocation {
            get => saveMapLocation; 
            set {
                if (saveMapLocation == value)
                    return;
                saveMapLocation = value;
                OnPropertyChanged(nameof(SaveMapLocation));
            }
        }

        public async void Ok() {
            if(!CanOk)
                return;
            // Compares names exactly and case-sensitively and skips the layout being edited, so
            // keeping an edited layout's own name never prompts. Any other layout with the same
            // name asks for confirmation.
            if(_gisPrintViewModel.Layouts.Any(x => x.Name == LayoutName && x != _printLayout)) {
                var result = await ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.LayoutExistsTitle"), LocalizationHelper.GetLocalized("Messages.LayoutExists"));
                // Any answer other than Yes leaves the dialog open so the name can be changed.
                if(result.Type != DialogResultType.Yes)
                    return;
            }
            Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = LayoutName });
        }

        public bool CanOk => IsValid;

        public void EnterPressed() => Ok();
    }
}
