/*
 * Base for the screens placed in the main window. It adds a menu, a title, status bar hooks and an
 * icon showing where the database keeps its media and whether that place exists.
 * SetMultimediaPathIcon fills the icon's visibility, error flag and tooltip from
 * Database.Multimedia. It runs at construction, whenever Database changes, and every 30 seconds
 * when a subclass turns CheckMultimediaPath on. ChangeMultimediaPath lets the user pick a new
 * external folder, applies it in the background under a progress dialog and refreshes the icon;
 * clicking the icon and CheckMediaStorage in the base class both lead to it.
 */
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Menu;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Global;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace iSiMAN5.ViewModels.Base
{
    /// <summary>
    /// Úvodní obrazovka programu.
    /// </summary>
    public abstract class MainWindowContentViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Exists only when CheckMultimediaPath was true during construction; otherwise it is null,
        /// which Dispose allows for.
        /// </summary>
        private readonly Timer _multimediaPathCheckTimer;
        /// <summary>
        /// Položka hlavního menu.
        /// </summary>
        public ObservableCollection<MenuItem> MenuItems { get; } = new ObservableCollection<MenuItem>();
        public MainWindowContentViewModelBase(IDatabase database = null) : base(database)
        {
            SetMultimediaPathIcon();
            // CheckMultimediaPath is virtual and read inside the base constructor. A subclass
            // override therefore runs before that subclass's own constructor body and must not
            // depend on its fields.
            if (CheckMultimediaPath)
            {
                // 30 * 1000 ms gives a check every 30 seconds. System.Timers.Timer raises Elapsed
                // on a thread-pool thread, so this refresh runs off the UI thread.
                _multimediaPathCheckTimer = new Timer(30 * 1000);
                _multimediaPathCheckTimer.Elapsed += MultimediaPathCheckTimer_Elapsed;
                _multimediaPathCheckTimer.Start();
            }
            PropertyChanged += ((o, e) =>
            {
                // Reacts to the Database change notification from the base class, so the icon
                // follows a switch of database.
                if (e.PropertyName == "Database")
                {
                    SetMultimediaPathIcon();
                }
            });
        }
        #region Properties 
        /// <summary>
        /// Hlavní okno.
        /// </summary>
        public MainWindowViewModel MainWindow => Program.MainWindowViewModel;
        /// <summary>
        /// Stanoví, zda je menu viditelné.
        /// </summary>
        public virtual bool IsMenuVisible => false;
        
        private string _title;
        public virtual string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Informace ve status baru.
        /// </summary>
        public virtual string StatusBarInfo { get; }
        /// <summary>
        /// Akce pro status bar.
        /// </summary>
        public virtual Action StatusBarInfoClickAction { get; }
        private bool _multimediaPathIconVisible;
        /// <summary>
        /// Zobrazit ikonu pro změnu složky.
        /// </summary>
        public virtual bool MultimediaPathIconVisible 
        { 
            get { return _multimediaPathIconVisible; }
            set
            {
                if (_multimediaPathIconVisible == value)
                {
                    return;
                }
                _multimediaPathIconVisible = value;
                OnPropertyChanged();
            }
        }
        private string _multimediaPathIconToolTip;
        /// <summary>
        /// Popisek ikony pro změnu složky.
        /// </summary>
        public virtual string MultimediaPathIconToolTip 
        {
            get { return _multimediaPathIconToolTip; }
            set
            {
                if (string.Equals(_multimediaPathIconToolTip, value, StringComparison.Ordinal))
                {
                    return;
                }
                _multimediaPathIconToolTip = value;
                OnPropertyChanged();
            }
        }
        private bool _multimediaPathIconError;
        /// <summary>
        /// Zobrazit ikonu pro indikaci chyby ve složce.
        /// </summary>
        public virtual bool MultimediaPathIconError
        {
            get { return _multimediaPathIconError; }
            set
            {
                if (_multimediaPathIconError == value)
                {
                    return;
                }
                _multimediaPathIconError = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Akce pro ikonu pro změnu složky.
        /// </summary>
        public virtual Action MultimediaPathIconClickAction 
        {
            get
            {
                // A new delegate is returned on each read. Errors are handled inside
                // ChangeMultimediaPath.
                return async () =>
                {
                    await ChangeMultimediaPath();
                };
            }
        }
        /// <summary>
        /// Pro hlídání stavu složky se soubory.
        /// </summary>
        protected virtual bool CheckMultimediaPath => false;
        #endregion
        #region Methods
        protected override void Dispose(bool disposing)
        {
            // The base disposes the repository and dialog first. The timer handler is then
            // detached before the timer is disposed, so later ticks no longer reach this model.
            base.Dispose(disposing);
            if (disposing)
            {
                if (_multimediaPathCheckTimer != null)
                {
                    _multimediaPathCheckTimer.Elapsed -= MultimediaPathCheckTimer_Elapsed;
                    _multimediaPathCheckTimer.Dispose();
                }
            }
        }
        /// <summary>
        /// 30 sekund od času checknutí cesty k multimédiím.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MultimediaPathCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SetMultimediaPathIcon();
        }
        /// <summary>
        /// Nastaví stav a popisek ikony složky multimédií.
        /// </summary>
        internal void SetMultimediaPathIcon()
        {
            // Without a database there is nothing to report, so the icon is hidden and the other
            // values keep their last state.
            if (Database == null)
            {
                MultimediaPathIconVisible = false;
                return;
            }
            MultimediaPathIconVisible = true;
            // The error flag is set whenever the storage does not exist, whatever its type.
            MultimediaPathIconError = !Database.Multimedia.Exists;
            string toolTip = null;
            // Internal storage shows a fixed description. External storage shows a not-set text
            // when the path is empty; otherwise it shows the path, plus an extra error line when
            // that path is missing. Any other storage type leaves the tooltip null.
            if (Database.Multimedia.StorageType == MultimediaStorage.StorageTypes.Internal)
            {
                toolTip = LocalizationHelper.GetLocalized("MultimediaPath", LocalizationHelper.GetLocalized("InternalStorageDescription", true));
            }
            else if (Database.Multimedia.StorageType == MultimediaStorage.StorageTypes.External)
            {
                if (string.IsNullOrEmpty(Database.Multimedia.Path))
                {
                    toolTip = LocalizationHelper.GetLocalized("MultimediaPathNotSet", true);
                }
                else
                {
                    toolTip = LocalizationHelper.GetLocalized("MultimediaPath", Database.Multimedia.Path);
                    if (!Database.Multimedia.Exists)
                    {
                        toolTip += Environment.NewLine + LocalizationHelper.GetLocalized("MultimediaPathError", true);
                    }
                }
            }
            MultimediaPathIconToolTip = toolTip;
        }
        /// <summary>
        /// Změní složku pro multimédia.
        /// </summary>
        internal async Task ChangeMultimediaPath()
        {
            try
            {
                // Only external storage has a folder to choose; for other types, or with no
                // database, nothing happens.
                if (Database != null && Database.Multimedia.StorageType == MultimediaStorage.StorageTypes.External)
                {
                    using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        // The browser opens at the current folder if it still exists, or, for an
                        // SQLite database, at the folder holding its file. In other cases it keeps
                        // its default start.
                        if (!string.IsNullOrEmpty(Database.Multimedia.Path) && Directory.Exists(Database.Multimedia.Path))
                        {
                            dialog.SelectedPath = Database.Multimedia.Path;
                        }
                        else if (Database is SQLite)
                        {
                            dialog.SelectedPath = Path.GetDirectoryName((Database as SQLite).Path);
                        }
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            var pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing", true));
                            // SetPath runs on a thread-pool thread, so the UI thread stays free to
                            // show the progress dialog in the meantime.
                            await Task.Run(async () =>
                            {
                                await Database.Multimedia.SetPath(dialog.SelectedPath, false);                                
                            });
                            // The icon is refreshed before the progress dialog closes, so it
                            // already reflects the new folder and whether it exists.
                            SetMultimediaPathIcon();
                            pd.CloseDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If SetPath fails, the progress dialog is not closed here. ShowErrorDialog goes
                // through GetDialogController, which closes the tracked dialog before showing the
                // error.
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }
        #endregion
    }
}
