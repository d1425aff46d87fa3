// Stand-in for package Nominatim.API (not served here): forward geocoding through a Nominatim server's
// /search endpoint (format jsonv2). The base URL is passed in or taken from the appSettings key "NominatimUrl"
// (falling back to the public OpenStreetMap server, as the package does).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nominatim.API.Models;

namespace Nominatim.API.Models
{
    public struct BoundingBox
    {
        public double minLatitude { get; set; }
        public double maxLatitude { get; set; }
        public double minLongitude { get; set; }
        public double maxLongitude { get; set; }
    }

    public class ForwardGeocodeRequest
    {
        public string queryString { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string CountryCodeSearch { get; set; }
        public string AcceptLanguage { get; set; }
        public bool? BreakdownAddressElements { get; set; }
        public int? LimitResults { get; set; }
        public bool? DedupeResults { get; set; }
    }

    public class GeocodeResponse
    {
        public long PlaceID { get; set; }
        public string OSMType { get; set; }
        public long OSMID { get; set; }
        public BoundingBox? BoundingBox { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string ClassType { get; set; }
        public string WhatEver { get; set; }
        public double Importance { get; set; }
        public Dictionary<string, string> Address { get; set; }
    }
}

namespace Nominatim.API.Geocoders
{
    public class ForwardGeocoder
    {
        private const string PublicUrl = "https://nominatim.openstreetmap.org/search";
        private static readonly HttpClient Client = CreateClient();

        /// <summary>The URL used when none is passed in.</summary>
        public static string DefaultUrl { get; set; } = ConfigurationManager.AppSettings["NominatimUrl"] ?? PublicUrl;

        private readonly string _url;

        public ForwardGeocoder(string url = null)
        {
            _url = string.IsNullOrEmpty(url) ? DefaultUrl : url;
        }

        public async Task<GeocodeResponse[]> Geocode(ForwardGeocodeRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrEmpty(request.queryString) && string.IsNullOrEmpty(request.StreetAddress) && string.IsNullOrEmpty(request.City)
                && string.IsNullOrEmpty(request.PostalCode) && string.IsNullOrEmpty(request.Country))
                throw new ArgumentException("A query string or an address element is needed.", nameof(request));
            var json = await Client.GetStringAsync(BuildUrl(request)).ConfigureAwait(false);
            return Parse(json);
        }

        internal string BuildUrl(ForwardGeocodeRequest r)
        {
            var query = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("format", "jsonv2") };
            void Add(string key, string value) { if (!string.IsNullOrEmpty(value)) query.Add(new KeyValuePair<string, string>(key, value)); }
            Add("q", r.queryString);
            Add("street", r.StreetAddress);
            Add("city", r.City);
            Add("county", r.County);
            Add("state", r.State);
            Add("country", r.Country);
            Add("postalcode", r.PostalCode);
            Add("countrycodes", r.CountryCodeSearch);
            Add("accept-language", r.AcceptLanguage);
            if (r.BreakdownAddressElements.HasValue) Add("addressdetails", r.BreakdownAddressElements.Value ? "1" : "0");
            if (r.LimitResults.HasValue) Add("limit", r.LimitResults.Value.ToString(CultureInfo.InvariantCulture));
            if (r.DedupeResults.HasValue) Add("dedupe", r.DedupeResults.Value ? "1" : "0");
            var separator = _url.Contains("?") ? "&" : "?";
            return _url + separator + string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
        }

        /// <summary>Reads a jsonv2 (or json) search answer; "boundingbox" is [minlat, maxlat, minlon, maxlon].</summary>
        internal static GeocodeResponse[] Parse(string json)
        {
            return JArray.Parse(json).OfType<JObject>().Select(o =>
            {
                var box = o["boundingbox"] as JArray;
                return new GeocodeResponse
                {
                    PlaceID = (long?)o["place_id"] ?? 0,
                    OSMType = (string)o["osm_type"],
                    OSMID = (long?)o["osm_id"] ?? 0,
                    Latitude = Number(o["lat"]),
                    Longitude = Number(o["lon"]),
                    DisplayName = (string)o["display_name"],
                    Category = (string)o["category"] ?? (string)o["class"],
                    ClassType = (string)o["class"] ?? (string)o["category"],
                    WhatEver = (string)o["type"],
                    Importance = o["importance"] == null ? 0 : Number(o["importance"]),
                    Address = (o["address"] as JObject)?.Properties().ToDictionary(p => p.Name, p => (string)p.Value),
                    BoundingBox = box != null && box.Count == 4
                        ? new BoundingBox { minLatitude = Number(box[0]), maxLatitude = Number(box[1]), minLongitude = Number(box[2]), maxLongitude = Number(box[3]) }
                        : (BoundingBox?)null
                };
            }).ToArray();
        }

        private static double Number(JToken token) =>
            token == null || token.Type == JTokenType.Null ? 0 : double.Parse(token.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);

        private static HttpClient CreateClient()
        {
            var client = new HttpClient();
            // Nominatim's usage policy asks for an identifying user agent.
            client.DefaultRequestHeaders.UserAgent.ParseAdd("Nominatim.API/stand-in");
            return client;
        }
    }
}
