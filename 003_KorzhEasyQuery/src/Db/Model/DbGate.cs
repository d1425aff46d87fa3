/*
 * Reading a database's schema: a DbGate lists the tables, foreign-key links and fields of the
 * database behind a connection. Gates for particular databases are registered by type; the model
 * loader over a connection picks the registered gate that supports it and builds the model from
 * what the gate reads.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EasyData;
using EasyData.Services;

namespace Korzh.EasyQuery.Db
{
    public class DbTableInfo
    {
        public string DBName { get; set; } = "";
        public string SchemaName { get; set; } = "";
        public string Name { get; set; }
        public override string ToString() => string.IsNullOrEmpty(SchemaName) ? Name : SchemaName + "." + Name;
    }

    public class DbLinkInfo
    {
        public string Table1Name { get; set; }
        public string Field1Name { get; set; }
        public string Table2Name { get; set; }
        public string Field2Name { get; set; }
    }

    public class DbFieldInfo
    {
        public string Name { get; set; }
        public DataType FieldType { get; set; }
        public long Size { get; set; }
        public bool IsKey { get; set; }
        public bool IsNullable { get; set; } = true;
    }

    public class DbTableInfoList : List<DbTableInfo> { }
    public class DbLinkInfoList : List<DbLinkInfo> { }
    public class DbFieldInfoList : List<DbFieldInfo> { }

    public abstract class DbGate
    {
        private static readonly List<Type> _gateTypes = new List<Type>();

        /// <summary>Registers a gate type (a DbGate with a parameterless constructor).</summary>
        public static void Register(Type gateType)
        {
            if (!typeof(DbGate).IsAssignableFrom(gateType))
                throw new ArgumentException($"{gateType} is not a DbGate");
            lock (_gateTypes) {
                if (!_gateTypes.Contains(gateType)) _gateTypes.Add(gateType);
            }
        }

        /// <summary>A registered gate that supports the connection, connected to it; null when none does.</summary>
        public static DbGate Create(DbConnection connection)
        {
            lock (_gateTypes) {
                foreach (var type in _gateTypes) {
                    var gate = (DbGate)Activator.CreateInstance(type);
                    if (gate.Supports(connection)) {
                        gate.Connection = connection;
                        return gate;
                    }
                }
            }
            return null;
        }

        public DbConnection Connection { get; set; }

        public abstract bool Supports(DbConnection connection);
        public abstract FormatType GetFormatType();
        public abstract DbTableInfoList GetTables(string dbName, string schemaName);
        public abstract DbLinkInfoList GetLinks(string dbName, string schemaName);
        public abstract DbFieldInfoList GetFields(string dbName, string schemaName, string tableName);
    }

    public class DbConnectionModelLoaderOptions
    {
        /// <summary>Schemas to read; none means the connection's default.</summary>
        public List<string> Schemas { get; } = new List<string>();
        public List<Func<DbTableInfo, bool>> TableFilters { get; } = new List<Func<DbTableInfo, bool>>();
        public List<Func<DbFieldInfo, bool>> FieldFilters { get; } = new List<Func<DbFieldInfo, bool>>();
        public bool PrettifyNames { get; set; } = true;
        public bool ReplaceToSingularNames { get; set; } = true;
        public bool HideKeyFields { get; set; } = true;
        public bool SplitTablesOnMultiReference { get; set; } = true;
    }

    /// <summary>Fills a DbModel from the schema of the database behind a connection.</summary>
    public class DbConnectionModelLoader : IModelLoader
    {
        private readonly DbConnection _connection;
        private readonly DbConnectionModelLoaderOptions _options;

        public DbConnectionModelLoader(DbConnection connection, DbConnectionModelLoaderOptions options)
        {
            _connection = connection;
            _options = options ?? new DbConnectionModelLoaderOptions();
        }

        public Task<bool> LoadModelAsync(DataModel model, string modelId, CancellationToken ct = default)
        {
            if (!(model is DbModel dbModel))
                throw new ModelLoaderException("Data model type must be DbModel");
            var gate = DbGate.Create(_connection)
                ?? throw new ModelLoaderException($"No DbGate is registered for {_connection.GetType()}");
            new DbGateModelExtractor(dbModel, gate, _options).Extract();
            dbModel.Id = modelId;
            return Task.FromResult(true);
        }
    }
}
