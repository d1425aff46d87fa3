/*
 * Extension methods that configure EasyQueryOptions for SQL use. They store a connection factory,
 * a command tuner, a model loader that reads the schema through the manager's connection, and the
 * SQL dialect formats. Known connection types pick a dialect automatically by storing a tuner.
 * GetSqlFormats later resolves, in order, a ready formats object, then the dialect tuner, then a
 * user tuner, and caches the outcome in the options.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Korzh.EasyQuery.Db;

namespace Korzh.EasyQuery.Services
{
    public static class EasyQueryOptionsExtentionsDb
    {

        //-------Db connection -------------------
        #region Connection

        internal static Dictionary<string, FormatType> _connectionFormatType = new Dictionary<string, FormatType>
        {
            ["System.Data.SqlClient.SqlConnection"] = FormatType.MsSqlServer,
            ["Microsoft.Data.SqlClient.SqlConnection"] = FormatType.MsSqlServer,
            ["MySql.Data.MySqlClient.MySqlConnection"] = FormatType.MySql,
            ["MySqlConnector.MySqlConnection"] = FormatType.MySql,
            ["Npgsql.NpgsqlConnection"] = FormatType.PostgreSql,
            ["Oracle.ManagedDataAccess.Client.OracleConnection"] = FormatType.Oracle,
            ["Microsoft.Data.Sqlite.SqliteConnection"] = FormatType.Sqlite
        };

        /// <summary>
        /// The factory creates a new connection for each call; the manager keeps the first one it
        /// gets. With a null connectionString, options.ConnectionString is read when the factory
        /// runs, not when this method is called.
        /// </summary>
        public static void UseDbConnection<T>(this EasyQueryOptions options, string connectionString = null) where T : DbConnection
        {
            options.UseConnection((manager) =>
            {
                // Activator.CreateInstance<T> needs a public parameterless constructor, and T
                // types without one fail here at run time.
                var connection = Activator.CreateInstance<T>();
                connection.ConnectionString = connectionString ?? options.ConnectionString;
                return connection;
            });
            if (_connectionFormatType.TryGetValue(typeof(T).FullName, out var type))
            {
                options.SetSqlFormatsType(type);
            }
        }

        public static void UseDbConnection<T>(this EasyQueryOptions options, Func<EasyQueryManager, T> resolver) where T : DbConnection
        {
            // Setting a dialect replaces any dialect tuner stored earlier, so the last
            // UseDbConnection call decides the formats.
            if (_connectionFormatType.TryGetValue(typeof(T).FullName, out var type))
            {
                options.SetSqlFormatsType(type); 
            }
            options.UseConnection(resolver);
        }


        /// <summary>
        /// Builds a fresh options object and loader each time a model is loaded. The loader gets an
        /// opened connection from the manager, and a non-SQL manager throws.
        /// </summary>
        public static void UseDbConnectionModelLoader(this EasyQueryOptions easyQueryOptions, Action<DbConnectionModelLoaderOptions> configurator = null)
        {
            easyQueryOptions.UseModelLoader((manager) =>
            {
                if (manager is EasyQueryManagerSql sqlManager)
                {
                    var options = new DbConnectionModelLoaderOptions();
                    configurator?.Invoke(options);
                    return new DbConnectionModelLoader(sqlManager.GetConnection(), options);
                }
                throw new EasyQueryManagerException($"Manager must be of type {typeof(EasyQueryManagerSql)}");
            });
        }
        #endregion

        //----- Tuners -------------

        public static void UseDbCommandTuner<T>(this EasyQueryOptions options, Action<T> tuner) where T : DbCommand
        {
            // Replaces any earlier command tuner. A command that is not a T reaches the tuner as
            // null.
            options.DbCommandTuner = (command) => tuner?.Invoke(command as T);
        }


        //------ SqlFormats -------------
        #region Formats
        public static void UseSqlFormats(this EasyQueryOptions options, FormatType formatType, Action<SqlFormats> formatsTuner = null)
        {
            // Stores a finished SqlFormats, which GetSqlFormats returns as-is, so dialect tuners
            // from UseDbConnection and a tuner from the other UseSqlFormats overload are then
            // ignored.
            var formats = new SqlFormats();
            formats.SetDefaultFormats(formatType);

            formatsTuner?.Invoke(formats);

            options.SetSqlFormats(formats);
        }

        public static void UseSqlFormats(this EasyQueryOptions options, Action<SqlFormats> formatsTuner)
        {
            if (formatsTuner == null)
                throw new ArgumentNullException(nameof(formatsTuner));
            // The tuner runs only when formats are first built, after the dialect defaults, so it
            // can override individual dialect settings.
            options._internalData["SqlFormatsTuner"] = formatsTuner;
        }

        internal static void SetSqlFormats(this EasyQueryOptions options, SqlFormats formats)
        {

            options._internalData["SqlFormats"] = formats;
        }

        internal static void SetSqlFormatsType(this EasyQueryOptions options, FormatType formatType)
        {
            Action<SqlFormats, IServiceProvider> callback = (formats, _) => formats.SetDefaultFormats(formatType);
            options.SetSqlFormatsType(callback);
        }

        internal static void SetSqlFormatsType(this EasyQueryOptions options, Action<SqlFormats, IServiceProvider> tuner)
        {
            options._internalData["SqlFormatsDbTypeTuner"] = tuner;
        }

        /// <summary>
        /// Resolution happens once per options object: the first call builds and stores the
        /// formats, and later calls return that same instance, even if tuners change afterwards.
        /// </summary>
        internal static SqlFormats GetSqlFormats(this EasyQueryOptions options, IServiceProvider services)
        {
            if (!options._internalData.TryGetValue("SqlFormats", out var value))
            {
                var formats = new SqlFormats();
                // The order matters: dialect defaults first, then the user tuner. For example, a
                // SQL Server connection with a user tuner gets SQL Server defaults and then the
                // user's changes.
                if (options._internalData.TryGetValue("SqlFormatsDbTypeTuner", out var formatTypeTuner))
                {
                    (formatTypeTuner as Action<SqlFormats, IServiceProvider>)?.Invoke(formats, services);
                }

                if (options._internalData.TryGetValue("SqlFormatsTuner", out var formatTuner))
                {
                    (formatTuner as Action<SqlFormats>)?.Invoke(formats);
                }
                options.SetSqlFormats(formats);
                return formats;
            }
            return (SqlFormats)value;
        }
        #endregion

    }



}
