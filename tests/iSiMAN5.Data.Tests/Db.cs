// Test helpers: new SQLite files and PostgreSQL databases built from the embedded schema scripts,
// the table list read from the entity classes' [Table] attributes, and a small project.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Npgsql;

namespace iSiMAN5.Data.Tests
{
    internal static class Db
    {
        /// <summary>
        /// Fixed GUID strings that Seed uses as keys, so tests can find the seeded rows by them.
        /// </summary>
        public const string Project = "00000000-0000-0000-0000-0000000000a1", LevelA = "00000000-0000-0000-0000-0000000000b1",
            LevelB = "00000000-0000-0000-0000-0000000000b2", Item = "00000000-0000-0000-0000-0000000000c1",
            Work = "00000000-0000-0000-0000-0000000000d1", Attachment = "00000000-0000-0000-0000-0000000000e1";

        /// <summary>
        /// Scans every type in the assembly of ISiManContext for a [Table] attribute and takes its
        /// first constructor argument, the table name; a name used by more than one type appears
        /// once.
        /// </summary>
        public static IEnumerable<string> MappedTables() => typeof(ISiManContext).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributesData()).Where(a => a.AttributeType == typeof(TableAttribute))
            .Select(a => (string)a.ConstructorArguments[0].Value).Distinct();

        /// <summary>
        /// A new GUID in the name keeps each test's file apart.
        /// </summary>
        public static string NewSqlitePath() => Path.Combine(Path.GetTempPath(), $"isiman-test-{Guid.NewGuid():N}.db");

        public static SQLiteConnection Sqlite(string path, string script = null)
        {
            // BinaryGUID off makes System.Data.SQLite store GUIDs as text, matching the text keys
            // Seed inserts; ForeignKeys on makes SQLite enforce references, which it does not do
            // by default.
            var c = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = path, BinaryGUID = false, ForeignKeys = true }.ConnectionString);
            c.Open();
            // Without a script the embedded SQLite schema is run; the connection comes back open,
            // and the caller disposes it.
            Execute(c, script ?? Properties.Resources.sqlite);
            return c;
        }

        /// <summary>
        /// Host, port, user and password come from the PG environment variables, with local
        /// defaults; pooling off means disposing a connection really closes it, which DROP DATABASE
        /// needs.
        /// </summary>
        public static string PgConnectionString(string database) => new NpgsqlConnectionStringBuilder
        {
            Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1",
            Port = int.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432"),
            Username = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres",
            Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "",
            Database = database,
            Pooling = false,
        }.ConnectionString;

        public static int Execute(DbConnection c, string sql)
        {
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                // Returns the count of rows changed, as ExecuteNonQuery reports it.
                return cmd.ExecuteNonQuery();
            }
        }

        public static List<object[]> Rows(DbConnection c, string sql)
        {
            var rows = new List<object[]>();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        // Fills one array per row with every column value, in select order.
                        r.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>A project with level A, its child level B, an item on B with a work and a work attachment.</summary>
        public static void Seed(DbConnection c, string schema = "")
        {
            // Rows go in parent-first order: project and its settings, level settings, levels with
            // B under A, the item on B, its work, then the attachment, so foreign keys hold at
            // each insert. The schema argument is put directly in front of each quoted table name
            // and must carry its own separator, such as a dot, while the double quotes keep the
            // mixed-case names as written in PostgreSQL.
            Execute(c, $@"
INSERT INTO {schema}""D_Project"" (""Guid"", ""LastChange"", ""RecordState"", ""Name"", ""CreatedDate"") VALUES ('{Project}', '2020-01-01', 0, 'P', '2020-01-01');
INSERT INTO {schema}""D_ProjectSettings"" (""Guid"", ""LastChange"", ""RecordState"", ""EvaluateButton0Label"", ""EvaluateButton2Label"", ""EvaluateButton3Label"", ""EvaluateButton4Label"", ""EvaluateButton5Label"", ""AttachmentImageQuality"", ""DuplicateTags"")
  VALUES ('{Project}', '2020-01-01', 0, '', '', '', '', '', 1, false);
INSERT INTO {schema}""D_LevelSettings"" (""Guid"", ""LastChange"", ""RecordState"", ""ProjectSettingsGuid"", ""Depth"", ""Name"") VALUES
  ('00000000-0000-0000-0000-0000000000f1', '2020-01-01', 0, '{Project}', 1, 'District'), ('00000000-0000-0000-0000-0000000000f2', '2020-01-01', 0, '{Project}', 2, 'Street');
INSERT INTO {schema}""D_Level"" (""Guid"", ""LastChange"", ""RecordState"", ""ParentGuid"", ""LevelSettingsGuid"", ""Name"") VALUES
  ('{LevelA}', '2020-01-01', 0, NULL, '00000000-0000-0000-0000-0000000000f1', 'A'), ('{LevelB}', '2020-01-01', 0, '{LevelA}', '00000000-0000-0000-0000-0000000000f2', 'B');
INSERT INTO {schema}""D_InventoryItem"" (""Guid"", ""Type"", ""LastChange"", ""RecordState"", ""ProjectGuid"", ""LevelGuid"", ""Number"", ""InspectionDate"")
  VALUES ('{Item}', 0, '2020-01-01', 0, '{Project}', '{LevelB}', 7, '2020-06-15 10:00:00');
INSERT INTO {schema}""D_Work"" (""Guid"", ""LastChange"", ""RecordState"", ""InventoryItemGuid"", ""CreatedDate"") VALUES ('{Work}', '2020-01-01', 0, '{Item}', '2020-01-01');
INSERT INTO {schema}""D_Attachment"" (""Guid"", ""Type"", ""LastChange"", ""RecordState"", ""Name"", ""Extension"", ""DataType"", ""WorkGuid"")
  VALUES ('{Attachment}', 3, '2020-01-01', 0, 'photo', 'jpg', 0, '{Work}');");
        }

        internal static void WithPgDatabase(Action<NpgsqlConnection> test)
        {
            // A unique name per call keeps tests that run side by side apart.
            string name = "isiman_test_" + Guid.NewGuid().ToString("N");
            // Connects to the postgres database to create the test database and later drop it.
            using (var admin = new NpgsqlConnection(Db.PgConnectionString("postgres")))
            {
                admin.Open();
                Db.Execute(admin, $"CREATE DATABASE \"{name}\"");
                try
                {
                    using (var c = new NpgsqlConnection(Db.PgConnectionString(name)))
                    {
                        c.Open();
                        // The embedded PostgreSQL schema is run before the test gets the
                        // connection.
                        Db.Execute(c, Properties.Resources.pgsql);
                        test(c);
                    }
                }
                finally
                {
                    // Runs after the test connection is disposed, whether the test passed or
                    // threw; with pooling off, no connection to that database is left open.
                    Db.Execute(admin, $"DROP DATABASE \"{name}\"");
                }
            }
        }
    }
}
