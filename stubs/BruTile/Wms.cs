// Stand-in for package BruTile (BruTile.Wms): fetches and reads a WMS GetCapabilities document
// (version, GetMap formats, the layer tree with CRS/SRS and attribution, a service exception report).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace BruTile.Wms
{
    public class WmsVersion
    {
        public WmsVersion(string versionString) { VersionString = versionString ?? ""; }
        public string VersionString { get; }
    }

    public class OnlineResource { public string Href { get; set; } }

    public class LayerAttribution
    {
        public string Title { get; set; }
        public OnlineResource OnlineResource { get; set; }
    }

    public class OperationType
    {
        public List<string> Format { get; } = new List<string>();
    }

    public class Request
    {
        public OperationType GetMap { get; set; } = new OperationType();
    }

    public class Layer
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Abstract { get; set; }
        public List<string> CRS { get; } = new List<string>();
        public List<string> SRS { get; } = new List<string>();
        public LayerAttribution Attribution { get; set; }
        public List<Layer> ChildLayers { get; } = new List<Layer>();
    }

    public class Capability
    {
        public Request Request { get; set; } = new Request();
        public Layer Layer { get; set; } = new Layer();
    }

    public class ServiceException { public string Code { get; set; } public string Value { get; set; } }

    public class ServiceExceptionReport
    {
        public string Version { get; set; }
        public List<ServiceException> ServiceExceptions { get; } = new List<ServiceException>();
    }

    public class WmsCapabilities
    {
        /// <summary>Requests GetCapabilities from the server at url (SERVICE and REQUEST are added when missing).</summary>
        public WmsCapabilities(string url, ICredentials credentials = null)
            : this(Download(url, credentials))
        {
        }

        public WmsCapabilities(Stream stream) : this(XDocument.Load(stream)) { }

        public WmsCapabilities(XDocument doc)
        {
            var root = doc.Root ?? throw new ArgumentException("Empty capabilities document");
            if (root.Name.LocalName == "ServiceExceptionReport")
            {
                ServiceExceptionReport = new ServiceExceptionReport { Version = (string)root.Attribute("version") };
                foreach (var e in Children(root, "ServiceException"))
                    ServiceExceptionReport.ServiceExceptions.Add(new ServiceException { Code = (string)e.Attribute("code"), Value = e.Value.Trim() });
                Version = new WmsVersion((string)root.Attribute("version"));
                return;
            }

            Version = new WmsVersion((string)root.Attribute("version"));
            var capability = Child(root, "Capability");
            if (capability == null) return;
            var getMap = Child(Child(capability, "Request"), "GetMap");
            if (getMap != null)
                Capability.Request.GetMap.Format.AddRange(Children(getMap, "Format").Select(f => f.Value.Trim()));
            var layer = Child(capability, "Layer");
            if (layer != null) Capability.Layer = ReadLayer(layer);
        }

        public WmsVersion Version { get; }
        public Capability Capability { get; } = new Capability();
        public ServiceExceptionReport ServiceExceptionReport { get; }

        private static Layer ReadLayer(XElement e)
        {
            var layer = new Layer
            {
                Name = Child(e, "Name")?.Value.Trim(),
                Title = Child(e, "Title")?.Value.Trim(),
                Abstract = Child(e, "Abstract")?.Value.Trim()
            };
            layer.CRS.AddRange(Children(e, "CRS").Select(c => c.Value.Trim()));
            layer.SRS.AddRange(Children(e, "SRS").SelectMany(c => c.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
            var attribution = Child(e, "Attribution");
            if (attribution != null)
            {
                var href = Child(attribution, "OnlineResource")?.Attributes().FirstOrDefault(a => a.Name.LocalName == "href")?.Value;
                layer.Attribution = new LayerAttribution { Title = Child(attribution, "Title")?.Value.Trim(), OnlineResource = new OnlineResource { Href = href } };
            }
            layer.ChildLayers.AddRange(Children(e, "Layer").Select(ReadLayer));
            return layer;
        }

        private static XElement Child(XElement e, string name) => e?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
        private static IEnumerable<XElement> Children(XElement e, string name) => e.Elements().Where(x => x.Name.LocalName == name);

        private static XDocument Download(string url, ICredentials credentials)
        {
            var lower = url.ToLowerInvariant();
            if (!url.Contains("?")) url += "?";
            else if (!url.EndsWith("&") && !url.EndsWith("?")) url += "&";
            if (!lower.Contains("service=")) url += "SERVICE=WMS&";
            if (!lower.Contains("request=")) url += "REQUEST=GetCapabilities&";
            using (var client = new WebClient { Credentials = credentials })
            using (var stream = client.OpenRead(url.TrimEnd('&')))
                return XDocument.Load(stream);
        }
    }
}
