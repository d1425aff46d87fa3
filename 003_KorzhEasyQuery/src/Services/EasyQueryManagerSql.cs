/*
 * Runs user-built queries against a relational database. Each fetch applies the current chunk's
 * offset and limit to the SQL builder, builds the statement, optionally runs its count form first,
 * then runs the main SQL and wraps the open reader in a result set. One connection is taken lazily
 * from the configured resolver, kept for the manager's lifetime, reopened when it is not open, and
 * disposed with the manager. SQL formats are read from the options once, at construction, and
 * copied into the builder on every build. The options' command tuner is applied to every command
 * before it runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using System.IO;

using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using EasyData;
using EasyData.Aggregation;
using EasyData.Export;

using Korzh.EasyQuery.Db;
using Microsoft.Extensions.Logging;

namespace Korzh.EasyQuery.Services
{
    /// <summary>
    /// Manager specialised for SQL: model, query and builder are the Db/Sql variants, so the typed
    /// Model, Query and SqlQueryBuilder properties below cast the base instances.
    /// </summary>
    public class EasyQueryManagerSql : EasyQueryManager
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Lazily filled by the ConnectionResolver getter unless a subclass or caller assigns its
        /// own resolver first.
        /// </summary>
        private Func<DbConnection> _connectionResolver;

        private bool _disposed;

        /// <summary>
        /// Taken from the options at construction; PrepareDbCommand passes every command to it,
        /// both data and count commands.
        /// </summary>
        protected Action<DbCommand> DbCommandTuner { get; private set; }

        public EasyQueryManagerSql() : this(new EasyQueryOptions(), new EmptyServiceProvider())
        {
        }

        public EasyQueryManagerSql(EasyQueryOptions options) : this(options, new EmptyServiceProvider())
        {
        }

        public EasyQueryManagerSql(EasyQueryOptions options, IServiceProvider services) : base(options, services)
        {
            // GetSqlFormats caches its result in the options, so managers built from the same
            // options object get the same SqlFormats instance.
            Formats = options.GetSqlFormats(Services) ?? new SqlFormats();
            DbCommandTuner = options.DbCommandTuner;
            // The value-list resolver gets the GetConnection method itself, so it shares this
            // manager's cached connection rather than opening its own.
            AddValueListResolver(new SqlValueListResolver(GetConnection));
            // The logger is optional: with no ILoggerFactory registered, _logger stays null and
            // every log call below is skipped through the null-conditional operator.
            var loggerFactory = (ILoggerFactory)Services.GetService(typeof(ILoggerFactory));
            _logger = loggerFactory?.CreateLogger<EasyQueryManagerSql>();
        }

        protected override DataModel CreateModelCore(string modelId = null)
        {
            return new DbModel() { Id = modelId };
        }

        public new DbModel Model
        {
            get { return (DbModel)base.Model; }
        }

        public new DbQuery Query
        {
            get { return (DbQuery)base.Query; }
        }

        public SqlQueryBuilder SqlQueryBuilder => QueryBuilder as SqlQueryBuilder;

        public SqlFormats Formats { get; private set; }

        protected override Query CreateQueryCore()
        {
            return new DbQuery(Model);
        }

        public override IQueryStatement BuildQuery(QueryBuilderOptions options = null)
        {
            // Each call rebuilds the statement from the current query state and returns
            // QueryStatement.Empty when Build reports failure.
            _logger?.LogInformation($"Building query '{Query.Id}'...");

            var builder = QueryBuilder;

            // Formats are copied into the builder's own formats object on every build, so
            // ReadClientOptions changes made to the builder's formats can be overwritten here.
            if (Formats != null && SqlQueryBuilder != null)
            {
                SqlQueryBuilder.Formats.CopyFrom(Formats);
            }

            if (options != null)
                builder.Options = options;

            // These two flags are set on the builder's final Options object, so they also apply
            // when a caller passes its own options.
            builder.Options.UseTimezoneOffset = Options.UseTimezoneOffset;
            builder.Options.UseParams = Options.BuildWithParameters;

            // Runs after the options are settled, so a subclass override of TuneBuilder sees the
            // final options.
            TuneBuilder(builder);

            if (builder.Build())
                return builder.Result;
            return QueryStatement.Empty;
        }

        protected override async Task<IEqResultSet> FetchDataCoreAsync(CancellationToken ct)
        {
            // Offset and limit go onto the builder options before BuildQuery, so the generated SQL
            // pages the data; for example, offset 40 and limit 20 fetch rows 41 to 60.
            if (Chunk.IsActive)
            {
                QueryBuilder.Options.Offset = Chunk.Offset;
                QueryBuilder.Options.Limit = Chunk.Limit;
            }

            var statement = BuildQuery();
            // An empty statement text means nothing was built; the result is then an empty set
            // with zeroed meta, and no command is run.
            if (!string.IsNullOrEmpty(statement.Statement))
            {
                return await GetResultSetAsync(statement as ISqlStatement, null, ct);
            }
            return GetEmptyResultSet();
        }

        #region Connection Management

        /// <summary>
        /// The cached connection shared by every command this manager creates; it is set once and
        /// released only in Dispose.
        /// </summary>
        private DbConnection _connection { get; set; }

        protected virtual Func<DbConnection> ConnectionResolver
        {
            get
            {
                if (_connectionResolver == null)
                {
                    _connectionResolver = () =>
                    {
                        // The options resolver may return any object; anything that is not a
                        // DbConnection becomes null here, and GetConnection then throws.
                        var connectionAsObj = Options.ConnectionResolver?.Invoke(this);
                        return connectionAsObj as DbConnection;
                    };
                }
                return _connectionResolver;
            }
            set { _connectionResolver = value; }
        }

        /// <summary>
        /// Returns the cached connection, opening it first whenever its state is not Open, for
        /// example after a broken or closed connection.
        /// </summary>
        public DbConnection GetConnection()
        {
            if (_connection == null)
            {
                _connection = GetConnectionCore();
            }
            if (_connection != null)
            {
                if (_connection.State == ConnectionState.Broken)
                    _connection.Close();
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();

                return _connection;
            }
            else
                throw new EasyQueryManagerException("No connection defined");
        }

        protected virtual DbConnection GetConnectionCore()
        {
            return ConnectionResolver();
        }
        #endregion

        public IEqResultSet GetEmptyResultSet()
        {
            // Zeroes the paging meta so a client does not keep totals from an earlier fetch.
            Meta.TotalRecords = 0;
            Meta.Offset = 0;
            return new EasyResultSet(Query, new ResultSetOptions());
        }

        protected virtual EasyDbResultSet CreateDbResultSet(IDataReader dataReader, ResultSetOptions settings)
        {
            return new EasyDbResultSet(Query, dataReader, settings);
        }

        /// <summary>
        /// Creates ResultSet from result of the query
        /// </summary>
        /// <param name="settings">Result set options; the manager's options are used when null</param>
        public virtual async Task<IEqResultSet> GetResultSetAsync(ISqlStatement statement, ResultSetOptions settings = null, CancellationToken ct = default)
        {
            _logger?.LogInformation($"Getting result set for query '{Query.Id}'...");

            if (!string.IsNullOrEmpty(statement.Statement))
            {
                // Only a concrete SqlStatement carries a row-number alias; this sets it on the
                // manager's shared ResultSetOptions, not on the settings argument.
                if (statement is SqlStatement sqlStmnt)
                {
                    ResultSetOptions.RowNumberColumnName = sqlStmnt.RowNumberAlias;
                }

                Meta.TotalRecords = 0;
                // The count query runs before the data command and calls BuildQuery again, using
                // the same builder options, including the chunk's offset and limit.
                Meta.Offset = Chunk.Offset;

                if (Chunk.NeedTotal)
                {
                    Meta.TotalRecords = await GetRecordCountAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
                }

                var cmd = PrepareDbCommand(statement);

                _logger?.LogDebug("Executing SQL: " + cmd.CommandText);

                // SequentialAccess makes the reader stream columns in order. The reader is not
                // disposed here; it is passed, still open, to CreateDbResultSet.
                var dataReader = await cmd.ExecuteReaderAsync(CommandBehavior.SequentialAccess, ct).ConfigureAwait(continueOnCapturedContext: false);

                // A null settings argument falls back to the manager-wide options, which include
                // the row-number column name set above.
                settings = settings ?? ResultSetOptions;

                return CreateDbResultSet(dataReader, settings);
            }

            return GetEmptyResultSet();
        }

        protected override IDataExportSettings GetDataExportSettings(string format)
        {
            var settings = base.GetDataExportSettings(format);
            var dataColumns = Query.Columns.Where(col => col.IsEnabled).ToList();

            return settings;
        }

        protected override IQueryBuilder CreateQueryBuilderCore()
        {
            return new SqlQueryBuilder(Query);
        }

        protected override void ReadClientOptions(JObject clientOptions)
        {
            base.ReadClientOptions(clientOptions);
            if (clientOptions != null)
            {
                // The "sqlOptions" and "formats" objects from the client go into the builder's
                // extras and formats. The builder's formats are replaced again by the manager's
                // Formats at the next BuildQuery.
                if (clientOptions.TryGetValue("sqlOptions", out var sqlOptionsTok))
                {
                    if (sqlOptionsTok != null)
                    {
                        // The token is turned into a JSON reader, and the first Read moves it onto
                        // the object start, where ReadFromJsonAsync begins reading.
                        var reader = JObject.FromObject(sqlOptionsTok).CreateReader();
                        reader.Read();
                        SqlQueryBuilder?.Extras.ReadFromJsonAsync(reader).Wait();
                    }
                }
                if (clientOptions.TryGetValue("formats", out var formatsTok))
                {
                    if (formatsTok != null)
                    {
                        var reader = JObject.FromObject(formatsTok).CreateReader();
                        reader.Read();
                        SqlQueryBuilder?.Formats.ReadFromJsonAsync(reader).Wait();
                    }
                }
            }
        }

        /// <summary>
        /// Used only by GetRecordCountAsync, which fails early when there is no query or the query
        /// has no model.
        /// </summary>
        private void CheckQuery(Query query)
        {
            if (query == null)
                throw new ArgumentNullException("query");
            if (query.Model == null)
                throw new EasyQueryManagerException($"Query [{query.Id}] does not have a model");
        }

        /// <summary>
        /// Creates the command on the shared connection. useCountCommand picks CountSQL instead of
        /// SQL, and the same parameters are added to either text.
        /// </summary>
        protected virtual DbCommand PrepareDbCommand(ISqlStatement statement, bool useCountCommand = false)
        {
            var command = GetConnection().CreateCommand();
            command.CommandText = useCountCommand ? statement.CountSQL : statement.SQL;

            command.CommandType = CommandType.Text;
            if (statement.Params != null)
            {
                foreach (var param in statement.Params)
                {
                    var dbParam = command.CreateParameter();

                    // Parameter names and DB types come straight from the statement's parameters,
                    // so their ids must match the placeholders in the SQL text.
                    dbParam.ParameterName = param.Id;
                    dbParam.DbType = param.DataType.DataTypeToDbType();
                    dbParam.Value = param.ValueAsObject;
                    command.Parameters.Add(dbParam);
                }
            }
            // Tuning runs last so the tuner sees the final text and parameters and can change
            // either.
            TuneDbCommand(command);
            return command;
        }

        protected virtual void TuneDbCommand(DbCommand command)
        {
            DbCommandTuner?.Invoke(command);
        }

        /// <summary>
        /// Runs query returning the number of retrieved records
        /// </summary>
        public async Task<long> GetRecordCountAsync(CancellationToken ct = default)
        {
            _logger?.LogInformation($"Getting records count for query '{Query.Id}'... ");

            CheckQuery(Query);

            // A count only runs for a SqlStatement with non-empty CountSQL; any other statement
            // yields 0 without touching the database.
            if (BuildQuery() is SqlStatement statement && !string.IsNullOrEmpty(statement.CountSQL))
            {
                var command = PrepareDbCommand(statement, true);

                _logger?.LogDebug("Executing SQL: " + command.CommandText);

                using (var dataReader = await command.ExecuteReaderAsync(ct).ConfigureAwait(continueOnCapturedContext: false))
                {
                    if (dataReader.Read())
                    {
                        // The count column is read as Int64 when the provider reports long,
                        // otherwise as Int32 and widened. A first row with no value makes the
                        // result 0.
                        return dataReader.GetFieldType(0) == typeof(long) ? dataReader.GetInt64(0) : dataReader.GetInt32(0);
                    }
                    return 0L;
                }
            }
            return 0;
        }

        /// <summary>
        /// Exports full dataset to document of specified format
        /// </summary>
        public override async Task ExportResultSetAsync(IEqResultSet data, string format, Stream stream, CancellationToken ct = default)
        {
            _logger?.LogInformation($"Exporting result set for query '{Query.Id}'...");

            // Exporters are looked up by format type, for example a format string such as "csv";
            // an unknown format throws before any settings are built.
            var exporter = GetExporterByFormatType(format);
            if (exporter == null)
                throw new EasyQueryManagerException("Can't find exporter for format type: " + format);

            var settings = GetDataExportSettings(format);
            settings.Title = Query.Name;
            settings.Description = Query.Description;

            // The query's aggregation is copied only when it has data, so an empty aggregation
            // never reaches the exporter.
            if (Query.Aggregation != null && Query.Aggregation.HasAggregationData)
            {
                settings.Aggregation = Query.Aggregation;
            }

            // running all tuners

            var exportTuners = GetDataExportTuners();

            // Tuners run in registration order, and the first one that returns false stops the
            // rest from running.
            foreach (var tuner in exportTuners)
            {
                if (!tuner.Tune(this, format, settings))
                    break;
            }

            // Checked again after the tuners because a tuner may have set, replaced or cleared the
            // aggregation.
            if (settings.Aggregation != null && settings.Aggregation.HasAggregationData)
            {
                _logger?.LogInformation("Processing export aggregation...");

                var aggrContainer = GetExportAggrContainer(data.Cols, settings);

                // Every row passes through the aggregate container before it is written, and the
                // container can write extra rows, such as group totals, through writeExtraRow.
                settings.BeforeRowAdded = (row, writeExtraRow, cancellationToken) => aggrContainer.ProcessRowAsync(row, writeExtraRow, cancellationToken);
            }

            _logger?.LogInformation($"Exporting to '{exporter.GetContentType()}'...");

            await exporter.ExportAsync(data, stream, settings, ct).ConfigureAwait(continueOnCapturedContext: false);
        }

        protected virtual IAggregatesContainerBuilder GetAggregatesContainerBuilder(IReadOnlyList<EasyDataCol> dataCols, AggregationSettings aggrSettings)
        {
            return new AggregatesContainerBuilder(this, dataCols, aggrSettings);
        }

        protected virtual ExportAggrContainer GetExportAggrContainer(IReadOnlyList<EasyDataCol> dataCols, IDataExportSettings settings)
        {
            return new ExportAggrContainer(Query, dataCols, settings);
        }

        /// <summary>
        /// Guarded by _disposed so a second call does nothing; the cached connection is disposed
        /// only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _connection?.Dispose();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Registers a DbGate type with DbGate.Register.
        /// </summary>
        public static void RegisterDbGate<TDbGate>() where TDbGate : DbGate
        {
            DbGate.Register(typeof(TDbGate));
        }
    }
}
