/*
 * Home tab: it opens a database at startup and swaps its main content between a no-database
 * placeholder and a project list for the open database. It also offers menu actions for the
 * database manager, backup, queries, bin and translation. Every change of Database goes through
 * one PropertyChanged handler that refreshes the status bar, rebuilds the main content and shows
 * or hides the backup item. OpenDatabase hides the query and bin items up front and shows them
 * again only after the database initialises successfully. Init is meant to run once at startup,
 * and the _initialized flag enforces that.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Database;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.Global.Queries;
using iSiMAN5.ViewModels.Project;
using iSiMAN5.App.Controls.Menu;
using iSiMAN5.ViewModels.Admin;
using MahApps.Metro.IconPacks;
using MaterialDesignThemes.Wpf;
using System.Diagnostics;
using System.Windows;
using System.IO;

namespace iSiMAN5.ViewModels.Global
{
	public class HomeViewModel : MainWindowContentViewModelBase
	{
		/// <summary>
		/// Makes Init run its startup logic only once, even if it is called again.
		/// </summary>
		private bool _initialized = false;
		private readonly MenuItem _menuItemDatabase;
		private readonly MenuItem _menuItemBackupDatabase;
		private readonly MenuItem _menuItemQueryManager;
		private readonly MenuItem _menuItemBin;
		private readonly MenuItem _menuItemTranslation;
		private NoDatabaseViewModel _noDatabaseViewModel;
		private ViewModelBase _mainControl;

		public HomeViewModel() : base(null)
		{
			_menuItemDatabase = LocalizationHelper.Localize(new MenuItem
			{
				Icon = new PackIconMaterial() { Kind = PackIconMaterialKind.DatabaseCog },
				Action = async () => await DatabaseSetup()
			}, "DatabaseManager");

			MenuItems.Add(_menuItemDatabase);

			// Hidden until a SQLite database is set; the Database handler below controls it.
			_menuItemBackupDatabase = LocalizationHelper.Localize(new MenuItem
			{
				Icon = new PackIconMaterial() { Kind = PackIconMaterialKind.DatabaseExport },
				IsHidden = true,
				Action = BackupDatabase
			}, "BackupDatabase");

			MenuItems.Add(_menuItemBackupDatabase);

			_menuItemQueryManager = LocalizationHelper.Localize(new MenuItem
			{
				Icon = new PackIconMaterial() { Kind = PackIconMaterialKind.DatabaseSearch },
				IsHidden = true,
				Action = QueryManager
			}, "Queries");

			MenuItems.Add(_menuItemQueryManager);

			_menuItemBin = LocalizationHelper.Localize(new MenuItem
			{
				Icon = new PackIconOcticons() { Kind = PackIconOcticonsKind.Trashcan },
				IsHidden = true,
				Action = Bin
			}, "Bin");

			MenuItems.Add(_menuItemBin);

			_menuItemTranslation = LocalizationHelper.Localize(new MenuItem
			{
				Icon = new PackIconMaterial() { Kind = PackIconMaterialKind.Translate },
				Action = () =>
				{
					using (TranslationViewModel vm = new TranslationViewModel())
					{
						MainWindow.ShowTab(vm, true);
					}
				}
			}, "Translation");

			MenuItems.Add(_menuItemTranslation);

			LocalizationHelper.Localize(this, "Home");

			// Backup is hidden first and shown only for SQLite, so switching to another type or to
			// no database hides it again.
			PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "Database")
				{
					OnPropertyChanged("StatusBarInfo");
					SetMainControl();

					_menuItemBackupDatabase.IsHidden = true;
					if (Database != null && Database.Type == DatabaseType.SQLite)
					{
						_menuItemBackupDatabase.IsHidden = false;
					}
				}
			};
		}

		/// <summary>
		/// Created once and reused; project lists are created anew for each database and disposed
		/// when replaced.
		/// </summary>
		private NoDatabaseViewModel NoDatabaseViewModel
		{
			get
			{
				if (_noDatabaseViewModel == null)
				{
					_noDatabaseViewModel = new NoDatabaseViewModel(this);
				}

				return _noDatabaseViewModel;
			}
		}

		public override bool IsMenuVisible
		{
			get { return true; }
		}

		public override string StatusBarInfo
		{
			// Falls back to the localized "no database" text when Database is null.
			get { return Database?.Description ?? LocalizationHelper.GetLocalized("NoDatabaseOpened"); }
		}

		public override Action StatusBarInfoClickAction
		{
			get { return async () => await DatabaseSetup(); }
		}

		public ViewModelBase MainControl
		{
			get { return _mainControl; }
			private set
			{
				if (Equals(_mainControl, value))
				{
					return;
				}

				_mainControl = value;
				OnPropertyChanged("MainControl");
			}
		}

		protected override bool CheckMultimediaPath
		{
			get { return true; }
		}

		public async Task Init()
		{
			if (!_initialized)
			{
				_initialized = true;

				// Check database on command line
				string[] args = Environment.GetCommandLineArgs();
				// args[0] is the executable, so args[1] is treated as a database path, as when the
				// app is started through a .db file association. It is always opened as SQLite.
				if (args.Length > 1 && File.Exists(args[1]))
				{
					SQLite db = new SQLite(args[1], false);
					await OpenDatabase(db);
				}
				else if (App.Program.Settings.OpenLastUsedDatabaseOnStartup)
				{
					// Open last opened database
					IDatabase database = App.Program.Settings.DatabaseHistory.FirstOrDefault();
					if (database != null)
					{
						await OpenDatabase(database);
					}
					else
					{
						await DatabaseSetup();
					}
				}
				else
				{
					await DatabaseSetup();
				}

				// If the user cancelled every dialog, Database never changed and the handler never
				// ran, so this sets the placeholder.
				if (MainControl == null)
				{
					SetMainControl();
				}
			}
		}

		public async Task DatabaseSetup()
		{
			// The dialog is pre-filled with the current database. Only an OK result carrying an
			// IDatabase opens anything; cancelling keeps the current database.
			DatabaseViewModel vm = new DatabaseViewModel(Database);
			DialogResult dialogResult = await MainWindow.ShowDialog(vm);
			if (dialogResult.Type == DialogResultType.Ok)
			{
				if (dialogResult.Data is IDatabase database)
				{
					await OpenDatabase(database);
				}
			}

			SetMultimediaPathIcon();
		}

		public async Task OpenDatabase(IDatabase database)
		{
			// Hidden up front so these items stay hidden when the database is null or opening
			// fails.
			_menuItemQueryManager.IsHidden = true;
			_menuItemBin.IsHidden = true;

			if (database != null)
			{
				try
				{
					ProgressDialogController pd = await MainWindow.ShowProgressDialog(title: null, description: null);
					// Each progress message is shown above the database description, e.g.
					// "Loading…" followed by that description on the next line.
					pd.ReporterDescriptionStringFormat = "{0}" + Environment.NewLine + database.Description;
					pd.Width = 600;

					try
					{
						await database.Init(pd.ProgressReporter);
						pd.CloseDialog();
					}
					catch (Exception ex)
					{
						// After a failed init the database is cleared and the setup dialog opens
						// again, which can call back into OpenDatabase until an open succeeds or
						// the user cancels.
						pd.CloseDialog();
						Log.Error(ex);
						Database = null;
						await MainWindow.ShowErrorDialog(ex.Message);
						await DatabaseSetup();
						return;
					}

					// Recorded in history only after a successful init; Database is set
					// afterwards, so the change handler sees a ready database.
					App.Program.Settings.DatabaseHistory.Add(database);
					Database = database;

					_menuItemQueryManager.IsHidden = false;
					_menuItemBin.IsHidden = false;
				}
				catch (Exception ex)
				{
					Log.Error($"Could not open database {database.Description}", ex);
				}
			}
			else
			{
				Database = null;
			}
		}

		public async Task CloseDatabases()
		{
			// Closes every tab except home, then clears Database, which swaps in the placeholder
			// through the change handler.
			App.Program.MainWindowViewModel.CloseTabs(x => x is not HomeViewModel);
			await OpenDatabase(null);
		}

		private async void Bin()
		{
			if (Database != null)
			{
				using (BinViewModel vm = new BinViewModel(Database))
				{
					await MainWindow.ShowDialog(vm);
					// Refreshes only when the bin reports a restore and home is currently showing
					// a project list.
					if (MainControl is ProjectListViewModel projectList && vm.RestoreDone)
					{
						await projectList.Refresh();
					}
				}
			}
		}

		private async void QueryManager()
		{
			QueryManagerViewModel vm = new QueryManagerViewModel(Database, chooserMode: false);

			try
			{
				await MainWindow.ShowDialog(vm);
			}
			finally
			{
				vm?.Dispose();
			}
		}

		private void SetMainControl()
		{
			// The previous control is kept so it can be disposed after the new one is in place;
			// the cached placeholder is never disposed.
			ViewModelBase current = MainControl;

			if (Database == null)
			{
				MainControl = NoDatabaseViewModel;
			}
			else
			{
				MainControl = new ProjectListViewModel(Database, this);
			}

			if (current is ProjectListViewModel)
			{
				current.Dispose();
			}
		}

		private async void BackupDatabase()
		{
			try
			{
				ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
				string backupPath = null;
				// The backup runs off the UI thread; the path it returns is shown in the
				// completion message.
				await Task.Run(() =>
				{
					backupPath = Database.BackupDatabase(App.Program.Settings.DatabaseBackupPath);
				});

				pd.CloseDialog();

				// Second button: opens the configured backup folder, if one is set, then closes
				// the message.
				Action<MessageDialogViewModel> backupDirectory = (MessageDialogViewModel dialog) =>
				{
					if (!String.IsNullOrEmpty(App.Program.Settings.DatabaseBackupPath))
					{
						Process.Start(App.Program.Settings.DatabaseBackupPath);
					}

					dialog.Controller.CloseDialog();
				};

				// A Height of NaN lets WPF size the icon automatically, while the width stays
				// fixed at 18.
				PackIconFontAwesome okIcon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.CheckSolid, Width = 18, Height = Double.NaN };
				await ShowMessageDialog(LocalizationHelper.GetLocalized("Messages.Information"), LocalizationHelper.GetLocalized("Messages.BackupFinished", backupPath), MessageDialogButtons.Ok, MessageDialogIcons.Info, showCustomButton: true, customButtonContent: LocalizationHelper.GetLocalized("OpenBackupDirectory"), customButtonAction: backupDirectory, customIcon: okIcon);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				await ShowErrorDialog(ex.Message);
			}
		}
	}
}
