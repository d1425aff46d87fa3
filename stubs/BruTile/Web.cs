// Stand-in for package BruTile (2.x/3.x API): HTTP tile sources and WMS-C requests build the tile URLs
// the servers expect; fetching is a plain HTTP download (no cache, no throttling).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using BruTile.Cache;

namespace BruTile.Web
{
    public interface IRequest
    {
        Uri GetUri(TileInfo info);
    }

    /// <summary>URL template with {x} {y} {z} {s} {k} and {quadkey} placeholders.</summary>
    public class BasicRequest : IRequest
    {
        private readonly string _urlFormatter;
        private readonly List<string> _serverNodes;
        private readonly string _apiKey;
        private int _nodeCounter;

        public BasicRequest(string urlFormatter, IEnumerable<string> serverNodes = null, string apiKey = null)
        {
            _urlFormatter = urlFormatter;
            _serverNodes = serverNodes?.ToList();
            _apiKey = apiKey;
        }

        public Uri GetUri(TileInfo info)
        {
            var url = new StringBuilder(_urlFormatter);
            url.Replace("{x}", info.Index.Col.ToString(CultureInfo.InvariantCulture));
            url.Replace("{y}", info.Index.Row.ToString(CultureInfo.InvariantCulture));
            url.Replace("{z}", info.Index.Level.ToString(CultureInfo.InvariantCulture));
            url.Replace("{quadkey}", QuadKey(info.Index));
            url.Replace("{k}", _apiKey ?? "");
            if (_serverNodes != null && _serverNodes.Count > 0)
                url.Replace("{s}", _serverNodes[_nodeCounter++ % _serverNodes.Count]);
            return new Uri(url.ToString());
        }

        internal static string QuadKey(TileIndex index)
        {
            var key = new StringBuilder();
            for (var i = index.Level; i > 0; i--)
            {
                var digit = 0;
                var mask = 1 << (i - 1);
                if ((index.Col & mask) != 0) digit++;
                if ((index.Row & mask) != 0) digit += 2;
                key.Append(digit);
            }
            return key.ToString();
        }
    }

    public class HttpTileSource : ITileSource
    {
        private readonly IRequest _request;
        private readonly Func<Uri, byte[]> _fetchTile;
        private readonly IPersistentCache<byte[]> _cache;

        public HttpTileSource(ITileSchema tileSchema, string urlFormatter, IEnumerable<string> serverNodes = null,
            string apiKey = null, string name = null, IPersistentCache<byte[]> persistentCache = null,
            Func<Uri, byte[]> tileFetcher = null, Attribution attribution = null, string userAgent = null)
            : this(tileSchema, new BasicRequest(urlFormatter, serverNodes, apiKey), name, persistentCache, tileFetcher, attribution, userAgent)
        {
        }

        public HttpTileSource(ITileSchema tileSchema, IRequest request, string name = null,
            IPersistentCache<byte[]> persistentCache = null, Func<Uri, byte[]> tileFetcher = null,
            Attribution attribution = null, string userAgent = null)
        {
            Schema = tileSchema;
            _request = request;
            Name = name ?? "";
            _cache = persistentCache ?? new NullCache();
            Attribution = attribution ?? new Attribution();
            UserAgent = userAgent;
            _fetchTile = tileFetcher ?? Download;
        }

        public ITileSchema Schema { get; }
        public string Name { get; set; }
        public Attribution Attribution { get; set; }
        public string UserAgent { get; }

        public Uri GetUri(TileInfo tileInfo) => _request.GetUri(tileInfo);

        public byte[] GetTile(TileInfo tileInfo)
        {
            var bytes = _cache.Find(tileInfo.Index);
            if (bytes != null) return bytes;
            bytes = _fetchTile(_request.GetUri(tileInfo));
            if (bytes != null) _cache.Add(tileInfo.Index, bytes);
            return bytes;
        }

        private byte[] Download(Uri uri)
        {
            using (var client = new HttpClient())
            {
                if (!string.IsNullOrEmpty(UserAgent)) client.DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
                return client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            }
        }
    }
}

namespace BruTile.Wmsc
{
    /// <summary>A WMS GetMap request per tile, the bounding box taken from the tile's extent.</summary>
    public class WmscRequest : Web.IRequest
    {
        private readonly string _baseUrl;
        private readonly ITileSchema _schema;
        private readonly List<string> _layers;
        private readonly List<string> _styles;
        private readonly IDictionary<string, string> _customParameters;
        private readonly string _version;

        public WmscRequest(string baseUrl, ITileSchema schema, IEnumerable<string> layers, IEnumerable<string> styles = null,
            IDictionary<string, string> customParameters = null, string version = null)
        {
            _baseUrl = baseUrl;
            _schema = schema;
            _layers = layers?.ToList() ?? new List<string>();
            _styles = styles?.ToList() ?? new List<string>();
            _customParameters = customParameters ?? new Dictionary<string, string>();
            _version = version ?? "1.1.1";
        }

        public Uri GetUri(TileInfo info)
        {
            var res = _schema.Resolutions[info.Index.Level];
            var url = new StringBuilder(_baseUrl);
            if (!_baseUrl.Contains("?")) url.Append('?');
            else if (!_baseUrl.EndsWith("&") && !_baseUrl.EndsWith("?")) url.Append('&');
            var crsKey = _version.StartsWith("1.3") ? "CRS" : "SRS";
            url.Append("SERVICE=WMS&REQUEST=GetMap&VERSION=").Append(_version);
            url.Append("&LAYERS=").Append(Uri.EscapeDataString(string.Join(",", _layers)));
            url.Append("&STYLES=").Append(Uri.EscapeDataString(string.Join(",", _styles)));
            url.Append("&FORMAT=").Append(Uri.EscapeDataString(_schema.Format ?? "image/png"));
            url.Append('&').Append(crsKey).Append('=').Append(_schema.Srs);
            url.Append("&WIDTH=").Append(res.TileWidth).Append("&HEIGHT=").Append(res.TileHeight);
            url.Append("&BBOX=").Append(string.Join(",", new[] { info.Extent.MinX, info.Extent.MinY, info.Extent.MaxX, info.Extent.MaxY }
                .Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            foreach (var p in _customParameters)
                url.Append('&').Append(p.Key).Append('=').Append(Uri.EscapeDataString(p.Value));
            return new Uri(url.ToString());
        }
    }
}
