// Stand-in for the EntityFramework6.Npgsql package (not served here). It registers PostgreSQL with
// EF6 for what needs no SQL generation: the provider manifest (store types for the model), raw SQL
// (Database.SqlQuery / ExecuteSqlCommand run on the Npgsql connection itself) and
// Database.Exists. Writing SQL from EF command trees (LINQ queries, SaveChanges) is not part of
// this stand-in and reports NotSupportedException.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static NpgsqlServices Instance { get; } = new NpgsqlServices();

        protected override string GetDbProviderManifestToken(DbConnection connection) => "PostgreSQL";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => new NpgsqlProviderManifest();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
            => throw new NotSupportedException("The EF6 PostgreSQL stand-in generates no SQL from command trees; use raw SQL.");

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            string database = builder.Database;
            builder.Database = "postgres";
            using (var admin = new NpgsqlConnection(builder.ConnectionString))
            using (var command = new NpgsqlCommand("SELECT COUNT(*) FROM pg_database WHERE datname = @name", admin))
            {
                command.Parameters.AddWithValue("name", database ?? "");
                if (commandTimeout.HasValue) command.CommandTimeout = commandTimeout.Value;
                admin.Open();
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }
    }

    internal class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public NpgsqlProviderManifest()
            : base(System.Xml.XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("Npgsql.NpgsqlProviderManifest.xml")))
        {
        }

        /// <summary>
        /// Only these kinds get a store type in this stub. DateTimeOffset and Time, which the EF6
        /// Npgsql provider maps to timestamptz and interval, reach the NotSupportedException in
        /// GetStoreType.
        /// </summary>
        private static readonly (PrimitiveTypeKind kind, string store)[] Map =
        {
            (PrimitiveTypeKind.Int16, "int2"), (PrimitiveTypeKind.Byte, "int2"), (PrimitiveTypeKind.Int32, "int4"),
            (PrimitiveTypeKind.Int64, "int8"), (PrimitiveTypeKind.Boolean, "bool"), (PrimitiveTypeKind.Single, "float4"),
            (PrimitiveTypeKind.Double, "float8"), (PrimitiveTypeKind.Decimal, "numeric"), (PrimitiveTypeKind.String, "text"),
            (PrimitiveTypeKind.DateTime, "timestamp"), (PrimitiveTypeKind.Binary, "bytea"), (PrimitiveTypeKind.Guid, "uuid"),
        };

        private static TypeUsage Usage(PrimitiveType type, TypeUsage facets)
        {
            switch (type.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String: return TypeUsage.CreateStringTypeUsage(type, true, false);
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(type, false);
                case PrimitiveTypeKind.Decimal:
                    return facets.Facets.TryGetValue("Precision", false, out var p) && p.Value is byte precision
                        && facets.Facets.TryGetValue("Scale", false, out var s) && s.Value is byte scale
                        ? TypeUsage.CreateDecimalTypeUsage(type, precision, scale) : TypeUsage.CreateDecimalTypeUsage(type);
                default: return TypeUsage.CreateDefaultTypeUsage(type);
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var kind = ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
            return Usage(PrimitiveType.GetEdmPrimitiveType(kind), storeType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            foreach (var (k, store) in Map)
                if (k == kind) return Usage(StoreTypeNameToStorePrimitiveType[store], edmType);
            throw new NotSupportedException($"No PostgreSQL store type for {kind}.");
        }

        /// <summary>
        /// The EF6 Npgsql provider returns its store schema definition and mapping from here. This
        /// stub throws for every information type, so anything that asks for them fails.
        /// </summary>
        protected override System.Xml.XmlReader GetDbInformation(string informationType)
            => throw new NotSupportedException($"{informationType} is not part of the EF6 PostgreSQL stand-in.");
    }
}
