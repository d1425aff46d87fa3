/*
 * Drives EasyQueryManagerSql end to end. Options name the connection, the SQL formats and a model
 * loader, and the manager creates a query from model id "shop". The test adds a column and a
 * condition, then fetches rows and a count. JsonModelLoader serves a model only for "shop", which
 * the second test uses to check that a failed load keeps throwing.
 */
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EasyData.Services;
using Korzh.EasyQuery.Db;
using Korzh.EasyQuery.Services;
using Xunit;

namespace Korzh.EasyQuery.Tests
{
    public class ManagerTests
    {
        /// <summary>Loads the test model from its JSON form into the manager's model.</summary>
        private class JsonModelLoader : IModelLoader
        {
            public async Task<bool> LoadModelAsync(DataModel model, string modelId, CancellationToken ct = default)
            {
                if (modelId != "shop")
                    return false;
                // The model is copied through its JSON form into the instance the manager passed
                // in.
                await model.LoadFromJsonStringAsync(await TestModel.Create().SaveToJsonStringAsync(ct), ct);
                return true;
            }
        }

        [Fact]
        public async Task ManagerFetchesTheResultSet()
        {
            var path = Path.Combine(Path.GetTempPath(), "eq-" + System.Guid.NewGuid() + ".db");
            try {
                using (var conn = TestModel.OpenDb())
                using (var file = new SQLiteConnection("Data Source=" + path)) {
                    file.Open();
                    // An in-memory SQLite database exists only inside its own connection, while
                    // the manager opens its own connection from the connection string, so the data
                    // is copied into a temp file; -1 copies all pages in one step.
                    conn.BackupDatabase(file, "main", "main", -1, null, 0);
                }
                var options = new EasyQueryOptions { BuildWithParameters = true };
                options.UseDbConnection<SQLiteConnection>("Data Source=" + path);
                options.UseSqlFormats(FormatType.Sqlite);
                options.UseModelLoader(_ => new JsonModelLoader());
                using var manager = new EasyQueryManagerSql(options);
                await manager.CreateQueryAsync("shop");
                manager.Query.AddSimpleColumn("Customer.Name", null, EasyData.SortDirection.Ascending);
                manager.Query.Root.Conditions.Add(manager.Query.CreateSimpleCondition("Order.Total", "GreaterThan", "100"));

                var result = await manager.FetchDataAsync();

                Assert.Equal("Customer.Name", Assert.Single(result.Cols).Id);
                Assert.Equal(new[] { "Bob", "Bob", "Cid" }, result.Rows.Select(r => (string)r[0]));
                Assert.Equal(3, await manager.GetRecordCountAsync());
            }
            finally {
                // Pooled connections can keep the file open, which would make the delete fail.
                SQLiteConnection.ClearAllPools();
                File.Delete(path);
            }
        }

        [Fact]
        public async Task AModelThatFailedToLoadIsNotServedFromTheEarlierOne()
        {
            var options = new EasyQueryOptions();
            options.UseModelLoader(_ => new JsonModelLoader());
            using var manager = new EasyQueryManagerSql(options);
            await manager.GetModelAsync("shop");
            await Assert.ThrowsAsync<ModelNotFoundException>(() => manager.GetModelAsync("stock"));
            // Asked a second time, the failed id still throws instead of returning the model
            // loaded for "shop".
            await Assert.ThrowsAsync<ModelNotFoundException>(() => manager.GetModelAsync("stock"));
        }
    }
}
