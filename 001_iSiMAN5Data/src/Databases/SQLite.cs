using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using log4net;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;

namespace iSiMAN5.Data.Databases
{
    /// <summary>
    /// One instance stands for one database file, identified by Path; IsInitialized and LastOpened
    /// change on the first successful Init.
    /// </summary>
    public class SQLite : IDatabase, IEquatable<IDatabase>
    {
        /// <summary>
        /// Set only by the path constructor; picks Create over Open in Init, and stays false for
        /// instances built with the parameterless constructor.
        /// </summary>
        private readonly bool _create;
        private readonly ILog _log;

        private SQLiteQueries _queries;
        private MultimediaStorage _multimediaStorage;

        public List<String> Projects { get; set; } = new List<string>();

        /// <summary>
        /// Parameterless constructor for XmlSerializer, which needs one; such instances never
        /// create a new file in Init.
        /// </summary>
        public SQLite()
        {
            _log = LogManager.GetLogger(GetType());
        }

        public SQLite(String path, bool create = false) : this()
        {
            Path = path;
            _create = create;
        }

        public string Path { get; set; }

        public DatabaseType Type
        {
            get { return DatabaseType.SQLite; }
        }

        public DateTime? LastOpened { get; set; }

        [XmlIgnore]
        public string Description
        {
            get { return Path; }
        }

        [XmlIgnore]
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Created on first access and then reused for the life of this instance.
        /// </summary>
        public QueriesBase Queries
        {
            get
            {
                if (_queries == null)
                {
                    _queries = new SQLiteQueries(this);
                }
                return _queries;
            }
        }

        /// <summary>
        /// Created on first access and reused; Init calls its Init once the database is ready.
        /// </summary>
        public MultimediaStorage Multimedia
        {
            get
            {
                if (_multimediaStorage == null)
                {
                    _multimediaStorage = new MultimediaStorage(this);
                }
                return _multimediaStorage;
            }
        }

        /// <summary>
        /// Two databases are equal only when both are SQLite and their Path strings match exactly,
        /// with ordinal and case-sensitive comparison.
        /// </summary>
        public bool Equals(IDatabase other)
        {
            if (other is SQLite sqlite)
            {
                return Path == sqlite.Path;
            }

            return false;
        }

        /// <summary>
        /// Open or Create runs on a thread pool thread. If either throws, the exception propagates,
        /// so IsInitialized stays false and LastOpened is not updated. Later calls after a success
        /// skip the work and only refresh LastOpened.
        /// </summary>
        public async Task Init(IProgress<ProgressState> progress = null)
        {
            if (!IsInitialized)
            {
                if (_create)
                {
                    await Task.Run(async () => await Create(progress));
                }
                else
                {
                    await Task.Run(async () => await Open(progress));
                }

                // Set before Multimedia.Init, so a GetRepository call from there does not throw.
                IsInitialized = true;
                await Multimedia.Init();
            }
            LastOpened = DateTime.Now;
        }

        /// <summary>
        /// Each call builds a new repository on a new context and connection; the caller disposes
        /// it.
        /// </summary>
        public IRepository GetRepository()
        {
            if (IsInitialized)
            {
                return CreateRepository();
            }
            throw new ISiManDataException(LocalizationHelper.Localize("Messages.DatabaseNotInitialized", "Database was not initialized yet."));
        }

        public IContext GetContext()
        {
            return new ISiManContext(GetConnection());
        }

        /// <summary>
        /// Size in bytes from page count times page size, e.g. 5000 pages of 1024 bytes gives
        /// 5,120,000. A new context is opened and disposed for each call.
        /// </summary>
        public async Task<long> GetSize()
        {
            using (var ctx = GetContext())
            {
                return await ctx.Database.SqlQuery<long>("SELECT page_count * page_size as size FROM pragma_page_count(), pragma_page_size()").SingleOrDefaultAsync();
            }
        }

        /// <summary>
        /// Maps a table name to SQL yielding the project key of each row. A value starting with "("
        /// is a correlated subquery used as is. Any other value is a column name that
        /// GetProjectCondition qualifies with the table. Inside the subqueries, an unqualified
        /// "Guid" resolves to the inner table's column, e.g. D_InventoryItem.Guid. UNION branches
        /// cover rows that hang off either project settings or level settings. Some entries yield a
        /// ProjectSettingsGuid rather than a ProjectGuid.
        /// </summary>
        private static readonly Dictionary<String, String> _specialProjectGuidColumn = new Dictionary<string, string>()
        {
            {"D_InventoryItemGroupSpecies", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemGroupSpecies\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_InventoryItemHistory", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemHistory\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_InventoryItemNote", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemNote\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_Level", "(SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE \"D_Level\".\"LevelSettingsGuid\"=\"D_LevelSettings\".\"Guid\")"},
            {"D_LevelSettings", "ProjectSettingsGuid"},
            {"D_Project", "Guid"},
            {"D_ProjectSettings", "Guid"},
            {"D_TreePathogen", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_TreePathogen\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_UdfData", "(SELECT \"Guid\" FROM \"D_ProjectSettings\" WHERE (SELECT \"ProjectSettingsGuid\" FROM \"D_UdfSettings\" WHERE \"D_UdfSettings\".\"Guid\"=\"D_UdfData\".\"UdfSettingsGuid\")=\"D_ProjectSettings\".\"Guid\" AND \"Guid\" IS NOT NULL UNION SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE (SELECT \"LevelSettingsGuid\" FROM \"D_UdfSettings\" WHERE \"D_UdfSettings\".\"Guid\"=\"D_UdfData\".\"UdfSettingsGuid\")=\"D_LevelSettings\".\"Guid\" AND \"ProjectSettingsGuid\" IS NOT NULL)"},
            {"D_UdfOption", "(SELECT \"Guid\" FROM \"D_ProjectSettings\" WHERE (SELECT \"ProjectSettingsGuid\" FROM \"D_UdfSettings\" WHERE \"D_UdfSettings\".\"Guid\"=\"D_UdfOption\".\"UdfSettingsGuid\")=\"Guid\" AND \"Guid\" IS NOT NULL UNION SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE (SELECT \"LevelSettingsGuid\" FROM \"D_UdfSettings\" WHERE \"D_UdfSettings\".\"Guid\"=\"D_UdfOption\".\"UdfSettingsGuid\")=\"Guid\" AND \"ProjectSettingsGuid\" IS NOT NULL)"},
            {"D_UdfSettings", "(SELECT \"Guid\" FROM \"D_ProjectSettings\" WHERE \"D_UdfSettings\".\"ProjectSettingsGuid\"=\"Guid\" AND \"Guid\" IS NOT NULL UNION SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE \"D_UdfSettings\".\"LevelSettingsGuid\"=\"Guid\" AND \"ProjectSettingsGuid\" IS NOT NULL)"},
            {"D_Work", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_Work\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_Attachment", "(SELECT \"ProjectGuid\" FROM \"D_Attachment\" as \"D_Attachment2\" WHERE \"D_Attachment\".\"Guid\"=\"D_Attachment2\".\"Guid\" AND \"ProjectGuid\" IS NOT NULL UNION SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE (SELECT \"LevelSettingsGuid\" FROM \"D_Level\" WHERE \"D_Level\".\"Guid\"=\"D_Attachment\".\"LevelGuid\")=\"D_LevelSettings\".\"Guid\" AND \"ProjectSettingsGuid\" IS NOT NULL UNION SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItem\".\"Guid\"=\"D_Attachment\".\"InventoryItemGuid\" AND \"ProjectGuid\" IS NOT NULL UNION SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE (SELECT \"InventoryItemGuid\" FROM \"D_Work\" WHERE \"D_Work\".\"Guid\"=\"D_Attachment\".\"WorkGuid\")=\"D_InventoryItem\".\"Guid\" AND \"ProjectGuid\" IS NOT NULL UNION SELECT \"ProjectGuid\" FROM \"D_WorkOrder\" WHERE \"D_WorkOrder\".\"Guid\"=\"D_Attachment\".\"WorkOrderGuid\" AND \"ProjectGuid\" IS NOT NULL)"},
            {"I_Version", null },
        };

        /// <summary>
        /// Worked cases: "D_LevelSettings" gives "D_LevelSettings"."ProjectSettingsGuid"; "D_Work"
        /// gives its subquery unchanged. "D_InventoryItem", which is not mapped, and "I_Version",
        /// mapped to null, both fall through to "&lt;table&gt;"."ProjectGuid". A null or empty name
        /// yields "".\"ProjectGuid\" because the concatenation treats null as empty.
        /// </summary>
        public string GetProjectCondition(string tableName)
        {
            if (!string.IsNullOrEmpty(tableName) && _specialProjectGuidColumn.ContainsKey(tableName))
            {
                var res = _specialProjectGuidColumn[tableName];
                if (!string.IsNullOrEmpty(res))
                {
                    if (!res.StartsWith("("))
                    {
                        res = "\"" + tableName + "\".\"" + res + "\"";
                    }
                    return res;
                }
            }
            return "\"" + tableName + "\".\"ProjectGuid\"";
        }

        /// <summary>
        /// Same scheme as the project map, but for the level key. Tables not listed have no level
        /// link.
        /// </summary>
        private static readonly Dictionary<String, String> _levelGuidColumn = new Dictionary<string, string>()
        {
            {"D_Level", "Guid" },
            {"D_InventoryItem", "LevelGuid" },
            {"D_InventoryItemHistory", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemHistory\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_InventoryItemGroupSpecies", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemGroupSpecies\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_TreePathogen", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_TreePathogen\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_Work", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_Work\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_InventoryItemNote", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemNote\".\"InventoryItemGuid\"=\"Guid\")"},
            {"D_UdfData", "(SELECT \"LevelGuid\" FROM \"D_UdfData\" as \"D_UdfData2\" WHERE \"D_UdfData\".\"Guid\"=\"D_UdfData2\".\"Guid\" AND \"LevelGuid\" IS NOT NULL UNION SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_UdfData\".\"InventoryItemGuid\"=\"Guid\" AND \"LevelGuid\" IS NOT NULL)"},
            {"D_Attachment", "(SELECT \"LevelGuid\" FROM \"D_Attachment\" as \"D_Attachment2\" WHERE \"D_Attachment\".\"Guid\"=\"D_Attachment2\".\"Guid\" AND \"LevelGuid\" IS NOT NULL UNION SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_Attachment\".\"InventoryItemGuid\"=\"Guid\" AND \"LevelGuid\" IS NOT NULL UNION SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE (SELECT \"InventoryItemGuid\" FROM \"D_Work\" WHERE \"D_Work\".\"Guid\"=\"D_Attachment\".\"WorkGuid\")=\"D_InventoryItem\".\"Guid\" AND \"LevelGuid\" IS NOT NULL)"},
        };

        /// <summary>
        /// Unlike GetProjectCondition this has no fallback and returns null for unmapped tables,
        /// e.g. "D_Project", so callers must handle null. "D_InventoryItem" gives
        /// "D_InventoryItem"."LevelGuid".
        /// </summary>
        public string GetLevelCondition(string tableName)
        {
            if (!string.IsNullOrEmpty(tableName) && _levelGuidColumn.ContainsKey(tableName))
            {
                var res = _levelGuidColumn[tableName];
                if (!string.IsNullOrEmpty(res))
                {
                    if (!res.StartsWith("("))
                    {
                        res = "\"" + tableName + "\".\"" + res + "\"";
                    }
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// The clipboard is cleared even when Path is empty, which leaves it empty. Clipboard
        /// errors are logged and not rethrown, as in the other copy and browse methods.
        /// </summary>
        public void CopyPath()
        {
            try
            {
                Clipboard.Clear();
                if (!string.IsNullOrEmpty(Path))
                {
                    Clipboard.SetText(Path);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        public void CopyDirectoryPath()
        {
            try
            {
                Clipboard.Clear();
                if (!string.IsNullOrEmpty(Path))
                {
                    Clipboard.SetText(System.IO.Path.GetDirectoryName(Path));
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Puts the database file on the clipboard as a file drop list, so it can be pasted as a
        /// file rather than as text.
        /// </summary>
        public void CopyDatabase()
        {
            try
            {
                Clipboard.Clear();
                if (!string.IsNullOrEmpty(Path))
                {
                    Clipboard.SetFileDropList(new System.Collections.Specialized.StringCollection { Path });
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Starting a directory path opens it in the shell's file browser.
        /// </summary>
        public void BrowseDatabase()
        {
            try
            {
                if (!string.IsNullOrEmpty(Path))
                {
                    Process.Start(System.IO.Path.GetDirectoryName(Path));
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Writes a zip named "&lt;database file name&gt;-&lt;timestamp&gt;.zip" into the given
        /// folder and returns its full path. CreateDirectory does nothing if the folder already
        /// exists.
        /// </summary>
        public string BackupDatabase(string path)
        {
            Directory.CreateDirectory(path);

            var now = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            var name = System.IO.Path.GetFileNameWithoutExtension(Path) + "-" + now;
            var destination = System.IO.Path.Combine(path, name);
            var destinationFile = destination + ".db";
            var destinationCompressedFile = destination + ".zip";

            // The source comes from GetConnection, so it is already open with the usual settings;
            // the destination file is created when it opens.
            using (SQLiteConnection source = GetConnection() as SQLiteConnection)
            {
                using (SQLiteConnection destinationDb = new SQLiteConnection($"Data Source = {destinationFile}"))
                {
                    destinationDb.Open();
                    // SQLite online backup of the "main" schema into the destination's "main". A
                    // page count of -1 copies all pages in one step.
                    source.BackupDatabase(destinationDb, "main", "main", -1, null, -1);
                }
            }

            using (var stream = new FileStream(destinationCompressedFile, FileMode.Create))
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    // The entry keeps the plain .db name, so unzipping restores "<name>.db".
                    zip.CreateEntryFromFile(destinationFile, name + ".db");
                }
            }

            // Removes the uncompressed copy, leaving only the zip. If zipping throws, this line is
            // not reached and the .db copy stays.
            File.Delete(destinationFile);

            return destinationCompressedFile;
        }

        #region Private

        private IRepository CreateRepository()
        {
            return new Repositories.EFRepository(this, (ISiManContext)GetContext());
        }

        /// <summary>
        /// Any existing file at Path is deleted first. The first connection then creates an empty
        /// file, the schema script from resources is run, and InitNewDatabase seeds it. The final
        /// Open checks the stored version like any existing database.
        /// </summary>
        private async Task Create(IProgress<ProgressState> progress)
        {
            progress?.Report(new ProgressState(LocalizationHelper.Localize("Messages.DatabaseCreating", "Creating database")));

            if (File.Exists(Path))
            {
                File.Delete(Path);
            }

            using (var ctx = (ISiManContext)GetContext())
            {
                ctx.Database.ExecuteSqlCommand(Properties.Resources.sqlite);

                await ctx.InitNewDatabase(this);
            }

            await Open(progress);
        }

        /// <summary>
        /// The file must exist, because opening a connection to a missing path would create an
        /// empty database instead of failing.
        /// </summary>
        private async Task Open(IProgress<ProgressState> progress)
        {
            progress?.Report(new ProgressState(LocalizationHelper.Localize("Messages.DatabaseOpening", "Opening database")));

            if (File.Exists(Path))
            {
                try
                {
                    // Opens and disposes a context only to test the connection, so connection
                    // problems get their own message before version checks.
                    using (var ctx = GetContext()) { }
                }
                catch (Exception ex)
                {
                    throw new ISiManDataException(LocalizationHelper.Localize("Messages.DatabaseConnectionFailed", "Failed to connect to the database.") + Environment.NewLine + ex.Message, ex);
                }

                try
                {
                    using (IRepository repo = CreateRepository())
                    {
                        // Reads only the newest version row by Date; an empty table yields null
                        // and the missing-version error.
                        var version = (await repo.FindAllAsync<DbVersion>(null, x => x.OrderByDescending(y => y.Date), null, 1)).FirstOrDefault();
                        if (version != null)
                        {
                            // Older than this program's version: upgrade in place. Newer: refuse,
                            // since this program cannot handle that schema. Equal: nothing to do.
                            if (version.Version < Configuration.DB_VERSION)
                            {
                                try
                                {
                                    await repo.UpdateDatabase(Type, version, progress);
                                }
                                catch (Exception ex)
                                {
                                    throw new ISiManDataException(LocalizationHelper.Localize("Messages.DatabaseUpdateFailed", "Database update process has failed.") + Environment.NewLine + ex.Message, ex);
                                }
                            }
                            else if (version.Version > Configuration.DB_VERSION)
                            {
                                throw new ISiManDataException(LocalizationHelper.Localize("Messages.OldProgramVersion", "You are using old version of the program which is not able to open this newer database."));
                            }
                            else
                            {
                                // Database was created with the same version -> do nothing
                            }
                        }
                        else
                        {
                            throw new ISiManDataException(LocalizationHelper.Localize("Messages.DatabaseVersionMissing", "Database version is missing."));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure above, including the version errors already wrapped, is
                    // wrapped again, so the message starts with the could-not-open text followed
                    // by the inner message.
                    throw new ISiManDataException(LocalizationHelper.Localize("Messages.CouldNotOpenDatabase", "Could not open the database '{0}'.", Description) + Environment.NewLine + ex.Message, ex);
                }
            }
            else
            {
                throw new ISiManDataException(string.Format(LocalizationHelper.Localize("Messages.DatabaseNotFound", "Database {0} was not found."), Path));
            }
        }

        /// <summary>
        /// Returns an opened connection that the caller owns and must dispose, directly or through
        /// the context built on it.
        /// </summary>
        private DbConnection GetConnection()
        {
            SQLiteConnection connection = new SQLiteConnection();

            // add connection parameters
            SQLiteConnectionStringBuilder _dbConnectionStringBuilder = new SQLiteConnectionStringBuilder();
            _dbConnectionStringBuilder.DataSource = Path;
            // GUIDs are stored as text rather than 16-byte blobs.
            _dbConnectionStringBuilder.BinaryGUID = false;
            // Foreign key enforcement is per connection in SQLite, so it is set on every
            // connection.
            _dbConnectionStringBuilder.ForeignKeys = true;
            // The expression evaluates to -20000, which is passed as the cache size.
            _dbConnectionStringBuilder.CacheSize = (int)(-1024D / 1024D * 20000D);
            _dbConnectionStringBuilder.JournalMode = SQLiteJournalModeEnum.Truncate;
            _dbConnectionStringBuilder.SyncMode = SynchronizationModes.Normal;
            // SQLite applies a page size only before the file is first written, so this affects
            // new databases from Create.
            _dbConnectionStringBuilder.PageSize = 1024;
            connection.ConnectionString = _dbConnectionStringBuilder.ConnectionString;

            connection.Open();

            // add connection options
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA case_sensitive_like = true;PRAGMA temp_store = memory;";
                command.ExecuteNonQuery();
                // Only the command is disposed on return; the connection stays open for the
                // caller.
                return connection;
            }
        }

        #endregion
    }
}
