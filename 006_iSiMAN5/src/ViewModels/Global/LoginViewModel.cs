/*
 * Backs the login screen. It preloads the saved inspector name, validates it, and on confirm
 * strips any recognised suffix. It then either stores the name and switches the main window to its
 * tabs, or shows an error if the build is outside its allowed age window.
 */
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using System;

namespace iSiMAN5.ViewModels.Global
{
    public class LoginViewModel : MainWindowContentViewModelBase
    {
        private string _user;
 
        public LoginViewModel() : base(null)
        {
            PropertyChanged += (o, args) =>
            {
                // CanConfirm is derived from IsValid, so it needs its own change notification for
                // bindings to re-read it.
                if (args.PropertyName == nameof(IsValid)) OnPropertyChanged(nameof(CanConfirm));
            };
        }

        [RequiredLocalized, MinLengthLocalized(3)]
        public string User
        {
            get => _user;
            set
            {
                if (string.Equals(_user, value, StringComparison.Ordinal)) return;
                _user = value;
                OnPropertyChanged();
            }
        }

        public void Init()
        {
            User = Program.Settings.Inspector;
            // Validating at once lets a previously saved valid name enable confirmation without
            // any typing.
            ValidateAsync(); // if inspector is correct, then validate and allow CanConfirm
        }

        public void EnterPressed()
        {
            if (CanConfirm)
            {
                Confirm();
            }
        }

        public async void Confirm()
        {
            if (CanConfirm)
            {
                
                bool forceLogin = false;
                // The validation attributes require the name and a minimum length of three before
                // CanConfirm can be true, so User is set here.
                if (User.EndsWith("_1959"))
                {
                    // The suffix is removed before the name is saved, and the build-date check is
                    // then skipped.
                    User = User.Replace("_1959", ""); 
                    forceLogin = true;
                }

                if(User.EndsWith("_co2"))
                {
                    User = User.Replace("_co2", "");
                    // This suffix is also stripped, and it switches on the eco monitor setting
                    // whether or not the login goes on to succeed.
                    Program.Settings.EcoMonitorEnabled = true;
                }
                if (forceLogin || CheckBuildDate())
                {
                    Program.Settings.Inspector = User;
                    MainWindow.ShowTab();
                }
                else
                {
                    await ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.VersionTooOld", true));
                }
            }
        }

        public bool CanConfirm => IsValid;

        private bool CheckBuildDate()
        {
            var buildDate = Program.BuildDate;
            var now = DateTime.UtcNow;
            if (now < buildDate) return false;
            // For example, a build from 10 days ago passes and one from 31 days ago fails; a build
            // date later than now also fails.
            if ((now - buildDate).TotalDays > 30) return false;
            return true;
        }
    }
}
