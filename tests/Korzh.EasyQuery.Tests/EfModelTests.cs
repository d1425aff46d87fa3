/*
 * Builds an EasyQuery DbModel from an Entity Framework 6 DbContext over an in-memory SQLite
 * database. Customer, Order and ShopContext form the EF model, and SqliteConfiguration registers
 * the SQLite provider with EF. One test runs the SQL built from the loaded model against the rows
 * TestModel.OpenDb inserted. The other filters an entity out while loading.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;
using Korzh.EasyQuery.Db;
using Korzh.EasyQuery.EntityFramework;
using Xunit;

namespace Korzh.EasyQuery.Tests
{
    public class Customer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public virtual ICollection<Order> Orders { get; set; }
    }

    public class Order
    {
        public int Id { get; set; }
        public double Total { get; set; }
        /// <summary>
        /// By EF naming this is the foreign key for Customer, and being nullable it makes the
        /// relationship optional.
        /// </summary>
        public int? CustomerId { get; set; }
        public virtual Customer Customer { get; set; }
    }

    /// <summary>EF6 over System.Data.SQLite; under Mono EF needs the factory resolved from the connection.</summary>
    public class SqliteConfiguration : DbConfiguration, IDbProviderFactoryResolver
    {
        public SqliteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(this);
        }

        /// <summary>
        /// SQLite connections get the plain SQLite factory and entity connections the EF entity
        /// factory; any other connection gets null.
        /// </summary>
        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            => connection is SQLiteConnection ? SQLiteFactory.Instance : connection is EntityConnection ? (DbProviderFactory)EntityProviderFactory.Instance : null;
    }

    [DbConfigurationType(typeof(SqliteConfiguration))]
    public class ShopContext : DbContext
    {
        /// <summary>
        /// A null initializer keeps EF from creating or checking the schema; the tables come from
        /// the script in TestModel.OpenDb.
        /// </summary>
        static ShopContext() { Database.SetInitializer<ShopContext>(null); }
        /// <summary>
        /// False leaves the connection open when the context is disposed; each test disposes it
        /// through its own using.
        /// </summary>
        public ShopContext(DbConnection conn) : base(conn, false) { }
        public DbSet<Customer> Customers { get; set; }
        public DbSet<Order> Orders { get; set; }
    }

    public class EfModelTests
    {
        [Fact]
        public void ModelFromDbContextBuildsWorkingSql()
        {
            using var conn = TestModel.OpenDb();
            using var ctx = new ShopContext(conn);
            var model = new Korzh.EasyQuery.Db.DbModel();
            model.LoadFromDbContext(ctx);

            Assert.Equal(new[] { "Customers", "Orders" }, model.Tables.Select(t => t.Name).OrderBy(n => n));
            var link = Assert.Single(model.Links);
            Assert.Equal(TableLinkType.Left, link.LinkType); // CustomerId is optional

            var q = TestModel.BigOrdersQuery(model);
            var builder = new SqlQueryBuilder(q);
            builder.Formats.SetDefaultFormats(FormatType.Sqlite);
            builder.BuildSQL();
            // Runs on the same connection the context used, so the data queried is the set
            // TestModel.OpenDb inserted.
            Assert.Equal(new[] { "Bob", "Bob", "Cid" }, TestModel.Rows(conn, builder.Result.SQL));
        }

        [Fact]
        public void ModelLoadsWhenAReferencedEntityIsFilteredOut()
        {
            using var conn = TestModel.OpenDb();
            using var ctx = new ShopContext(conn);
            var options = new DbContextModelExtractorOptions();
            // Drops the Customer map, which Order refers to through its navigation property;
            // loading must still succeed and keep Order.
            options.AddFilter(map => map.Type != typeof(Customer));
            var model = new Korzh.EasyQuery.Db.DbModel();
            model.LoadFromDbContext(ctx, options);

            Assert.Equal(new[] { "Order" }, model.EntityRoot.SubEntities.Select(e => e.Id));
        }
    }
}
