/*
 * Connects the data layer to one PostgreSQL server and database, described by host, port, user,
 * protected password and database name. Init first checks that the server is reachable through the
 * default database. It then either creates the database or opens it, and opening checks the schema
 * and the stored version before the instance counts as initialized. Every context and connection
 * is built fresh from the same properties through GetConnection, and the password is decrypted on
 * each use. The two static tables feed GetProjectCondition and GetLevelCondition, which return SQL
 * expressions that find the project or level a row belongs to.
 */
using EntityFramework.DynamicFilters;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CalroNia.Wpf.Security;
using CalroNia.Wpf.Tools;
using System.Xml.Serialization;

namespace iSiMAN5.Data.Databases
{
    /// <summary>
    /// Represents PostgreSQL database.
    /// </summary>
    public class PostgreSQL : IDatabase, IEquatable<IDatabase>
    {
        // some projects are not defind by the Guid column
		private static readonly Dictionary<string, string> _specialProjectGuidColumn = new Dictionary<string, string>()
        {
            { "D_InventoryItemGroupSpecies", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemGroupSpecies\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_Project", "Guid" },
            { "D_InventoryItemHistory", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemHistory\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_ProjectSettings", "Guid" },
            { "D_InventoryItemNote", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemNote\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_Level", "(SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE \"D_Level\".\"LevelSettingsGuid\"=\"D_LevelSettings\".\"Guid\")" },
            { "D_LevelSettings", "ProjectSettingsGuid" },
            { "D_TreePathogen", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_TreePathogen\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_UdfOption", "(SELECT \"Guid\" FROM \"D_ProjectSettings\" WHERE (SELECT \"ProjectSettingsGuid\" FROM \"D_UdfSettings\" WHERE \"D_UdfSettings\".\"Guid\"=\"D_UdfOption\".\"UdfSettingsGuid\")=\"Guid\" AND \"Guid\" IS NOT NULL UNION SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE (SELECT \"LevelSettingsGuid\" FROM \"D_UdfSettings\" WHERE \"D_UdfSettings\".\"Guid\"=\"D_UdfOption\".\"UdfSettingsGuid\")=\"Guid\" AND \"ProjectSettingsGuid\" IS NOT NULL)" },
            { "D_UdfData", "(SELECT \"Guid\" FROM \"D_ProjectSettings\" WHERE (SELECT \"ProjectSettingsGuid\" FROM \"D_UdfSettings\" WHERE \"D_UdfSettings\".\"Guid\"=\"D_UdfData\".\"UdfSettingsGuid\")=\"D_ProjectSettings\".\"Guid\" AND \"Guid\" IS NOT NULL UNION SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE (SELECT \"LevelSettingsGuid\" FROM \"D_UdfSettings\" WHERE \"D_UdfSettings\".\"Guid\"=\"D_UdfData\".\"UdfSettingsGuid\")=\"D_LevelSettings\".\"Guid\" AND \"ProjectSettingsGuid\" IS NOT NULL)" },
            { "D_UdfSettings", "(SELECT \"Guid\" FROM \"D_ProjectSettings\" WHERE \"D_UdfSettings\".\"ProjectSettingsGuid\"=\"Guid\" AND \"Guid\" IS NOT NULL UNION SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE \"D_UdfSettings\".\"LevelSettingsGuid\"=\"Guid\" AND \"ProjectSettingsGuid\" IS NOT NULL)" },
            { "D_Work", "(SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_Work\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_Attachment", "(SELECT \"ProjectGuid\" FROM \"D_Attachment\" as \"D_Attachment2\" WHERE \"D_Attachment\".\"Guid\"=\"D_Attachment2\".\"Guid\" AND \"ProjectGuid\" IS NOT NULL UNION SELECT \"ProjectSettingsGuid\" FROM \"D_LevelSettings\" WHERE (SELECT \"LevelSettingsGuid\" FROM \"D_Level\" WHERE \"D_Level\".\"Guid\"=\"D_Attachment\".\"LevelGuid\")=\"D_LevelSettings\".\"Guid\" AND \"ProjectSettingsGuid\" IS NOT NULL UNION SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItem\".\"Guid\"=\"D_Attachment\".\"InventoryItemGuid\" AND \"ProjectGuid\" IS NOT NULL UNION SELECT \"ProjectGuid\" FROM \"D_InventoryItem\" WHERE (SELECT \"InventoryItemGuid\" FROM \"D_Work\" WHERE \"D_Work\".\"Guid\"=\"D_Attachment\".\"WorkGuid\")=\"D_InventoryItem\".\"Guid\" AND \"ProjectGuid\" IS NOT NULL UNION SELECT \"ProjectGuid\" FROM \"D_WorkOrder\" WHERE \"D_WorkOrder\".\"Guid\"=\"D_Attachment\".\"WorkOrderGuid\" AND \"ProjectGuid\" IS NOT NULL)" },
            { "I_Version", null }
		};

        // same as above for the level
		private static readonly Dictionary<string, string> _levelGuidColumn = new Dictionary<string, string>()
        {
            { "D_Level", "Guid" },
            { "D_InventoryItem", "LevelGuid" },
            { "D_InventoryItemHistory", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemHistory\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_InventoryItemGroupSpecies", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemGroupSpecies\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_TreePathogen", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_TreePathogen\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_Work", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_Work\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_InventoryItemNote", "(SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_InventoryItemNote\".\"InventoryItemGuid\"=\"Guid\")" },
            { "D_UdfData", "(SELECT \"LevelGuid\" FROM \"D_UdfData\" as \"D_UdfData2\" WHERE \"D_UdfData\".\"Guid\"=\"D_UdfData2\".\"Guid\" AND \"LevelGuid\" IS NOT NULL UNION SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_UdfData\".\"InventoryItemGuid\"=\"Guid\" AND \"LevelGuid\" IS NOT NULL)" },
            { "D_Attachment", "(SELECT \"LevelGuid\" FROM \"D_Attachment\" as \"D_Attachment2\" WHERE \"D_Attachment\".\"Guid\"=\"D_Attachment2\".\"Guid\" AND \"LevelGuid\" IS NOT NULL UNION SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE \"D_Attachment\".\"InventoryItemGuid\"=\"Guid\" AND \"LevelGuid\" IS NOT NULL UNION SELECT \"LevelGuid\" FROM \"D_InventoryItem\" WHERE (SELECT \"InventoryItemGuid\" FROM \"D_Work\" WHERE \"D_Work\".\"Guid\"=\"D_Attachment\".\"WorkGuid\")=\"D_InventoryItem\".\"Guid\" AND \"LevelGuid\" IS NOT NULL)" }
		};

		/// <summary>
		/// Holds a value indicating whether the object should be created if does not exists.
		/// </summary>
		private readonly bool _createIfNotExists;

        /// <summary>
        /// The default database name of the PostgreSQL.
        /// </summary>
        private const string DEFAULT_DB_NAME = "postgres";

        /// <summary>
        /// Stores application log.
        /// </summary>
        private readonly log4net.ILog _log;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PostgreSQL"/> class.
		/// </summary>
		public PostgreSQL()
        {
            // The logger is keyed by the runtime type, so a subclass logs under its own name; the
            // other constructor chains here so that both get a logger.
            _log = log4net.LogManager.GetLogger(GetType());
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="PostgreSQL"/> class.
		/// </summary>
		public PostgreSQL(string host, int port, string user, string password, string databaseName = DEFAULT_DB_NAME, bool createIfNotExists = false) : this()
        {
			// The password is expected in its protected form, because every read goes through
			// OpenPassword, which unprotects it for the current Windows user.
			Host = host;
			Port = port;
			User = user;
			Password = password;
            DatabaseName = databaseName;
			// Only this constructor can set the flag, so an instance built with the parameterless
			// constructor never creates a missing database; Init then throws "not found".
			_createIfNotExists = createIfNotExists;
        }

		#endregion

		#region Properties

		/// <summary>
		/// Gets list of projects created by the same database version as the database.
		/// </summary>
		public List<string> Projects { get; set; } = new List<string>();

		/// <summary>
		/// Gets or sets the host.
		/// </summary>
		public string Host { get; set; }

		/// <summary>
		/// Gets or sets the port.
		/// </summary>
		public int Port { get; set; }

		/// <summary>
		/// Gets or sets the user.
		/// </summary>
		public string User { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the database name.
		/// </summary>
		public string DatabaseName { get; set; }

        /// <summary>
        /// Fixed for this class and passed to the repository's UpdateDatabase so that it can choose
        /// the PostgreSQL upgrade path.
        /// </summary>
        public DatabaseType Type => DatabaseType.PostgreSQL;

        /// <summary>
        /// Decrypted with DPAPI in the CurrentUser scope on every access, so a Password protected
        /// by another Windows user or machine fails here. It is used both for connecting and for
        /// comparing in Equals.
        /// </summary>
        private string OpenPassword => DataProtection.Unprotect(Password, null, DataProtectionScope.CurrentUser);

        /// <summary>
        /// Gets or sets date time when the database was last opened.
        /// </summary>
        public DateTime? LastOpened { get; set; }

        #endregion

        #region Implementation of IDatabase

        /// <summary>
        /// Gets description of the database.
        /// </summary>
        [XmlIgnore]
        public string Description => DatabaseName + " @ " + Host + ":" + Port;

		/// <summary>
		/// Gets value indicating whether the database is initialized.
		/// </summary>
		[XmlIgnore]
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Gets instance of the Queries class for this storage.
		/// </summary>
		public QueriesBase Queries
        {
            get
            {
                // Created on first access and then reused for the lifetime of this instance.
                if (_queries == null)
                {
                    _queries = new PostgreSQLQueries(this);
                }

                return _queries;
            }
        }
        private PostgreSQLQueries _queries;

        /// <summary>
        /// Represents multimedia storage for this database.
        /// </summary>
        public MultimediaStorage Multimedia
        {
            get
            {
                if (_multimediaStorage == null)
                {
                    // The storage gets this instance and is initialized by Init only after the
                    // database has been opened or created.
                    _multimediaStorage = new MultimediaStorage(this);
                }

                return _multimediaStorage;
            }
        }
        private MultimediaStorage _multimediaStorage;

        /// <summary>
        /// Determines whether the other database points to the same PostgreSQL database.
        /// </summary>
        public bool Equals(IDatabase other)
        {
            var db = other as PostgreSQL;
            // Passwords are compared after decryption, so two instances whose protected blobs
            // differ but hold the same password are equal. Any non-PostgreSQL database is never
            // equal.
            return db != null && Host == db.Host && Port == db.Port && User == db.User && OpenPassword == db.OpenPassword && DatabaseName == db.DatabaseName;
        }

        /// <summary>
        /// Creates new instance of the repository.
        /// </summary>
        /// <returns>Instance of the repository.</returns>
        public IRepository GetRepository()
        {
            // A repository is only handed out after Init has succeeded; Open uses CreateRepository
            // directly because it runs before this flag is set.
            if (!IsInitialized)
            {
                throw new ISiManDataException(LocalizationHelper.Localize("Messages.DatabaseNotInitialized", "Database was not initialized yet."));
            }

            return CreateRepository();
        }

        public async Task Init(IProgress<ProgressState> progress = null)
        {
            // A second call on an initialized instance skips connecting, opening and multimedia
            // setup and only refreshes LastOpened.
            if (!IsInitialized)
            {
				// Test the connection.
				if (progress != null)
				{
                    progress.Report(new ProgressState(LocalizationHelper.Localize("Messages.DatabaseConnecting", "Connecting to the database")));
				}

				// Run against the default database first, so an unreachable server or a bad login
				// is reported as a connection failure rather than as a missing database.
				await TestConnection();

                // DatabaseExists logs any error and returns false, so a database that exists but
                // cannot be reached is treated as missing: it is created if allowed, and otherwise
                // reported as not found.
                var databaseExists = await DatabaseExists();
                if (!databaseExists && _createIfNotExists)
                {
                    // Create ends by calling Open, so a new database goes through the same schema
                    // and version checks as an existing one.
                    await Task.Run(async () =>
                    {
                        await Create(progress);
                    });
                }
                else if (databaseExists)
                {
                    await Task.Run(async () => 
                    {
                        await Open(progress); 
                    });
                }
                else
                {
                    throw new ISiManDataException(LocalizationHelper.Localize("Messages.DatabaseNotFound", "Database {0} was not found.", DatabaseName));
                }

                // Set before the multimedia storage is initialized, so an exception from
                // Multimedia.Init leaves the instance marked initialized.
                IsInitialized = true;
                await Multimedia.Init();
            }

            // Updated on every successful call, including calls that found the instance already
            // initialized.
            LastOpened = DateTime.Now;
        }

        /// <summary>
        /// Returns an empty list on any failure, including a failed connection test, so callers
        /// cannot tell "no databases" from "no connection".
        /// </summary>
        public async Task<List<string>> GetDatabases()
        {
            try
            {
                await TestConnection();

                // Connects to the default database, so the listing works even when the configured
                // database does not exist.
                using (var ctx = GetContext(true))
                {
                    return await Task.Run(() =>
                    {
                        // Template databases are excluded and the names come back sorted
                        // alphabetically; the query is awaited inside the using block, so the
                        // context is disposed only after the list is read.
                        return ctx.Database.SqlQuery<string>("SELECT datname FROM pg_database WHERE datistemplate = false ORDER BY datname").ToListAsync();
                    });
                }
            }
            catch (Exception)
            {
                // ignore
            }

            return new List<string>();
        }

        public IContext GetContext()
        {
            return GetContext(false);
        }

        public async Task<long> GetSize()
        {
            using (var ctx = GetContext())
            {
                // The name is sent as a parameter and cast to PostgreSQL's name type for
                // pg_database_size; a null DatabaseName is sent as DBNull.
                return await ctx.Database.SqlQuery<long>("SELECT pg_database_size(CAST(@dbName AS name))", new NpgsqlParameter("dbName", (object)DatabaseName ?? DBNull.Value)).SingleOrDefaultAsync();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns sql fragment, which is used to resolve table's project.
        /// </summary>
        /// <param name="tableName">Name of the table without the enclosing double quotes.</param>
        /// <returns>Sql fragment enclosed with brackets w/o enclosing double quotes.</returns>
        public string GetProjectCondition(string tableName)
        {
			// Unlisted tables fall through to the default column, and so does a table mapped to
			// null, such as I_Version, which yields "I_Version"."ProjectGuid". A null table name
			// yields "".""ProjectGuid"" in quoted form, because concatenating null adds nothing.
			if (!string.IsNullOrEmpty(tableName) && _specialProjectGuidColumn.ContainsKey(tableName))
			{
				var condition = _specialProjectGuidColumn[tableName];
				if (!string.IsNullOrEmpty(condition))
				{
					// A mapped value that does not start with "(" is a bare column, so it is
					// qualified. For example, D_LevelSettings becomes
					// "D_LevelSettings"."ProjectSettingsGuid".
					if (!condition.StartsWith("("))
					{
						condition = "\"" + tableName + "\".\"" + condition + "\"";
					}

					// Subquery values are returned unchanged. They refer to the outer table by its
					// own name, for example "D_Work"."InventoryItemGuid", so the enclosing query
					// must use the table under that name and not under an alias.
					return condition;
				}
			}

			// Example: D_InventoryItem is not mapped, so the result is
			// "D_InventoryItem"."ProjectGuid".
			return "\"" + tableName + "\".\"ProjectGuid\"";
		}

		/// <summary>
		/// Returns sql fragment, which is used to resolve table's level.
		/// </summary>
		/// <param name="tableName">Name of the table without the enclosing double quotes.</param>
		/// <returns>Sql fragment enclosed with brackets w/o enclosing double quotes.</returns>
		public string GetLevelCondition(string tableName)
        {
			// Unlike the project lookup, this one has no default column: only tables listed in
			// _levelGuidColumn yield a fragment.
			if (!string.IsNullOrEmpty(tableName) && _levelGuidColumn.ContainsKey(tableName))
			{
				var condition = _levelGuidColumn[tableName];
				if (!string.IsNullOrEmpty(condition))
				{
					if (!condition.StartsWith("("))
					{
						// For example, D_InventoryItem maps to LevelGuid and becomes
						// "D_InventoryItem"."LevelGuid"; D_Level becomes "D_Level"."Guid".
						condition = "\"" + tableName + "\".\"" + condition + "\"";
					}

					return condition;
				}
			}

			// Callers get null for any table that is not listed, and also for a null or empty
			// name, so they must check for null before putting the result into SQL.
			return null;
		}

        /// <summary>
        /// Tests operation for copy path of the database to the clipboard. (not supported for PostgreSQL)
        /// </summary>
        public void CopyPath()
        {
            // File-based operations have no meaning for a server database, so this and the methods
            // below always throw InvalidOperationException.
            throw new InvalidOperationException("This operation is not supported for Postgre SQL database");
        }

        /// <summary>
        /// Tests operation for copy directory path to the clipboard. (not supported for PostgreSQL)
        /// </summary>
        public void CopyDirectoryPath()
        {
            throw new InvalidOperationException("This operation is not supported for Postgre SQL database");
        }

        /// <summary>
        /// Tests operation for copy database file to the clipboard. (not supported for PostgreSQL)
        /// </summary>
        public void CopyDatabase()
        {
            throw new InvalidOperationException("This operation is not supported for Postgre SQL database");
        }

        /// <summary>
        /// Tests operation for open database in file explorer. (not supported for PostgreSQL)
        /// </summary>
        public void BrowseDatabase()
        {

            throw new InvalidOperationException("This operation is not supported for Postgre SQL database");
        }

        /// <summary>
        /// Always throws and never returns a backup path.
        /// </summary>
        public string BackupDatabase(string path)
        {
            throw new InvalidOperationException("This operation is not supported for Postgre SQL database");
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Creates new instance of the repository without any pre- or post-script/script and multimedia initializations.
        /// </summary>
        private IRepository CreateRepository()
        {
            // Skips the IsInitialized check in GetRepository so that Open can read and upgrade the
            // version table while Init is still running. Each repository gets its own new context.
            return new EFRepository(this, GetContext(false));
        }

        /// <summary>
        /// Determines whether the database specified in the connection string exists.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> DatabaseExists()
        {
            // Connects with the configured database name, so any failure (wrong name, missing
            // rights, network) is logged and reported as false instead of being thrown.
            try
            {
                using (var ctx = GetContext())
                {
                    return await Task.Run(() =>
                    {
                        return ctx.Database.Exists();
                    });
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the schema specified in the connection string exists.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SchemaExists()
        {
            try
            {
                using (var ctx = GetContext())
                {
                    // True only when exactly one schema named isiman exists; a missing schema or a
                    // query error both lead Open to reject the database as not an iSiMan 5
                    // database.
                    if ((await ctx.Database.SqlQuery<long>("SELECT COUNT(schema_name) FROM information_schema.schemata WHERE schema_name = 'isiman'").FirstOrDefaultAsync()) == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return false;
        }

		/// <summary>
		/// Tests the connection to the database given in the connection string.
		/// </summary>
		private async Task TestConnection()
        {
            try
            {
				// Targets the default postgres database so that server reachability and
				// credentials are checked whether or not the target database exists yet; the
				// connection is only opened and then disposed.
				using (var conn = GetConnection(ignoreDatabase: true))
                {
                    await conn.OpenAsync();
                }
            }
            catch (Exception e)
            {
                // The driver's message is appended under the localized text, and the original
                // exception is kept as the inner exception.
                throw new ISiManDataException(
                    LocalizationHelper.Localize("Messages.DatabaseConnectionFailed", "Failed to connect to the database.") + Environment.NewLine +
                    e.Message, e);
            }
        }

        /// <summary>
        /// Creates new database.
        /// </summary>
        private async Task Create(IProgress<ProgressState> progress)
        {
            // Create database.
            progress?.Report(new ProgressState(LocalizationHelper.Localize("Messages.DatabaseCreating", "Creating database")));

            // The context on the default database is needed because the target database does not
            // exist yet. PostgreSQL refuses CREATE DATABASE inside a transaction block, hence
            // DoNotEnsureTransaction. Embedded double quotes are doubled, so the name my"db
            // becomes "my""db".
            using (var ctx = GetContext(true))
            {
                await ctx.Database.ExecuteSqlCommandAsync(TransactionalBehavior.DoNotEnsureTransaction, $"CREATE DATABASE \"{DatabaseName?.Replace("\"", "\"\"")}\";");
            }

			// A second context, now on the new database, runs the schema script from resources and
			// then seeds the initial data before Open validates the result.
			using (var ctx = GetContext(false))
            {
                // Create schema.
                await ctx.Database.ExecuteSqlCommandAsync(Properties.Resources.pgsql);

                // Init database data.
                await ctx.InitNewDatabase(this);
            }

            // Open database
            await Open(progress);
        }

        /// <summary>
        /// Opens an existing database.
        /// </summary>
        private async Task Open(IProgress<ProgressState> progress)
        {
            progress?.Report(new ProgressState(LocalizationHelper.Localize("Messages.DatabaseOpening", "Opening database")));

			// Checked before any repository access, so a database without the isiman schema fails
			// with a clear message instead of an Entity Framework query error.
			if (!(await SchemaExists()))
            {
                throw new ISiManDataException(LocalizationHelper.Localize("Messages.NotIsimanDatabase", "Could not open the database: '{0}' is not iSiMan 5 database.", DatabaseName));
            }

            try
			{
				using (var repo = CreateRepository())
				{
					// Update database to current version if needed.
					var version = (await repo.FindAllAsync<DbVersion>(null, x => x.OrderByDescending(y => y.Date), null, 1)).FirstOrDefault();
					// Only the newest DbVersion row by Date is read (take 1). If the table has no
					// rows, the database is rejected as missing its version.
					if (version != null)
					{
						// Older versions are upgraded in place through the repository. A newer
						// version is refused because this program cannot read it. An equal version
						// needs no action.
						if (version.Version < Configuration.DB_VERSION)
						{
							try
							{
								await repo.UpdateDatabase(Type, version, progress);
							}
							catch (Exception e)
							{
								throw new ISiManDataException(LocalizationHelper.Localize("Messages.DatabaseUpdateFailed", "Database update process has failed.") + Environment.NewLine +
									e.Message, e);
							}
						}
						else if (version.Version > Configuration.DB_VERSION)
						{
							throw new ISiManDataException(LocalizationHelper.Localize("Messages.OldProgramVersion",
								"You are using old version of the program which is not able to open this newer database."));
						}
					}
					else
					{
						throw new ISiManDataException(LocalizationHelper.Localize("Messages.DatabaseVersionMissing",
							"Database version is missing."));
					}
				}
			}
			catch (Exception e)
			{
                // Every exception from the block, including the localized ones thrown above, is
                // wrapped once more, so the user sees "Could not open the database 'x'." followed
                // by the inner message, such as the old-program-version text.
                throw new ISiManDataException(LocalizationHelper.Localize("Messages.CouldNotOpenDatabase", "Could not open the database '{0}'.", DatabaseName) + Environment.NewLine +
                    e.Message, e);
			}
		}

        /// <summary>
        /// Gets DbConnection instance.
        /// </summary>
        /// <param name="ignoreDatabase">When true, ignores the database and uses default
        /// PostgreSQL database. (PostgreSQL specific, ignored for other databases)</param>
        /// <returns></returns>
        private DbConnection GetConnection(bool ignoreDatabase = false)
        {
            // Rebuilt on every call from the current properties, so changes to Host, Port, User,
            // Password or DatabaseName take effect on the next context or connection.
            var builder = new NpgsqlConnectionStringBuilder()
            {
                Host = Host,
                Port = Port,
                Username = User,
                Password = OpenPassword,
            };

            // Only TestConnection, Create and GetDatabases ask for the default database; every
            // other caller uses DatabaseName.
            if (ignoreDatabase)
            {
                // Use Default database.
                builder.Database = DEFAULT_DB_NAME;
            }
            else
            {
                builder.Database = DatabaseName;
            }

            // Enable automatic statement preparation.
            builder.MaxAutoPrepare = 30;

            // Setting the auto prepare min usages.
            builder.AutoPrepareMinUsages = 3;

            // Increasing Read Buffer Size.
            builder.ReadBufferSize = 20000;

            // Increasing Write Buffer Size.
            builder.WriteBufferSize = 20000;


            // Returned unopened; callers either open it themselves, as TestConnection does, or
            // leave that to the Entity Framework context built on it.
            var conn = new NpgsqlConnection();
            conn.ConnectionString = builder.ToString();
            return conn;
        }

        /// <summary>
        /// The flag only picks the database the connection points to; Create uses true to reach the
        /// server before its own database exists.
        /// </summary>
        internal ISiManContext GetContext(bool ignoreDatabase)
        {
            var conn = GetConnection(ignoreDatabase);
            return new ISiManContext(conn);
        }

        #endregion
    }
}
