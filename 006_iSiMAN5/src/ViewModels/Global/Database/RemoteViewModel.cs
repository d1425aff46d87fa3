/*
 * Backs the Remote page for PostgreSQL servers. The user either picks a recent connection or
 * enters host, port, user, password and database name. Connect then builds a PostgreSQL object and
 * passes it to the dialog's open callback. Recent connections are the saved history filtered to
 * PostgreSQL. A PropertyChanged handler marks the server details as changed, and LoadDatabases
 * uses that mark to query the server's database list only when those details differ from the last
 * query. Every field setter also raises CanConnect so the view re-runs validation.
 */
using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace iSiMAN5.ViewModels.Global.Database;

internal class RemoteViewModel : RecentDatabasesViewModelBase
{
    #region Private members

    /// <summary>
    /// Set when Host, Port, Username or Password change; cleared when LoadDatabases starts a new
    /// query.
    /// </summary>
    private bool _connectionInfoHasChanged;

    private string _host;
    private string _portString;
    private string _username;
    private string _password;
    private string _databaseName;
    private List<string> _databases;
    private bool _databasesComboboxDropdownOpened;
    private bool _isNewConnectionExpanded;
    private string _attachmentsPath;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteViewModel" /> class.
    /// </summary>
    /// <param name="openAction">The file open action.</param>
    public RemoteViewModel(Action<IDatabase> openAction) : base(openAction)
    {
        RecentDatabases = Program.Settings.DatabaseHistory.Where(x => x.Type == DatabaseType.PostgreSQL).ToObservableCollection();
        // With no recent connections, the new-connection section starts expanded because there is
        // nothing to pick.
        IsNewConnectionExpanded = RecentDatabases.Count == 0;

        PropertyChanged += (o, args) =>
        {
            // Port changes reach this check because the PortString setter raises a Port
            // notification. DatabaseName is not included, since the list query does not use it.
            if (args.PropertyName == nameof(Host) || args.PropertyName == nameof(Port) ||
                args.PropertyName == nameof(Username) || args.PropertyName == nameof(Password))
            {
                _connectionInfoHasChanged = true;
            }
        };
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the host.
    /// </summary>
    /// <value>The host.</value>
    [RequiredLocalized]
    public string Host
    {
        get => _host;
        set
        {
            if (String.Equals(_host, value, StringComparison.Ordinal))
                return;

            _host = value;
            OnPropertyChanged(nameof(CanConnect));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the port.
    /// </summary>
    /// <value>The port.</value>
    [RequiredLocalized]
    [MinLocalized(0)]
    public string PortString
    {
        // The text the user edits; Port is derived from it, so Port and CanConnect are both
        // notified when it changes.
        get => _portString;
        set
        {
            if (String.Equals(_portString, value, StringComparison.Ordinal))
                return;

            _portString = value;
            OnPropertyChanged(nameof(Port));
            OnPropertyChanged(nameof(CanConnect));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the port.
    /// </summary>
    /// <value>The port.</value>
    [RequiredLocalized]
    [MinLocalized(0)]
    public int? Port
    {
        // Parsed from PortString with TryConvert on every read; no separate number is stored.
        get => PortString.TryConvert<int?>();
        set
        {
            // Setting a value equal to the parsed port does nothing. Otherwise the text is
            // replaced, and null clears it. The PortString setter already raises Port and
            // CanConnect, so those notifications fire twice.
            if (Equals(Port, value))
                return;

            PortString = value.HasValue ? value.ToString() : null;
            OnPropertyChanged(nameof(CanConnect));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the username.
    /// </summary>
    /// <value>The username.</value>
    [RequiredLocalized]
    public string Username
    {
        get => _username;
        set
        {
            if (String.Equals(_username, value, StringComparison.Ordinal))
                return;

            _username = value;
            OnPropertyChanged(nameof(CanConnect));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the password.
    /// </summary>
    /// <value>The password.</value>
    [RequiredLocalized]
    public string Password
    {
        get => _password;
        set
        {
            if (String.Equals(_password, value, StringComparison.Ordinal))
                return;

            _password = value;
            OnPropertyChanged(nameof(CanConnect));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the name of the database.
    /// </summary>
    /// <value>The name of the database.</value>
    [RequiredLocalized]
    public string DatabaseName
    {
        get => _databaseName;
        set
        {
            if (String.Equals(_databaseName, value, StringComparison.Ordinal))
                return;

            _databaseName = value;
            OnPropertyChanged(nameof(CanConnect));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the databases.
    /// </summary>
    /// <value>The databases.</value>
    public List<string> Databases
    {
        // Database names reported by the server for the name dropdown; null means none are loaded.
        get => _databases;
        set
        {
            if (Equals(Databases, value))
                return;

            _databases = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [databases combobox dropdown opened].
    /// </summary>
    /// <value><c>true</c> if [databases combobox dropdown opened]; otherwise, <c>false</c>.</value>
    public bool DatabasesComboboxDropdownOpened
    {
        get => _databasesComboboxDropdownOpened;
        set
        {
            if (_databasesComboboxDropdownOpened == value)
                return;

            _databasesComboboxDropdownOpened = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the new connection section is expanded.
    /// </summary>
    /// <value><c>true</c> if the new connection section is expanded; otherwise, <c>false</c>.</value>
    public bool IsNewConnectionExpanded
    {
        get => _isNewConnectionExpanded;
        set
        {
            if (_isNewConnectionExpanded == value)
                return;

            _isNewConnectionExpanded = value;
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
    #endregion

    #region Methods

    /// <summary>
    /// Connects to the database.
    /// </summary>
    public void Connect()
    {
        // Port.Value requires a parsed port and throws InvalidOperationException when PortString
        // did not convert. Media for a remote database is always External, at AttachmentsPath.
        var db = new PostgreSQL(Host, Port.Value, Username, Password, DatabaseName, true);
        db.Multimedia.SetStorage(MultimediaStorage.StorageTypes.External, AttachmentsPath);
        OpenAction?.Invoke(db);
    }

    /// <summary>
    /// Determines whether this instance can connect and create.
    /// </summary>
    /// <returns></returns>
    public bool CanConnect => Validate();

    /// <summary>
    /// Handles the selection of a recent database.
    /// </summary>
    /// <param name="args">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
    public override void RecentSelected(SelectionChangedEventArgs args)
    {
        // Only a change that adds exactly one item is handled. Resetting RecentDatabase to null
        // afterwards produces a change with no added item, which falls outside this branch.
        if (args.AddedItems.Count == 1)
        {
            var db = args.AddedItems[0] as PostgreSQL;

            // Ctrl-click removes the entry from the list. With the new-connection section
            // expanded, the entry prefills the form. Otherwise the entry is opened at once.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                RemoveFromList(db);
            }
            else if (IsNewConnectionExpanded)
            {
                Host = db.Host;
                Port = db.Port;
                Username = db.User;
                // The password is not taken from the entry, and the name list is cleared, so the
                // user enters the password and loads names again for this server. Setting these
                // fields also marks the server details as changed.
                Password = null;
                DatabaseName = null;
                Databases = null;
                DatabasesComboboxDropdownOpened = false;
            }
            else
            {
                OpenAction?.Invoke(db);
            }

            RecentDatabase = null;
        }
    }
        
    /// <summary>
    /// Gets the db list.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task LoadDatabases()
    {
        // Queries the server only when the details changed since the last query and the four
        // fields validate. The query connects to the postgres database because no database name
        // has been chosen yet. If nothing changed and names are already loaded, only the dropdown
        // is reopened. Example: opening the dropdown twice without editing queries once and then
        // just sets DatabasesComboboxDropdownOpened.
        if (_connectionInfoHasChanged && Validate(nameof(Host), nameof(Port), nameof(Username), nameof(Password)))
        {
            // The mark is cleared before the await, so the same details are not queried again
            // until one of them changes, even if GetDatabases throws.
            _connectionInfoHasChanged = false;
            // Cleared first, so names from the previous server are not shown while the query runs.
            Databases = null;

            var db = new PostgreSQL(Host, Port.Value, Username, Password, "postgres", false);
            var result = await db.GetDatabases();
                
            Databases = result;

            if (Databases != null && Databases.Count > 0)
            {
                // The dropdown opens on its own only when the server returned at least one name.
                DatabasesComboboxDropdownOpened = true;
            }
        }
        else if (!_connectionInfoHasChanged && Databases != null && Databases.Count > 0)
        {
            DatabasesComboboxDropdownOpened = true;
        }
    }

    /// <summary>
    /// Opens the attachments directory dialog and sets the attachment path.
    /// </summary>
    /// <returns></returns>
    public void BrowseAttachmentsPath()
    {
        // AttachmentsPath changes only when the user confirms with OK; the dialog is disposed
        // either way.
        using (var dialog = new FolderBrowserDialog())
        {
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                AttachmentsPath = dialog.SelectedPath;
            }
        }
    }

    #endregion
}
