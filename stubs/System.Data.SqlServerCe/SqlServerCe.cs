// Stand-in for the SQL Server Compact package (System.Data.SqlServerCe): it is not served here and
// its database engine is native Windows code. Only the members the code calls; every engine
// operation reports that the engine is not available on this platform.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public enum RepairOption
    {
        DeleteCorruptedRows,
        RecoverCorruptedRows,
        RecoverAllPossibleRows,
        RecoverAllOrFail
    }

    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        public void CreateDatabase() => throw NotAvailable();

        public void Repair(string connectionString, RepairOption options) => throw NotAvailable();

        public void Dispose() { }

        internal static PlatformNotSupportedException NotAvailable()
            => new PlatformNotSupportedException("The SQL Server Compact engine is not available on this platform.");
    }

    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() => throw SqlCeEngine.NotAvailable();
    }
}
