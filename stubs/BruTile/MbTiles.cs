// Stand-in for package BruTile.MbTiles: reads tiles and metadata from an MBTiles SQLite file through
// System.Data.SQLite (served, already used by the data layer); the pyramid is web mercator with TMS rows,
// as the MBTiles format defines.
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using BruTile.Predefined;
using SQLite;

namespace BruTile.MbTiles
{
    public class MbTilesTileSource : ITileSource
    {
        private readonly string _connectionString;

        public MbTilesTileSource(SQLiteConnectionString connectionString, ITileSchema schema = null)
        {
            // Only DatabasePath is taken from the sqlite-net connection string, and the file is
            // opened read-only through System.Data.SQLite, so the argument's other settings have
            // no effect here; BruTile's source passes the whole connection string to sqlite-net.
            _connectionString = new SQLiteConnectionStringBuilder { DataSource = connectionString.DatabasePath, ReadOnly = true }.ToString();
            var meta = new Dictionary<string, string>();
            var levels = new List<int>();
            using (var db = Open())
            {
                using (var cmd = new SQLiteCommand("SELECT name, value FROM metadata", db))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) meta[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                if (schema == null)
                    using (var cmd = new SQLiteCommand("SELECT DISTINCT zoom_level FROM tiles", db))
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read()) levels.Add(reader.GetInt32(0));
            }
            Name = meta.TryGetValue("name", out var n) ? n : "";
            Attribution = new Attribution(meta.TryGetValue("attribution", out var a) ? a : null);
            Schema = schema ?? new GlobalSphericalMercator(meta.TryGetValue("format", out var f) ? f : "png", YAxis.TMS,
                levels.Count > 0 ? levels.Min() : 0, levels.Count > 0 ? levels.Max() : 19, Name);
        }

        public ITileSchema Schema { get; }
        public string Name { get; }
        public Attribution Attribution { get; }

        public byte[] GetTile(TileInfo tileInfo)
        {
            using (var db = Open())
            using (var cmd = new SQLiteCommand("SELECT tile_data FROM tiles WHERE zoom_level = @z AND tile_column = @x AND tile_row = @y", db))
            {
                cmd.Parameters.AddWithValue("@z", tileInfo.Index.Level);
                cmd.Parameters.AddWithValue("@x", tileInfo.Index.Col);
                cmd.Parameters.AddWithValue("@y", tileInfo.Index.Row);
                return cmd.ExecuteScalar() as byte[];
            }
        }

        private SQLiteConnection Open()
        {
            var db = new SQLiteConnection(_connectionString);
            db.Open();
            return db;
        }
    }
}
