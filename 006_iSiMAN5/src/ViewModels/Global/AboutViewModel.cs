/*
 * Drives the About dialog: it shows the updater's status text, lets the user start an update
 * check, restart, open or copy the log file, and view the what's-new notes. The constructor
 * subscribes to the shared updater's start and finish events, and Dispose removes those handlers.
 * Init replays the updater's current state, so a dialog opened during or after an update shows the
 * right text. UpdaterAvailable is cleared while an update runs and set again when it finishes,
 * except after a successful update.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using iSiMAN5.App.Controls.Menu;
using iSiMAN5.App.Distribution;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using System.Windows;
using static iSiMAN5.App.Distribution.Updater;

namespace iSiMAN5.ViewModels.Global
{
	internal class AboutViewModel : DialogViewModelBase
	{
		private string _updaterInfo;
		/// <summary>
		/// Starts false when an update was already applied in this session, so the check stays
		/// unavailable.
		/// </summary>
		private bool _updaterAvailable = !App.Program.Updater.AppUpdated;
		private bool _whatsNewEnabled;

		public AboutViewModel()
		{
			Title = LocalizationHelper.GetLocalized("AboutTitle", "iSiMAN 5");
			App.Program.Updater.UpdateStarted += Updater_UpdateStarted;
			App.Program.Updater.UpdateFinished += Updater_UpdateFinished;
		}

		public string UpdaterInfo
		{
			get { return _updaterInfo; }
			set
			{
				// Ordinal comparison, so setting the same message again raises no change
				// notification.
				if (String.Equals(_updaterInfo, value, StringComparison.Ordinal))
				{
					return;
				}

				_updaterInfo = value;
				OnPropertyChanged("UpdaterInfo");
			}
		}

		public bool UpdaterAvailable
		{
			get { return _updaterAvailable; }
			set
			{
				if (_updaterAvailable == value)
				{
					return;
				}

				_updaterAvailable = value;
				OnPropertyChanged("UpdaterAvailable");
			}
		}

		public bool WhatsNewEnabled
		{
			get { return _whatsNewEnabled; }
			set
			{
				if (_whatsNewEnabled == value)
				{
					return;
				}

				_whatsNewEnabled = value;
				OnPropertyChanged("WhatsNewEnabled");
			}
		}

		public void CheckUpdates()
		{
			// Runs the update on a thread-pool thread; this view model learns its progress only
			// through the UpdateStarted and UpdateFinished handlers.
			Task.Run(() => App.Program.Updater.UpdateApp());
		}

		public void Restart()
		{
			App.Program.Updater.RestartApp();
		}

		public void OpenLog()
		{
			// Uses the first FileAppender on the root logger; when log4net has none configured,
			// nothing is opened.
			FileAppender log = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().FirstOrDefault();

			if (log != null)
			{
				Process.Start(log.File);
			}
		}

		public void CopyLog()
		{
			FileAppender log = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().FirstOrDefault();

			if (log != null)
			{
				// Puts the log file itself on the clipboard as a file drop list, so it can be
				// pasted as a file rather than as text.
				StringCollection files = new StringCollection { log.File };
				Clipboard.SetFileDropList(files);
			}
		}

		public async void WhatsNew()
		{
			await App.Program.MainWindowViewModel.ShowWhatsNew();
		}

		public void Init()
		{
			// A running update takes priority over a stored result; with neither, UpdaterInfo
			// stays empty.
			if (App.Program.Updater.UpdateRunning)
			{
				Updater_UpdateStarted();
			}
			else if (App.Program.Updater.LastUpdateResult != null)
			{
				Updater_UpdateFinished(App.Program.Updater.LastUpdateResult);
			}

			Task.Run(async () =>
			{
				// The check runs in the background, and WhatsNewEnabled becomes true only when the
				// file is reported to exist.
				if (await App.Program.Updater.WhatsNewFileExists())
				{
					WhatsNewEnabled = true;
				}
				else
				{
					WhatsNewEnabled = false;
				}
			});
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				// The updater is shared through App.Program, so without removing these handlers it
				// would keep this closed dialog alive and keep updating it.
				App.Program.Updater.UpdateStarted -= Updater_UpdateStarted;
				App.Program.Updater.UpdateFinished -= Updater_UpdateFinished;
			}
		}

		private void Updater_UpdateStarted()
		{
			UpdaterInfo = LocalizationHelper.GetLocalized("Updating");
			UpdaterAvailable = false;
		}

		private void Updater_UpdateFinished(UpdateFinishedEventArgs e)
		{
			if (e.AppUpdated)
			{
				// ToString(3) gives major.minor.build, e.g. 5.2.1. The early return leaves
				// UpdaterAvailable false after a successful update.
				UpdaterInfo = LocalizationHelper.GetLocalized("Messages.Updated", e.AppVersion.ToString(3));
				return;
			}
			else
			{
				if (e.AppUpdateException == null)
				{
					// No exception and no update means the app is already current.
					UpdaterInfo = String.Concat(LocalizationHelper.GetLocalized("LastResult"), ": ", LocalizationHelper.GetLocalized("UsingLatestVersion"));
				}
				else
				{
					UpdaterInfo = String.Concat(LocalizationHelper.GetLocalized("LastResult"), ": ", e.AppUpdateException.Message);
				}
			}

			UpdaterAvailable = true;
		}
	}
}
