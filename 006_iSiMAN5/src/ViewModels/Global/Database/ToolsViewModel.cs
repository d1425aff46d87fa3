/*
 * Backs the Tools page for the database that is already open. It shows that database's
 * description, where its media files are kept and its size, and it can move the media folder,
 * compact the database or close it. The constructor fills the bound properties from the database
 * held by the base class and starts reading the size without awaiting it. The long operations open
 * a progress dialog through the parent DatabaseViewModel and run the database call on a pool
 * thread with Task.Run. They then refresh the bound properties after the await on the calling
 * context. Failures are logged and shown through the parent's error dialog instead of being
 * rethrown.
 */
using iSiMAN5.App;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.Interfaces;
using CalroNia.Wpf.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace iSiMAN5.ViewModels.Global.Database;

internal class ToolsViewModel : ViewModelBase, IChild<DatabaseViewModel>
{
    #region Private members

    private string _databaseDescription;
    private string _multimediaStorage;
    private bool _multimediaStorageExists;
    private bool _multimediaStorageInternal;
    private string _databaseSize;
    private DatabaseViewModel _parent;

    #endregion

    #region Constructors

    public ToolsViewModel(DatabaseViewModel parent, IDatabase database) : base(database)
    {
        Parent = parent;
        // Database can be null, so every read uses null-conditionals; with no database the
        // description and path stay null and both flags stay false.
        DatabaseDescription = Database?.Description;
            
        // Internal storage has no folder to show, so a localized description replaces the path.
        // MultimediaStorageInternal keeps the same test so the view can tell the two cases apart.
        if (Database?.Multimedia.StorageType == iSiMAN5.Data.Databases.MultimediaStorage.StorageTypes.Internal)
        {
            MultimediaStorage = LocalizationHelper.GetLocalized("InternalStorageDescription");
        }
        else
        {
            MultimediaStorage = Database?.Multimedia.Path;
        }

        // Falls back to false when there is no database.
        MultimediaStorageExists = Database?.Multimedia.Exists ?? false;
        MultimediaStorageInternal = Database?.Multimedia.StorageType == iSiMAN5.Data.Databases.MultimediaStorage.StorageTypes.Internal;

        // The task is not awaited, so the size appears later through DatabaseSize's change
        // notification.
        GetDatabaseSize();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the database description.
    /// </summary>
    /// <value>The database description.</value>
    public string DatabaseDescription
    {
        get => _databaseDescription;
        private set
        {
            // All setters here compare with the current value (ordinal for strings) and raise a
            // change only when it really differs, so rebinding the same value causes no UI
            // refresh.
            if (String.Equals(_databaseDescription, value, StringComparison.Ordinal))
                return;

            _databaseDescription = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the multimedia storage.
    /// </summary>
    /// <value>The multimedia storage.</value>
    public string MultimediaStorage
    {
        get => _multimediaStorage;
        private set
        {
            if (String.Equals(_multimediaStorage, value, StringComparison.Ordinal))
                return;

            _multimediaStorage = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets a value indicating whether [multimedia storage exists].
    /// </summary>
    /// <value><c>true</c> if [multimedia storage exists]; otherwise, <c>false</c>.</value>
    public bool MultimediaStorageExists
    {
        get => _multimediaStorageExists;
        private set
        {
            if (_multimediaStorageExists == value)
                return;

            _multimediaStorageExists = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets a value indicating whether [multimedia storage internal].
    /// </summary>
    /// <value><c>true</c> if [multimedia storage internal]; otherwise, <c>false</c>.</value>
    public bool MultimediaStorageInternal
    {
        get => _multimediaStorageInternal;
        private set
        {
            if (_multimediaStorageInternal == value)
                return;

            _multimediaStorageInternal = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the size of the database.
    /// </summary>
    /// <value>The size of the database.</value>
    public string DatabaseSize
    {
        get => _databaseSize;
        private set
        {
            if (String.Equals(_databaseSize, value, StringComparison.Ordinal))
                return;

            _databaseSize = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the parent.
    /// </summary>
    /// <value>The parent.</value>
    public DatabaseViewModel Parent
    {
        get => _parent;
        private set
        {
            if (Equals(_parent, value))
                return;

            _parent = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Changes the multimedia storage.
    /// </summary>
    public async void ChangeMultimediaStorage()
    {
        try
        {
            using var dialog = new FolderBrowserDialog();

            // The folder browser starts at the current media path. Without one, an SQLite database
            // starts at the folder that holds its file; any other type keeps the dialog's default
            // start.
            if (!String.IsNullOrEmpty(Database.Multimedia.Path))
            {
                dialog.SelectedPath = Database.Multimedia.Path;
            }
            else if (Database is SQLite sqLite)
            {
                dialog.SelectedPath = System.IO.Path.GetDirectoryName(sqLite.Path);
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The progress dialog opens only after a folder is confirmed; cancelling the
                // browser changes nothing.
                var pd = await Parent.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                    
                try
                {
                    await Task.Run(async () =>
                    {
                        // SetPath runs on a pool thread so the UI thread is not blocked while it
                        // works.
                        await Database.Multimedia.SetPath(dialog.SelectedPath, false);
                    });
                }
                catch
                {
                    pd.CloseDialog();
                    throw;
                }
                    
                // Read back from the database rather than taken from the picked folder, so the
                // page shows what SetPath actually stored.
                MultimediaStorage = Database?.Multimedia.Path;
                MultimediaStorageExists = Database?.Multimedia.Exists ?? false;
                    
                pd.CloseDialog();
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
            await Parent.ShowErrorDialog(e.Message);
        }
    }

    /// <summary>
    /// Optimize database.
    /// </summary>
    public async void Optimize()
    {
        try
        {
            var pd = await Parent.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
                
            // Vacuum runs off the UI thread while the progress dialog is shown.
            try
            {
                await Task.Run(async () =>
                {
                    await Database.Queries.Vacuum();
                });
            }
            catch
            {
                pd.CloseDialog();
                throw;
            }
                
            pd.CloseDialog();
                
            // The size is read again after compacting, so the page shows the new size before the
            // success message.
            await GetDatabaseSize();

            await Parent.ShowMessageDialog(LocalizationHelper.GetLocalized("Done"),
                                    LocalizationHelper.GetLocalized("Messages.FinishedSuccessfully"),
                                    MessageDialogButtons.Ok,
                                    MessageDialogIcons.Info);
        }
        catch (Exception e)
        {
            Log.Error(e);
            await Parent.ShowErrorDialog(e.Message);
        }
    }

    /// <summary>
    /// Closes the database.
    /// </summary>
    public async void CloseDatabase()
    {
        try
        {
            // Closes the databases of the main window's home tab, if one is found. It then closes
            // this dialog with no argument, unlike OpenDatabaseAsync, which passes the opened
            // database back.
            var currentTab = Program.MainWindowViewModel.FindHomeTab();
            currentTab?.CloseDatabases();
                
            Parent.Controller.CloseDialog();
        }
        catch (Exception e)
        {
            Log.Error(e);
            await Parent.ShowErrorDialog(e.Message);
        }
    }

    /// <summary>
    /// Gets the size of the database.
    /// </summary>
    /// <returns>Task.</returns>
    private async Task GetDatabaseSize()
    {
        if (Database != null)
        {
            // The byte count is turned into display text, so DatabaseSize holds a formatted
            // string, not a number.
            DatabaseSize = (await Database.GetSize()).ToHumanReadableByteCount();
        }
    }

    #endregion
}
