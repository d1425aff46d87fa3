/*
 * Registers the EF6 providers in code (there is no app.config): System.Data.SQLite for SQLite files
 * and Npgsql for PostgreSQL servers. EF6 finds this class because it is the only DbConfiguration in
 * the assembly that holds ISiManContext. The resolver maps each connection type to its factory,
 * because the System.Data.SQLite build in use does not hand its factory to EF6 itself.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using Npgsql;

namespace iSiMAN5.Data
{
    public class ISiManDbConfiguration : DbConfiguration
    {
        public ISiManDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetProviderFactoryResolver(new FactoryResolver());
        }

        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                switch (connection)
                {
                    case SQLiteConnection _: return SQLiteFactory.Instance;
                    case NpgsqlConnection _: return NpgsqlFactory.Instance;
                    case EntityConnection _: return EntityProviderFactory.Instance;
                    default: return DbProviderFactories.GetFactory(connection);
                }
            }
        }
    }
}
