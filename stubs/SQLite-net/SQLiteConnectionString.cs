// Stand-in for package sqlite-net (sqlite-net-pcl): only the connection string the MBTiles layer passes to
// BruTile.MbTiles. The served sqlite-net-pcl 1.11 brings a native bundle that refuses AnyCPU net48 builds.
namespace SQLite
{
    public class SQLiteConnectionString
    {
        public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks = true)
        {
            DatabasePath = databasePath;
            StoreDateTimeAsTicks = storeDateTimeAsTicks;
        }

        public string DatabasePath { get; }
        public bool StoreDateTimeAsTicks { get; }
    }
}
