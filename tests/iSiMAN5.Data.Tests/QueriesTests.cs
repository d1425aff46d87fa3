/*
 * Runs the program's SQL query classes against real seeded databases and checks what they return
 * or write. Two subclasses replace only the step that executes SQL and open a fresh plain
 * connection for each call, so the SQL built by the base classes reaches SQLite or PostgreSQL as
 * it is. Most tests first call SeededDatabase, which creates a database file with schema and seed
 * rows and closes its connection, so every later step reopens the file by path. ChartContext
 * supplies Entity Framework LINQ queries with the record-state filter for the chart test, and the
 * backup tests check the zip produced and the clock used to name it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using EntityFramework.DynamicFilters;
using iSiMAN5.Data.Databases;
using Npgsql;
using Xunit;

namespace iSiMAN5.Data.Tests
{
    public class QueriesTests
    {
        /// <summary>
        /// SQLiteQueries with its reader step on a plain connection instead of an EF context,
        /// which cannot be built here (PLAN.md), so QueriesBase's SQL runs as written.
        /// </summary>
        private class RawSQLiteQueries : SQLiteQueries
        {
            /// <summary>
            /// The database file that each call reopens; no connection is kept between calls.
            /// </summary>
            private readonly string _path;

            public RawSQLiteQueries(SQLite database) : base(database) => _path = database.Path;

            /// <summary>
            /// Runs the query synchronously and returns an already completed task; DataTable.Load
            /// copies every row before the using blocks close the reader and the connection.
            /// </summary>
            private protected override Task<DataTable> QueryDataAsync(string sql, params object[] parameters)
            {
                using (var c = Db.Sqlite(_path, ""))
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(parameters);
                    var table = new DataTable();
                    using (var reader = cmd.ExecuteReader())
                        table.Load(reader);
                    return Task.FromResult(table);
                }
            }

            /// <summary>
            /// Writes on its own short-lived connection and returns the count of affected rows that
            /// ExecuteNonQuery reports.
            /// </summary>
            private protected override int RunQuery(string sql, params object[] parameters)
            {
                using (var c = Db.Sqlite(_path, ""))
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(parameters);
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>PostgreSQLQueries with its writer step on a plain connection, for the same reason.</summary>
        private class RawPostgreSQLQueries : PostgreSQLQueries
        {
            private readonly string _database;

            /// <summary>
            /// The PostgreSQL object is built without arguments; writes reach the named database
            /// through RunQuery instead.
            /// </summary>
            public RawPostgreSQLQueries(string database) : base(new PostgreSQL()) => _database = database;

            private protected override int RunQuery(string sql, params object[] parameters)
            {
                using (var c = new NpgsqlConnection(Db.PgConnectionString(_database)))
                {
                    c.Open();
                    using (var cmd = c.CreateCommand())
                    {
                        // The search path is set in the same command text, so unqualified table
                        // names in the SQL resolve to the isiman schema first and then to public.
                        cmd.CommandText = "SET search_path TO isiman,public;" + Environment.NewLine + sql;
                        cmd.Parameters.AddRange(parameters);
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The shared interface lets the single RecordState filter in ChartContext apply to both
        /// entity types.
        /// </summary>
        public interface IChartRow { int RecordState { get; set; } }
        public class ChartItem : IChartRow { public Guid Guid { get; set; } public int RecordState { get; set; } public int Number { get; set; } }
        public class ChartWork : IChartRow { public Guid Guid { get; set; } public int RecordState { get; set; } }

        /// <summary>A context of the test's own over the seeded item and work tables, with the
        /// program's record-state filter, which builds the LINQ queries that the queries take.</summary>
        [DbConfigurationType(typeof(ISiManDbConfiguration))]
        public class ChartContext : DbContext
        {
            /// <summary>
            /// A null initializer stops EF from creating or checking the database, since the seeded
            /// file already has its schema.
            /// </summary>
            static ChartContext() => Database.SetInitializer<ChartContext>(null);
            /// <summary>
            /// Passing false leaves the connection owned by the caller, whose using block disposes
            /// it.
            /// </summary>
            public ChartContext(DbConnection c) : base(c, false) { }
            protected override void OnModelCreating(DbModelBuilder b)
            {
                b.Entity<ChartItem>().ToTable("D_InventoryItem").HasKey(x => x.Guid);
                b.Entity<ChartWork>().ToTable("D_Work").HasKey(x => x.Guid);
                // Every IChartRow entity is limited to rows whose RecordState equals 0, so both
                // chart queries carry this condition on top of their own.
                b.Filter("RecordState", (IChartRow e) => e.RecordState, (ChartContext c) => 0);
            }
        }

        /// <summary>
        /// Builds schema and seed rows through a connection that is closed before the file is
        /// handed to SQLite by its path.
        /// </summary>
        private static SQLite SeededDatabase()
        {
            var path = Db.NewSqlitePath();
            using (var c = Db.Sqlite(path))
                Db.Seed(c);
            return new SQLite(path);
        }

        [Theory]
        [InlineData("D_InventoryItem", Db.Item)]
        [InlineData("D_Level", Db.LevelB)]
        [InlineData("D_Work", Db.Work)]
        [InlineData("D_Attachment", Db.Attachment)]
        public void ProjectAndLevelConditions_YieldTheOwningProjectAndLevelOfARow(string table, string guid)
        {
            var db = SeededDatabase();
            using (var c = Db.Sqlite(db.Path, ""))
            {
                // Selects the condition expression for the one seeded row, so it must evaluate to
                // a single text value within that table; Single fails if the guid matches no row
                // or several.
                string Owner(string condition) => (string)Db.Rows(c, $"SELECT {condition} FROM \"{table}\" WHERE \"Guid\" = '{guid}'").Single()[0];
                Assert.Equal(Db.Project, Owner(db.GetProjectCondition(table)));
                Assert.Equal(Db.LevelB, Owner(db.GetLevelCondition(table)));
            }
        }

        /// <summary>
        /// The seeded item gets no inspection date and the current user as inspector; it is then
        /// given a first date by item and has the date cleared by level. Each step must store the
        /// date and log it once, and leave the unchanged inspector unlogged.
        /// </summary>
        private static void AssertFirstInspectionDateIsSetAndCleared(DbConnection c, string schema, QueriesBase queries)
        {
            // The username equals the inspector stored below, so the writes leave Inspector
            // unchanged and the history must hold no Inspector entry.
            Configuration.UsernameHandler = () => "inspector";
            Db.Seed(c, schema);
            Db.Execute(c, $@"UPDATE {schema}""D_InventoryItem"" SET ""InspectionDate"" = NULL, ""Inspector"" = 'inspector'");
            // Renders the history as PropertyName=NewValue joined by '|' in date order; a NULL
            // NewValue prints as empty text, which is why the clearing step ends in
            // "InspectionDate=".
            string Logged() => string.Join("|", Db.Rows(c, $@"SELECT ""PropertyName"", ""NewValue"" FROM {schema}""D_InventoryItemHistory"" ORDER BY ""Date""").Select(r => $"{r[0]}={r[1]}"));
            object Date() => Db.Rows(c, $@"SELECT ""InspectionDate"" FROM {schema}""D_InventoryItem""").Single()[0];

            // Setting by item writes the date and adds one history row holding the value in
            // round-trip format.
            queries.InspectionDate(new[] { Guid.Parse(Db.Item) }, new DateTime(2021, 5, 4));
            Assert.Equal(new DateTime(2021, 5, 4), Date());
            Assert.Equal("InspectionDate=2021-05-04 00:00:00.0000000", Logged());

            // Clearing by level reaches the item through LevelB and appends a second history row
            // instead of replacing the first.
            queries.InspectionDateLevel(new[] { Guid.Parse(Db.LevelB) }, null);
            Assert.Equal(DBNull.Value, Date());
            Assert.Equal("InspectionDate=2021-05-04 00:00:00.0000000|InspectionDate=", Logged());
        }

        [Fact]
        public void InspectionDate_SetsAFirstDateAndClearsIt_Sqlite()
        {
            var path = Db.NewSqlitePath();
            using (var c = Db.Sqlite(path))
                AssertFirstInspectionDateIsSetAndCleared(c, "", new RawSQLiteQueries(new SQLite(path)));
        }

        [Fact]
        public void InspectionDate_SetsAFirstDateAndClearsIt_PostgreSQL()
        {
            // The isiman. prefix matches the schema that RawPostgreSQLQueries puts first in its
            // search path.
            Db.WithPgDatabase(c => AssertFirstInspectionDateIsSetAndCleared(c, "isiman.", new RawPostgreSQLQueries(c.Database)));
        }

        [Fact]
        public async Task ChartSeries_NarrowsWorksByAWorkQueryThatBindsItsOwnValue()
        {
            var db = SeededDatabase();
            using (var c = Db.Sqlite(db.Path, ""))
            using (var ctx = new ChartContext(c))
            {
                // Both queries capture a value, which EF names p__linq__0 in each.
                int number = 7, active = 0;
                var items = ctx.Set<ChartItem>().Where(i => i.Number == number).Select(i => i.Guid);
                var works = ctx.Set<ChartWork>().Where(w => w.RecordState == active).Select(w => w.Guid);
                // Each query keeps its own captured value, 7 and 0, under the same parameter name;
                // the third element of each tuple names the result column read below, and exactly
                // one row with the seeded work's guid must come back.
                var table = await new RawSQLiteQueries(db).GetChartSeriesData(items, works, null,
                    new List<(string, string, string)> { ("D_InventoryItem", "Guid", "Item"), ("D_Work", "Guid", "Work") });
                Assert.Equal(Db.Work, table.Rows.Cast<DataRow>().Single()["Work"].ToString());
            }
        }

        [Fact]
        public async Task LevelsInspectionDateCheck_ReturnsTheLeafLevelOfItemsInspectedOutsideTheRange()
        {
            var db = SeededDatabase();
            var project = Guid.Parse(Db.Project);
            // With only a start of 1 July 2020, the seeded inspection of 15 June lies before the
            // range, so its item's leaf level LevelB is the single row.
            var outside = await new RawSQLiteQueries(db).GetLevelsInspectionDateCheck(project, new DateTime(2020, 7, 1), null);
            Assert.Equal(Db.LevelB, outside.Rows.Cast<DataRow>().Single()[0].ToString());
            // The end day counts whole: an inspection at 10:00 on the end date is inside the range.
            Assert.Empty((await new RawSQLiteQueries(db).GetLevelsInspectionDateCheck(project, new DateTime(2020, 6, 15), new DateTime(2020, 6, 15))).Rows);
        }

        [Fact]
        public async Task CheckDuplicates_FindsAnActiveItemWithTheSameNumberOnTheLevel()
        {
            var db = SeededDatabase();
            // LevelB holds another active item with the seeded item's number, so a duplicate is
            // found; checked against LevelA, none is.
            Assert.True(await new RawSQLiteQueries(db).CheckDuplicates(new[] { Guid.Parse(Db.Item) }, Guid.Parse(Db.LevelB)));
            Assert.False(await new RawSQLiteQueries(db).CheckDuplicates(new[] { Guid.Parse(Db.Item) }, Guid.Parse(Db.LevelA)));
        }

        [Fact]
        public void BackupDatabase_LeavesOnlyAZipOfACopyOfTheDatabase()
        {
            var db = SeededDatabase();
            var dir = Path.Combine(Path.GetTempPath(), "isiman-backup-" + Guid.NewGuid().ToString("N"));
            // The directory does not exist beforehand; BackupDatabase must create it and leave
            // only the zip there, with no loose copy of the database.
            var zipPath = db.BackupDatabase(dir);
            Assert.Equal(new[] { zipPath }, Directory.GetFiles(dir));
            // The extracted copy is written after the file listing, so it does not affect the
            // check above.
            var copy = Path.Combine(dir, "copy.db");
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                // The single entry is named after the zip, with .db in place of .zip.
                Assert.Equal(Path.GetFileNameWithoutExtension(zipPath) + ".db", zip.Entries.Single().Name);
                using (var entry = zip.Entries[0].Open())
                using (var file = File.Create(copy))
                    entry.CopyTo(file);
            }
            // Reading LevelB's name from the extracted copy shows that the seed data came through
            // the zip intact.
            using (var c = Db.Sqlite(copy, ""))
                Assert.Equal("B", Db.Rows(c, $"SELECT \"Name\" FROM \"D_Level\" WHERE \"Guid\" = '{Db.LevelB}'").Single()[0]);
        }

        [Fact]
        public void BackupDatabase_NamesAnAfternoonBackupWithItsTimeOfDay()
        {
            // The local zone is set so that the clock reads about 15:00.
            var tz = Environment.GetEnvironmentVariable("TZ");
            // Hours to add to UTC for a clock of 15:00, first in 0..23; values above 14 move down
            // a day into -9..-1 to stay within the Etc/GMT zones. At 20:00 UTC the offset is 19,
            // then -5, giving Etc/GMT+5, which reads 15:00 because Etc names invert the sign.
            int offset = (15 - DateTime.UtcNow.Hour + 24) % 24;
            if (offset > 14)
                offset -= 24;
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
            // Drops the cached local zone so DateTime.Now follows the new TZ.
            TimeZoneInfo.ClearCachedData();
            try
            {
                var db = SeededDatabase();
                var name = Path.GetFileNameWithoutExtension(db.BackupDatabase(Path.Combine(Path.GetTempPath(), "isiman-backup-" + Guid.NewGuid().ToString("N"))));
                // The last 19 characters of the name are the timestamp; with HH, a 12-hour
                // rendering such as 03 would put taken twelve hours off and fail the range check.
                var taken = DateTime.ParseExact(name.Substring(name.Length - 19), "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
                Assert.InRange(DateTime.Now - taken, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            }
            finally
            {
                // Puts back the previous TZ, removing the variable if it was unset, and clears the
                // cache again so later tests see the usual zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
