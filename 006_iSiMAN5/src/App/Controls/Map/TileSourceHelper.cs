/*
 * Builds BruTile tile sources for the map background: fixed URL templates for OpenStreetMap, Bing
 * and Google, tiled WMS-C requests against several public WMS endpoints, and sources read from
 * downloaded WMTS or WMS capabilities for user-configured layers. Every source built here gets the
 * same user agent string. The capability-based methods download synchronously, log any exception
 * and return null instead of throwing. The switch-based methods also return null for layer types
 * they don't handle, so callers must always expect a null source.
 */
using BruTile;
using BruTile.Cache;
using BruTile.Web;
using BruTile.Wmsc;
using BruTile.Wms;
using BruTile.Wmts;
using iSiMAN5.App.Model.Settings.Map;
using log4net;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace iSiMAN5.App.Controls.Map
{
    internal static class TileSourceHelper
    {
        /// <summary>
        /// A GUID formatted with "n" (32 hex digits, no hyphens), created once when the class is
        /// initialised, so every tile request of one run sends the same user agent and the next run
        /// sends a new one.
        /// </summary>
        private static readonly string _userAgent = Guid.NewGuid().ToString("n");

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Only OpenStreetMapDE gets the .de template; every other value, including non-OSM ones,
        /// falls to the .org template. Both use Spherical Mercator levels 0 to 19 with 256-pixel
        /// tiles and rotate {s} over the servers a, b and c.
        /// </summary>
        public static ITileSource GetOSMTileSource(PredefinedLayers type)
        {
            if(type == PredefinedLayers.OpenStreetMapDE)
            {
                return new HttpTileSource(new GlobalSphericalMercator(0,19, 256), "https://{s}.tile.openstreetmap.de/{z}/{x}/{y}.png", new[] { "a", "b", "c" }, null, type.ToString(), null, null, new Attribution("© OpenStreetMap contributors", "https://www.openstreetmap.de/faq.html"), _userAgent);
            }
            else
            { 
                return new HttpTileSource(new GlobalSphericalMercator(0, 19, 256), "https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png", new[] { "a", "b", "c" }, null, type.ToString(), null, null, new Attribution("© OpenStreetMap contributors", "https://www.openstreetmap.org/copyright"), _userAgent);
            }
        }

        public static ITileSource GetBingTileSource(PredefinedLayers type)
        {
            // Bing levels start at 1 and stop at 19, except the road layer, which goes to 20; the
            // letter chosen below is put in front of the quadkey in the tile URL.
            var maxLevel = 19;
            string layer ;
            switch (type)
            {                
                case PredefinedLayers.BingRoads:
                    maxLevel = 20;
                    layer = "r";
                    break;
                case PredefinedLayers.BingAerial:
                    layer = "a";
                    break;
                case PredefinedLayers.BingHybrid:
                    layer = "h";
                    break;
                default:
                    return null;
            }
            return new HttpTileSource(new GlobalSphericalMercator(1, maxLevel, 256), $"https://t{{s}}.tiles.virtualearth.net/tiles/{layer}{{quadkey}}.jpeg?g=517&token={{k}}", new[] { "0", "1", "2", "3", "4", "5", "6", "7" }, null, type.ToString(), null, null, new Attribution("© Microsoft", null), _userAgent);           
        }

        public static ITileSource GetNrwTileSource()
        {
            var url = "https://www.wms.nrw.de/geobasis/wms_nw_dop/?";
            var schema = new GlobalSphericalMercator(minZoomLevel: 0,maxZoomLevel:19, tileSize:256) { Format = "image/png" };
            
            var layer = new WmscRequest(url, schema, new[] { "nw_dop_rgb" },null, null, "1.3.0");
            return new HttpTileSource(schema, layer, PredefinedLayers.NrwDops.ToString(), userAgent: _userAgent);
        }

        public static ITileSource GetTopPlusOpenTileSource()
        {
            var url = "https://sgx.geodatenzentrum.de/wms_topplus_web_open/?styles";
            var schema = new GlobalSphericalMercator(minZoomLevel: 0, maxZoomLevel: 19, tileSize: 256) { Format = "image/png" };

            var layer = new WmscRequest(url, schema, new[] { "web" }, null, null, "1.3.0");
            return new HttpTileSource(schema, layer, PredefinedLayers.TopPlusOpen.ToString(), userAgent: _userAgent);
        }

        public static ITileSource GetGoogleTileSource(PredefinedLayers type)
        {
            string layer;
            // Only the letter before @ in lyrs differs between map, satellite, terrain and hybrid;
            // {s} rotates over servers 0 to 3, and the levels go up to 21.
            switch (type)
            {
                case PredefinedLayers.Google:
                    layer = $"https://mt{{s}}.google.com/maps/vt/lyrs=m@{GetGoogleVersion()}&hl=en&x={{x}}&y={{y}}&z={{z}}";
                    break;
                case PredefinedLayers.GoogleSatellite:
                    layer = $"https://mt{{s}}.google.com/maps/vt/lyrs=s@{GetGoogleVersion()}&hl=en&x={{x}}&y={{y}}&z={{z}}";
                    break;
                case PredefinedLayers.GoogleTerrain:
                    layer = $"https://mt{{s}}.google.com/maps/vt/lyrs=p@{GetGoogleVersion()}&hl=en&x={{x}}&y={{y}}&z={{z}}";
                    break;
                case PredefinedLayers.GoogleHybrid:
                    layer = $"https://mt{{s}}.google.com/maps/vt/lyrs=y@{GetGoogleVersion()}&hl=en&x={{x}}&y={{y}}&z={{z}}";
                    break;
                default:
                    return null;
            }
            return new HttpTileSource(new GlobalSphericalMercator(0, 21, 256), layer, new[] { "0", "1", "2", "3" }, null, type.ToString(), null, null, new Attribution("© Google", null), _userAgent);
        }

        /// <summary>
        /// Appends six zeros to the value from RandomHelper.RandomInteger(100, 999); for example
        /// 437 becomes "437000000". Each Google source built gets a fresh value.
        /// </summary>
        private static string GetGoogleVersion() => CalroNia.Wpf.Tools.RandomHelper.RandomInteger(100, 999) + "000000";

        public static ITileSource GetSachsenTileSource()
        {
            try
            {
                var url = "https://geoportal.sachsen.de/portal/arcgis_wmts_capabilities/wmts_geosn_dop-rgb.xml";
                // Blocks on .Result until the capabilities document has been downloaded; a network
                // or parse failure is caught, logged and turned into null.
                using (var httpClient = new HttpClient())
                using (var stream = httpClient.GetStreamAsync(url).Result)
                {
                    // Of all the tile matrix sets in the capabilities, only the one with
                    // identifier sn_dop_020(grid_3857) is used; null if it is absent.
                    return WmtsParser.Parse(stream).FirstOrDefault(x => x.Schema is WmtsTileSchema schema && schema.Identifier == "sn_dop_020(grid_3857)");
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }

        public static ITileSource GetNiedersachsenTileSource()
        {
            var url = "https://www.geobasisdaten.niedersachsen.de/doorman/noauth/wms_ni_dop?";
            var schema = new GlobalSphericalMercator(minZoomLevel: 0, maxZoomLevel: 19, tileSize: 256) { Format = "image/png" };
            var layer = new WmscRequest(url, schema, new[] { "dop20" }, null, new Dictionary<string, string> { { "transparent", "true" } }, "1.3.0");
            return new HttpTileSource(schema, layer, PredefinedLayers.NiedersachsenDops.ToString(), userAgent: _userAgent);
        }

        /// <summary>
        /// A missing minimum zoom, maximum zoom or tile size falls back to 0, 19 and 256; an empty
        /// or null attribution text leaves the attribution unset.
        /// </summary>
        public static ITileSource GetXYZTileSource(XyzLayer layer)
        {
            Attribution attribution = default;
            if (!string.IsNullOrEmpty(layer.Attribution))
            {
                attribution = new Attribution(layer.Attribution);
            }
            return new HttpTileSource(new GlobalSphericalMercator(layer.MinZoom ?? 0, layer.MaxZoom ?? 19, layer.TileSize ?? 256), layer.Url, layer.ServerNodes, null, layer.Name, null, null, attribution, _userAgent);
        }

        public static ITileSource GetWMTSTileSource(WmtsLayer layer)
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (var stream = httpClient.GetStreamAsync(layer.Url).Result)
                {
                    // The match key is the identifier, SRS and format joined without separators,
                    // so identifier "g", SRS "EPSG:3857" and format "image/png" match only a
                    // stored Layers value of "gEPSG:3857image/png". The first match wins; no match
                    // gives null.
                    return WmtsParser.Parse(stream)
                        .Where(x => x.Schema is WmtsTileSchema schema && (schema.Identifier + schema.Srs + schema.Format) == layer.Layers).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }

        public static ITileSource GetWMSTileSource(WmsLayer layer)
        {
            try
            {
                // Any exception, including the one First throws when the server lists no GetMap
                // formats, is caught below and turns into null.
                var wmsCapabilities = GetWmsCapabilities(layer.Url, layer.Username, layer.Password);
                var desiredMimeType = "image/png";
                var mimeTypes = wmsCapabilities.Capability.Request.GetMap.Format;
                if (!mimeTypes.Contains(desiredMimeType))
                {
                    desiredMimeType = mimeTypes.First();
                }
                // Walks the layer tree depth first, parent before children, and takes the first
                // layer whose Name equals the configured one; a duplicate name deeper in the tree
                // is never reached.
                var wmsLayer = wmsCapabilities.Capability.Layer.FlattenPreOrder(x => x.ChildLayers).Where(x => x.Name == layer.Layers).FirstOrDefault();

                if (wmsLayer is null)
                {
                    return null;
                }
                Attribution attribution = null;
                if (wmsLayer.Attribution?.Title is { Length: > 0} title)
                {
                    attribution = new Attribution(title, wmsLayer.Attribution?.OnlineResource?.Href);
                }

                var schema = new GlobalSphericalMercator(layer.MinZoom ?? 0, layer.MaxZoom ?? 19, 256) { Format = desiredMimeType };

                var url = layer.Url;
                if (!url.Contains("?"))
                {
                    url = $"{url}?";
                }
                var overrideParams = new Dictionary<string, string>();
                if (layer.TransparentBackground is true)
                {
                    overrideParams.Add("transparent", "true");
                }
                // Sends one empty style for the single layer and uses the version the server
                // reported, not a fixed one; tiles are then downloaded through TileFetcher with
                // the shared user agent and the configured credentials.
                var request = new WmscRequest(url, schema, new[] { wmsLayer.Name }, new[] { "" }, overrideParams, wmsCapabilities.Version.VersionString);
                var tileFetcher = new TileFetcher(_userAgent, layer.Username, layer.Password);

                return new HttpTileSource(schema, request, layer.Name, null, tileFetcher.FetchTile, attribution);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }

        public static WmsCapabilities GetWmsCapabilities(string url, string username, string password)
        {
            ICredentials credentials = null;
            // Credentials are only created when both username and password are non-empty;
            // otherwise the request is anonymous.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                credentials = new NetworkCredential(username, password);
            }
            var wmsCapabilities = new WmsCapabilities(url, credentials);
            // If the reply carries an exception report whose version differs from the parsed
            // version, the capabilities are requested once more with that version pinned, and the
            // second result is returned unchecked.
            if (wmsCapabilities.ServiceExceptionReport is not null && wmsCapabilities.ServiceExceptionReport.ServiceExceptions.Count > 0 && wmsCapabilities.Version.VersionString != wmsCapabilities.ServiceExceptionReport.Version)
            {
                if (!url.Contains("?"))
                {
                    url = $"{url}?";
                }
                else if (!url.EndsWith("&") && !url.EndsWith("?"))
                {
                    url = $"{url}&";
                }
                url = $"{url}VERSION={wmsCapabilities.ServiceExceptionReport.Version}";
                wmsCapabilities = new WmsCapabilities(url, credentials);
            }

            return wmsCapabilities;
        }
    }
}
