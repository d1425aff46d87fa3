// Query manager service over a small hand-built model (the app's own model needs the EF context,
// whose entities hold WPF types): saved query JSON to SQL, and the model settings tree.
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using EasyData;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.Data.Databases;
using Korzh.EasyQuery;
using Korzh.EasyQuery.Db;
using Xunit;

namespace iSiMAN5.Tests
{
    public class QueriesTests
    {
        /// <summary>D_InventoryItem (Number, Height) and a level table Level1 in the isiman schema.</summary>
        static DbModel Model()
        {
            // A fresh model is built on every call, so no test shares model state with another.
            var m = new DbModel();
            // Operators go in before any attribute exists, because Add fills each attribute's
            // operators from this model.
            m.AddDefaultOperators();
            var item = new DbTable { Name = "D_InventoryItem", IsQuoted = true };
            // Only the level table carries the isiman schema and an alias. Its attribute ids
            // become Level1.Name, and the dialect tests check whether the schema appears in the
            // SQL.
            var level = new DbTable { Name = "V_LevelLeaf", Alias = "Level1", IsQuoted = true, SchemaName = "isiman" };
            m.Tables.Add(item);
            m.Tables.Add(level);
            // The link joins the level table to the item table on LeafGuid = LevelGuid, so a query
            // that mixes columns from both tables can be joined.
            var link = new TableLink { Table1 = level, Table2 = item, LinkType = TableLinkType.One, QuoteFields = true };
            link.AddCondition(LinkCondType.Simple, "LeafGuid", "LevelGuid", "=");
            m.Links.Add(link);
            Entity inventory = Add(m, m.EntityRoot, EntityNames.ENTITY_D_INVENTORY_ITEM, item, ("Number", DataType.Int32), ("Height", DataType.Float));
            // Hiding the inventory entity from results is why the settings test expects it to be
            // disabled.
            inventory.UseInResult = false;
            Entity levels = Add(m, inventory, EntityNames.ENTITY_LEVELS, level, ("Name", DataType.String));
            // The twin is added with no table or expression and with a _virtual suffix on its id.
            // The settings test expects it to be left out of the tree.
            var twin = (DbEntityAttr)m.CreateEntityAttr(inventory);
            twin.Id = "D_InventoryItem.Number_virtual";
            inventory.Attributes.Add(twin);
            // First() is the Number attribute, because Add created it before Height and before the
            // twin was appended.
            var raw = inventory.Attributes.First();
            raw.UseInResult = false;
            raw.LookupAttr = twin;
            return m;
        }

        /// <summary>
        /// Creates an entity whose Id and Name are both id, hangs it under parent, and adds one
        /// quoted attribute per column. Each attribute's id is table.Alias + "." + column, and its
        /// caption and expression are the bare column. The entity is returned so callers can nest
        /// further entities under it.
        /// </summary>
        static Entity Add(DbModel m, Entity parent, string id, DbTable table, params (string col, DataType type)[] cols)
        {
            var e = m.CreateEntity();
            e.Id = e.Name = id;
            parent.SubEntities.Add(e);
            foreach (var (col, type) in cols)
            {
                var a = (DbEntityAttr)m.CreateEntityAttr(e);
                a.Id = table.Alias + "." + col; a.Caption = col; a.Expr = col; a.DataType = type; a.IsQuoted = true;
                a.Tables.Add(table);
                a.FillOperatorsWithDefaults(m);
                e.Attributes.Add(a);
            }
            return e;
        }

        static QueryManagerService Service(IDatabase database, DbModel model)
        {
            var service = new QueryManagerService(database, null, null);
            // The private model is set by reflection, so the service works on this hand-built
            // model. If the field is renamed, GetField returns null and SetValue throws.
            typeof(QueryManagerService).GetField("_dbModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, model);
            return service;
        }

        static string SavedQuery(DbModel m)
        {
            // Two columns from different tables plus a Height > 5 condition, with the value passed
            // as text, so the generated SQL needs the link and a WHERE clause.
            var q = new DbQuery(m);
            q.AddSimpleColumn("D_InventoryItem.Number");
            q.AddSimpleColumn("Level1.Name");
            q.Root.Conditions.Add(q.CreateSimpleCondition("D_InventoryItem.Height", "GreaterThan", "5"));
            return q.SaveToJsonString();
        }

        /// <summary>Runs the SQL on a new database made by the data layer's SQLite script.</summary>
        static void Run(string sql, QueryParamList parameters)
        {
            // The data layer's SQLite creation script comes from the resource named sqlite, so the
            // generated SQL runs against real tables.
            string script = new ResourceManager("iSiMAN5.Data.Properties.Resources", typeof(IDatabase).Assembly).GetString("sqlite");
            // A Guid in the file name gives every call its own database file.
            using (var c = new SQLiteConnection("Data Source=" + Path.Combine(Path.GetTempPath(), $"isiman-query-{Guid.NewGuid():N}.db")))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = script;
                    // The script runs first so the tables exist before the query is prepared.
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = sql;
                    // Null parameters count as an empty list. Each parameter is bound as "@" + its
                    // Id.
                    foreach (var p in parameters ?? new QueryParamList())
                        cmd.Parameters.AddWithValue("@" + p.Id, p.ValueAsObject);
                    // Executing and then disposing the reader is enough. Any SQL error throws and
                    // fails the test.
                    cmd.ExecuteReader().Dispose();
                }
            }
        }

        [Fact]
        public void Saved_query_json_builds_sql_with_the_level_schema_only_outside_sqlite()
        {
            var m = Model();
            var dto = new QueryDto(null) { QueryData = SavedQuery(m) };

            var sqlite = Service(new iSiMAN5.Data.Databases.SQLite(), m);
            // Passing true to BuildSql on SQLite is what the DISTINCT assertion relies on. The SQL
            // must also leave out the isiman schema, because the SQLite database has no such
            // schema.
            var (sql, parameters) = sqlite.BuildSql(sqlite.CreateDbQuery(dto).Result, true);
            Assert.StartsWith("SELECT DISTINCT", sql);
            Assert.Contains("\"V_LevelLeaf\"", sql);
            Assert.DoesNotContain("isiman", sql);
            Assert.Contains("\"Height\" > ", sql);
            Run(sql, parameters);

            var pg = Service(new PostgreSQL(), m);
            // The same DTO goes through PostgreSQL without the extra argument, so DISTINCT is
            // absent and the schema is kept.
            var (pgSql, _) = pg.BuildSql(pg.CreateDbQuery(dto).Result);
            Assert.DoesNotContain("DISTINCT", pgSql);
            Assert.Contains("isiman", pgSql);
        }

        [Fact]
        public void Query_without_enabled_columns_builds_no_sql()
        {
            var m = Model();
            var service = Service(new iSiMAN5.Data.Databases.SQLite(), m);
            var query = service.CreateDbQuery(new QueryDto(null) { QueryData = SavedQuery(m) }).Result;
            foreach (var column in query.Columns)
                column.IsEnabled = false;
            // With every column disabled, BuildSql returns a null pair instead of SQL.
            Assert.Equal((null, null), service.BuildSql(query));
        }

        [Fact]
        public void Model_settings_leave_out_virtual_twins_and_level_attributes()
        {
            var settings = Service(new iSiMAN5.Data.Databases.SQLite(), Model()).GetModelSettings();

            var inventory = Assert.Single(settings);
            Assert.False(inventory.IsEnabled);
            // The order is the Levels sub-entity, then the attributes in insertion order. The twin
            // is missing, and Levels has no children because its Name attribute is dropped.
            Assert.Equal(new[] { EntityNames.ENTITY_LEVELS, "D_InventoryItem.Number", "D_InventoryItem.Height" }, inventory.ChildItems.Select(x => x.Id));
            Assert.Empty(inventory.ChildItems[0].ChildItems);
            Assert.True(inventory.ChildItems[1].IsEnabled);
        }
    }
}
