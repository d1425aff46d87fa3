/*
 * License screen: agreeing stores the agreement and replaces the centre view with a new login
 * view, while disagreeing asks for confirmation and uninstalls the app on Yes.
 */
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;

namespace iSiMAN5.ViewModels.Global
{
	internal class LicenseViewModel : MainWindowContentViewModelBase
	{
		public LicenseViewModel() : base(null)
		{
		}

		public void Agree()
		{
			App.Program.Settings.LicenseAgreed = true;

			MainWindow.CenterControl = new LoginViewModel();
		}

		public async void Disagree()
		{
			DialogResult result = await MainWindow.ShowMessageDialog(LocalizationHelper.GetLocalized("Uninstall"), LocalizationHelper.GetLocalized("Messages.DisagreeUninstall"), MessageDialogButtons.YesNo, MessageDialogIcons.Question, false);
			// Any answer other than Yes leaves the license screen showing.
			if (result.Type == DialogResultType.Yes)
			{
				await App.Program.Updater.UninstallApp();
			}
		}
	}
}
