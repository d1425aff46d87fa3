/*
 * Settings dialog: it builds the theme colour palettes, opens the Windows pen and display
 * settings, picks and opens the database backup folder, and registers the .db file association.
 * The colour lists stay null until Init runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using MaterialDesignColors;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using static iSiMAN5.App.Settings;

namespace iSiMAN5.ViewModels.Global
{
	internal class SettingsViewModel : DialogViewModelBase
	{
		private List<Color> _primaryColors;
		private List<Color> _accentColors;

		public SettingsViewModel()
		{
			LocalizationHelper.Localize(this, "Settings");
		}

		public List<Color> PrimaryColors
		{
			get { return _primaryColors; }
			set
			{
				if (Equals(PrimaryColors, value))
				{
					return;
				}

				_primaryColors = value;
				OnPropertyChanged("PrimaryColors");
			}
		}

		public List<Color> AccentColors
		{
			get { return _accentColors; }
			set
			{
				if (Equals(AccentColors, value))
				{
					return;
				}

				_accentColors = value;
				OnPropertyChanged("AccentColors");
			}
		}

		public void Init()
		{
			var swatches = new SwatchesProvider().Swatches;

			PrimaryColors = swatches.Select(x => x.ExemplarHue.Color).ToList();
			// Converted to System.Drawing.Color to use GetHue (0–360°), so the palette runs in hue
			// order: e.g. red near 0 comes before blue near 240.
			PrimaryColors.Sort((c1, c2) => c1.Convert().GetHue().CompareTo(c2.Convert().GetHue()));

			// Only swatches with at least two accent hues take part, and each one contributes its
			// second hue, so this list can be shorter than the primary list.
			AccentColors = swatches.Where(x => x.IsAccented && x.AccentHues.Count > 1).Select(x => x.AccentHues[1].Color).ToList();
			AccentColors.Sort((c1, c2) => c1.Convert().GetHue().CompareTo(c2.Convert().GetHue()));
		}

		public void PenSettings()
		{
			try
			{
				// The ms-settings URI opens the Windows Settings page; a failure is only logged.
				Process.Start("ms-settings:pen");
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		public void BrightnessSettings()
		{
			try
			{
				Process.Start("ms-settings:display");
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		public void SelectDatabaseBackupPath()
		{
			using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
			{
				// Cancelling the dialog leaves the stored path unchanged.
				if (folderDialog.ShowDialog() == DialogResult.OK)
				{
					App.Program.Settings.DatabaseBackupPath = folderDialog.SelectedPath;
				}
			}
		}

		public void OpenBackupFolder()
		{
			try
			{
				if (!String.IsNullOrEmpty(App.Program.Settings.DatabaseBackupPath))
				{
					Process.Start(App.Program.Settings.DatabaseBackupPath);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		public async void AssociateFiles()
		{
			try
			{
				string appPath = App.Program.Updater.GetAppPath();
				// The association is written only when the updater resolves the app path to an
				// existing file. Otherwise the user sees the error message.
				if (!String.IsNullOrEmpty(appPath) && File.Exists(appPath))
				{
					// Registers .db under a ProgID made from the executable's file name, with icon
					// index 0 of the executable, in HKEY_CLASSES_ROOT.
					FileAssociation.CreateAssociation(Path.GetFileNameWithoutExtension(appPath), ".db", "iSiMAN5 database", appPath, $"{appPath},0", FileAssociation.KeyHive.ClassesRoot);
					await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FileAssociationSuccess"));
				}
				else
				{
					await ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.FileAssociationError"));
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				// Any exception, e.g. from writing to the registry, is logged and shown with its
				// message below the generic error text.
				await ShowErrorDialog($"{LocalizationHelper.GetLocalized("Messages.FileAssociationError")}{Environment.NewLine}{ex.Message}");
			}
		}
	}
}
