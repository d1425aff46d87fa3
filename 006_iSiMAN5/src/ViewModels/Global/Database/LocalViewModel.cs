/*
 * Backs the Local page for SQLite database files. Open picks an existing .db file, and Create
 * makes a new one at DatabasePath with the chosen media storage. Both build an SQLite object and
 * hand it to the dialog's open callback, which initializes it. Recent entries come from the saved
 * history, limited to SQLite databases whose files still exist. The browse methods only fill
 * DatabasePath and AttachmentsPath from file and folder dialogs.
 */
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;

namespace iSiMAN5.ViewModels.Global.Database;

public class LocalViewModel : RecentDatabasesViewModelBase
{
    #region Privates members

    private string _databasePath;
    private string _attachmentsPath;
    /// <summary>
    /// Index of the storage choice: 0 means Internal and any other value means External. The
    /// default of 1 starts new databases with external storage.
    /// </summary>
    private int _multimediaStorageTypeSelectedIndex = 1;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LocalViewModel" /> class.
    /// </summary>
    /// <param name="openAction">The file open action.</param>
    public LocalViewModel(Action<IDatabase> openAction) : base(openAction)
    {
        // Filters only the displayed list; entries whose file is gone are hidden here but left in
        // Program.Settings.DatabaseHistory.
        RecentDatabases = Program.Settings.DatabaseHistory.Where(x => x.Type == DatabaseType.SQLite).Select(x => x as SQLite).Where(x => File.Exists(x.Path)).Cast<IDatabase>().ToObservableCollection();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the file path.
    /// </summary>
    /// <value>The file path.</value>
    [RequiredLocalized]        
    public string DatabasePath
    {
        get => _databasePath;
        set
        {
            if (String.Equals(_databasePath, value, StringComparison.Ordinal))
                return;

            _databasePath = value;
            // CanCreate depends on DatabasePath through validation, so it is announced again.
            OnPropertyChanged(nameof(CanCreate));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the attachments path.
    /// </summary>
    /// <value>The attachments path.</value>
    public string AttachmentsPath
    {
        get => _attachmentsPath;
        set
        {
            if (String.Equals(_attachmentsPath, value, StringComparison.Ordinal))
                return;

            _attachmentsPath = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the selected index of the multimedia storage type.
    /// </summary>
    /// <value>The selected index of the multimedia storage type.</value>
    public int MultimediaStorageTypeSelectedIndex
    {
        get => _multimediaStorageTypeSelectedIndex;
        set
        {
            if (_multimediaStorageTypeSelectedIndex == value)
                return;

            _multimediaStorageTypeSelectedIndex = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Open local database.
    /// </summary>
    /// <returns></returns>
    public void Open()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog()
        {
            Filter = LocalizationHelper.GetLocalized("SQLiteDatabases") + "|*.db"
        };

        // ShowDialog returns bool?; only an explicit true opens the file, while cancel or close
        // gives false.
        if (dialog.ShowDialog() == true)
        {
            var db = new SQLite(dialog.FileName, false);
            OpenAction?.Invoke(db);
        }
    }

    /// <summary>
    /// Validates and creates a database.
    /// </summary>
    public void Create()
    {
        // Does nothing unless Validate passes.
        if (CanCreate)
        {
            var db = new SQLite(DatabasePath, true);

            // Example: index 0 gives Internal storage; index 1 gives External with AttachmentsPath
            // as the folder.
            var storage = MultimediaStorageTypeSelectedIndex == 0 ? MultimediaStorage.StorageTypes.Internal : MultimediaStorage.StorageTypes.External; 
            db.Multimedia.SetStorage(storage, AttachmentsPath);

            OpenAction?.Invoke(db);
        }
    }

    /// <summary>
    /// Determines whether this instance can create.
    /// </summary>
    /// <returns><c>true</c> if this instance can create; otherwise, <c>false</c>.</returns>
    public bool CanCreate => Validate();

    /// <summary>
    /// Opens the file dialog and sets the file path.
    /// </summary>
    public void BrowseDatabasePath()
    {
        // A save dialog lets the user name a file that does not exist yet; it suggests iSiMan.db.
        var dialog = new Microsoft.Win32.SaveFileDialog()
        {
            Filter = LocalizationHelper.GetLocalized("SQLiteDatabases") + "|*.db",
            FileName = "iSiMan.db"
        };

        if (dialog.ShowDialog() == true)
        {
            DatabasePath = dialog.FileName;
        }
    }

    /// <summary>
    /// Opens the attachments directory dialog and sets the attachment path.
    /// </summary>
    /// <returns></returns>
    public void BrowseAttachmentsPath()
    {
        using (var dialog = new FolderBrowserDialog())
        {
            // When a database path is set, the folder browser starts next to that file.
            if (!String.IsNullOrEmpty(DatabasePath))
            {
                dialog.SelectedPath = Path.GetDirectoryName(DatabasePath);
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                AttachmentsPath = dialog.SelectedPath;
            }
        }
    }
    #endregion
}
