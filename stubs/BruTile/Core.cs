// Stand-in for package BruTile (2.x/3.x API): the served BruTile 6 has no net48 build and another API.
// Tile schemas, tile indexes and URL building work; nothing here draws tiles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BruTile
{
    public enum YAxis { TMS, OSM }

    public struct Extent
    {
        /// <summary>
        /// Unlike BruTile's Extent, which throws an ArgumentException when a minimum is larger than
        /// its maximum, this stub stores the four values unchecked. An inverted extent gives a
        /// negative Width or Height, and TileSchema.GetTileInfos yields no tiles for it.
        /// </summary>
        public Extent(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY;
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;

        public bool Intersects(Extent other) =>
            MinX <= other.MaxX && MaxX >= other.MinX && MinY <= other.MaxY && MaxY >= other.MinY;

        public static bool operator ==(Extent a, Extent b) => a.Equals(b);
        public static bool operator !=(Extent a, Extent b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is Extent e && e.MinX == MinX && e.MinY == MinY && e.MaxX == MaxX && e.MaxY == MaxY;
        public override int GetHashCode() => MinX.GetHashCode() ^ MinY.GetHashCode() ^ MaxX.GetHashCode() ^ MaxY.GetHashCode();
    }

    public struct Resolution
    {
        public Resolution(int level, double unitsPerPixel, int tileWidth = 256, int tileHeight = 256,
            double left = 0, double top = 0, int matrixWidth = 0, int matrixHeight = 0, double scaleDenominator = 0)
        {
            Level = level; UnitsPerPixel = unitsPerPixel; TileWidth = tileWidth; TileHeight = tileHeight;
            Left = left; Top = top; MatrixWidth = matrixWidth; MatrixHeight = matrixHeight; ScaleDenominator = scaleDenominator;
        }

        public int Level { get; }
        public double UnitsPerPixel { get; }
        public int TileWidth { get; }
        public int TileHeight { get; }
        public double Left { get; }
        public double Top { get; }
        public int MatrixWidth { get; }
        public int MatrixHeight { get; }
        public double ScaleDenominator { get; }
    }

    public struct TileIndex : IComparable<TileIndex>
    {
        public TileIndex(int col, int row, int level) { Col = col; Row = row; Level = level; }
        public int Col { get; }
        public int Row { get; }
        public int Level { get; }

        public int CompareTo(TileIndex other)
        {
            if (Level != other.Level) return Level.CompareTo(other.Level);
            if (Row != other.Row) return Row.CompareTo(other.Row);
            return Col.CompareTo(other.Col);
        }
    }

    public class TileInfo
    {
        public TileIndex Index { get; set; }
        public Extent Extent { get; set; }
    }

    public class Attribution
    {
        public Attribution(string text = null, string url = null)
        {
            Text = text ?? "";
            Url = url ?? "";
        }

        public string Text { get; }
        public string Url { get; }
    }

    public interface ITileSchema
    {
        string Name { get; }
        string Srs { get; }
        Extent Extent { get; }
        string Format { get; }
        YAxis YAxis { get; }
        IDictionary<int, Resolution> Resolutions { get; }
        double GetOriginX(int level);
        double GetOriginY(int level);
        IEnumerable<TileInfo> GetTileInfos(Extent extent, int level);
    }

    public interface ITileProvider
    {
        byte[] GetTile(TileInfo tileInfo);
    }

    public interface ITileSource : ITileProvider
    {
        ITileSchema Schema { get; }
        string Name { get; }
        Attribution Attribution { get; }
    }

    /// <summary>A regular tile pyramid: the origin and the units per pixel of each level give every tile's extent.</summary>
    public class TileSchema : ITileSchema
    {
        public string Name { get; set; }
        public string Srs { get; set; }
        public Extent Extent { get; set; }
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public string Format { get; set; }
        public YAxis YAxis { get; set; } = YAxis.TMS;
        public IDictionary<int, Resolution> Resolutions { get; } = new Dictionary<int, Resolution>();

        public virtual double GetOriginX(int level) => OriginX;
        public virtual double GetOriginY(int level) => OriginY;

        public virtual IEnumerable<TileInfo> GetTileInfos(Extent extent, int level)
        {
            if (!Resolutions.TryGetValue(level, out var r)) yield break;
            var w = r.TileWidth * r.UnitsPerPixel;
            var h = r.TileHeight * r.UnitsPerPixel;
            var ox = GetOriginX(level);
            var oy = GetOriginY(level);
            var minX = Math.Max(extent.MinX, Extent.MinX);
            var maxX = Math.Min(extent.MaxX, Extent.MaxX);
            var minY = Math.Max(extent.MinY, Extent.MinY);
            var maxY = Math.Min(extent.MaxY, Extent.MaxY);
            if (minX >= maxX || minY >= maxY) yield break;
            int c0 = (int)Math.Floor((minX - ox) / w), c1 = (int)Math.Ceiling((maxX - ox) / w) - 1;
            for (int c = c0; c <= c1; c++)
            {
                int r0, r1;
                if (YAxis == YAxis.OSM) { r0 = (int)Math.Floor((oy - maxY) / h); r1 = (int)Math.Ceiling((oy - minY) / h) - 1; }
                else { r0 = (int)Math.Floor((minY - oy) / h); r1 = (int)Math.Ceiling((maxY - oy) / h) - 1; }
                for (int row = r0; row <= r1; row++)
                {
                    var x = ox + c * w;
                    var y = YAxis == YAxis.OSM ? oy - (row + 1) * h : oy + row * h;
                    yield return new TileInfo { Index = new TileIndex(c, row, level), Extent = new Extent(x, y, x + w, y + h) };
                }
            }
        }
    }
}

namespace BruTile.Predefined
{
    /// <summary>The web mercator (EPSG:3857) pyramid with 256 pixel tiles.</summary>
    public class GlobalSphericalMercator : TileSchema
    {
        private const double ScaleFactor = 78271.51696401953125;

        public GlobalSphericalMercator(string format = "png", YAxis yAxis = YAxis.OSM, int minZoomLevel = 0, int maxZoomLevel = 19, string name = null)
        {
            Name = name ?? "GlobalSphericalMercator";
            Format = format;
            YAxis = yAxis;
            Srs = "EPSG:3857";
            for (var level = minZoomLevel; level <= maxZoomLevel; level++)
                Resolutions[level] = new Resolution(level, 2 * ScaleFactor / (1 << level));
            OriginX = -ScaleFactor * 256;
            OriginY = -ScaleFactor * 256;
            Extent = new Extent(OriginX, OriginY, -OriginX, -OriginY);
            if (yAxis == YAxis.OSM) OriginY = -OriginY;
        }
    }
}

namespace BruTile.Cache
{
    public interface IPersistentCache<T>
    {
        void Add(TileIndex index, T tile);
        void Remove(TileIndex index);
        T Find(TileIndex index);
    }

    /// <summary>A cache that keeps nothing.</summary>
    public class NullCache : IPersistentCache<byte[]>
    {
        public void Add(TileIndex index, byte[] tile) { }
        public void Remove(TileIndex index) { }
        public byte[] Find(TileIndex index) => null;
    }
}
