/*
 * Checks the two database creation scripts and the update scripts. The creation tests open a new
 * database, which comes with the script's schema, compare its tables with the ones the model maps,
 * and then seed rows and read a level chain from V_LevelLeaf. The update tests start from the
 * current script with Downgrade applied, run every update script for that engine in key order, and
 * compare the column names of each table with a database built straight from the script.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using iSiMAN5.Data.Databases;
using Npgsql;
using Xunit;

namespace iSiMAN5.Data.Tests
{
    public class SchemaScriptTests
    {
        private static void AssertLevelLeafView(DbConnection c, string schema)
        {
            Db.Seed(c, schema);
            // LevelB's chain is expected as depth 1 for the level named A and depth 2 for B
            // itself, one row for each level down to the leaf.
            var rows = Db.Rows(c, $@"SELECT ""Depth"", ""Name"" FROM {schema}""V_LevelLeaf"" WHERE ""LeafGuid"" = '{Db.LevelB}' ORDER BY ""Depth""");
            Assert.Equal(new[] { "1 A", "2 B" }, rows.Select(r => $"{r[0]} {r[1]}"));
        }

        [Fact]
        public void SqliteScript_CreatesEveryMappedTable_WithValidForeignKeys_AndLevelLeafView()
        {
            using (var c = Db.Sqlite(Db.NewSqlitePath()))
            {
                // sqlite_master also lists internal tables, so only mapped tables that are missing
                // from it count against the script.
                var tables = Db.Rows(c, "SELECT name FROM sqlite_master WHERE type = 'table'").Select(r => (string)r[0]).ToList();
                Assert.Empty(Db.MappedTables().Except(tables));
                // Column 2 of foreign_key_list is the referenced table; any target that is not
                // among the created tables fails the next assertion.
                var targets = tables.SelectMany(t => Db.Rows(c, $"PRAGMA foreign_key_list(\"{t}\")").Select(r => (string)r[2]));
                Assert.Empty(targets.Except(tables));
                AssertLevelLeafView(c, "");
            }
        }

        [Fact]
        public void PgsqlScript_CreatesEveryMappedTableInSchemaIsiman_AndLevelLeafView()
        {
            Db.WithPgDatabase(c =>
            {
                var tables = Db.Rows(c, "SELECT table_name FROM information_schema.tables WHERE table_schema = 'isiman' AND table_type = 'BASE TABLE'").Select(r => (string)r[0]);
                Assert.Empty(Db.MappedTables().Except(tables));
                AssertLevelLeafView(c, "isiman.");
            });
        }

        /// <summary>
        /// Turns a new database into one of version 0.0.1: without what the scripts 0.0.2–0.0.9
        /// add, with what they drop.
        /// </summary>
        private static string Downgrade(string schema) => $@"
DROP TABLE {schema}""L_Worker""; DROP TABLE {schema}""I_DatabaseSettings"";
ALTER TABLE {schema}""D_Work"" DROP COLUMN ""AcceptanceDate""; ALTER TABLE {schema}""D_Work"" DROP COLUMN ""Author""; ALTER TABLE {schema}""D_Work"" DROP COLUMN ""Acceptor"";
ALTER TABLE {schema}""D_Work"" DROP COLUMN ""Worker""; ALTER TABLE {schema}""D_Work"" DROP COLUMN ""GeoTags"";
ALTER TABLE {schema}""D_ProjectSettings"" DROP COLUMN ""AttachmentImageQuality""; ALTER TABLE {schema}""D_ProjectSettings"" DROP COLUMN ""DuplicateTags"";
ALTER TABLE {schema}""D_Attachment"" DROP COLUMN ""Extension""; ALTER TABLE {schema}""D_Attachment"" DROP COLUMN ""DiskStorageFileName"";
ALTER TABLE {schema}""D_Attachment"" DROP COLUMN ""Thumbnail""; ALTER TABLE {schema}""D_Attachment"" DROP COLUMN ""Name"";
ALTER TABLE {schema}""D_Attachment"" ADD COLUMN ""FileName"" TEXT NULL;";

        private static void Update(DbConnection c, DatabaseType type)
        {
            // Scripts are flattened in key order and kept only for the given engine; Item1 holds
            // the engine and Item2 the SQL, which runs in that order.
            foreach (var script in UpdateScripts.Scripts.OrderBy(x => x.Key).SelectMany(x => x.Value).Where(x => x.Item1 == type))
                Db.Execute(c, script.Item2);
        }

        [Fact]
        public void UpdateScripts_InVersionOrder_BringVersion001ToTheSchemaOfTheSqliteScript()
        {
            // Maps each table to its column names, sorted ordinally and joined, so only names are
            // compared and not types or column positions.
            Dictionary<string, string> Columns(DbConnection c) => Db.Rows(c, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name")
                .Select(r => (string)r[0]).ToDictionary(t => t, t => string.Join(",", Db.Rows(c, $"PRAGMA table_info(\"{t}\")").Select(r => (string)r[1]).OrderBy(x => x, StringComparer.Ordinal)));
            // The current database gets the plain script, and the old one gets the same script
            // with Downgrade appended.
            using (var current = Db.Sqlite(Db.NewSqlitePath()))
            using (var old = Db.Sqlite(Db.NewSqlitePath(), Properties.Resources.sqlite + Downgrade("")))
            {
                Update(old, DatabaseType.SQLite);
                Assert.Equal(Columns(current), Columns(old));
            }
        }

        [Fact]
        public void UpdateScripts_InVersionOrder_BringVersion001ToTheSchemaOfThePgsqlScript()
        {
            const string columns = "SELECT table_name, string_agg(column_name, ',' ORDER BY column_name) FROM information_schema.columns WHERE table_schema = 'isiman' GROUP BY table_name ORDER BY table_name";
            // Two separate databases are created: the outer one stays as the script made it, and
            // the inner one is downgraded and then updated.
            Db.WithPgDatabase(current => Db.WithPgDatabase(old =>
            {
                Db.Execute(old, Downgrade("isiman."));
                Update(old, DatabaseType.PostgreSQL);
                Assert.Equal(Db.Rows(current, columns).Select(r => $"{r[0]}: {r[1]}"), Db.Rows(old, columns).Select(r => $"{r[0]}: {r[1]}"));
            }));
        }
    }
}
