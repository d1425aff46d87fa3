/*
 * Exposes a public feature and style API over an internal DataLayer, and routes feature events
 * back into it. Public methods silently drop bad input (null or empty strings, null objects,
 * out-of-range indexes). Operations that reach the bridge then call Bridge.EnsureInitialized
 * before passing a URL, GeoJSON text or style options to the DataLayer. The internal Forward*
 * methods hand feature add, remove and mouse events, each carrying geometry JSON, id and
 * properties JSON, straight to the matching DataLayer method. Counting, lookup, removal and
 * clearing work on DataLayer.Features without calling EnsureInitialized.
 */
namespace Calvobex.GoogleMap.DataLayers
{
    public abstract class DataLayerBase
    {
        /// <summary>
        /// The single DataLayer that every member delegates to; it is set once by the constructor
        /// and never replaced.
        /// </summary>
        private readonly DataLayer dataLayer;

        /// <summary>
        /// Internal, so subclasses can only be created inside this assembly.
        /// </summary>
        internal DataLayerBase(DataLayer dataLayer)
        {
            this.dataLayer = dataLayer;
        }

        /// <summary>
        /// Forward* methods do no checks of their own, so the JSON strings and id reach the
        /// DataLayer exactly as received.
        /// </summary>
        internal void ForwardFeatureAdd(string extendedGeometryJson, string id, string propertiesJson)
        {
            dataLayer.AddFeature(extendedGeometryJson, id, propertiesJson);
        }

        internal void ForwardFeatureRemove(string extendedGeometryJson, string id, string propertiesJson)
        {
            dataLayer.ReportRemovedFeature(extendedGeometryJson, id, propertiesJson);
        }

        /// <summary>
        /// Only the click forward carries a mouse button; the other mouse forwards pass only the
        /// screen (x, y) and map (lat, lng) positions.
        /// </summary>
        internal void ForwardFeatureMouseClick(string extendedGeometryJson, string id, string propertiesJson, double x, double y, double lat, double lng, Events.MouseButtonOption btn)
        {
            dataLayer.RaiseMouseClick(extendedGeometryJson, id, propertiesJson, x, y, lat, lng, btn);
        }

        internal void ForwardFeatureMouseDoubleClick(string extendedGeometryJson, string id, string propertiesJson, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseDoubleClick(extendedGeometryJson, id, propertiesJson, x, y, lat, lng);
        }

        internal void ForwardFeatureMouseDown(string extendedGeometryJson, string id, string propertiesJson, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseMouseDown(extendedGeometryJson, id, propertiesJson, x, y, lat, lng);
        }

        internal void ForwardFeatureMouseOut(string extendedGeometryJson, string id, string propertiesJson, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseMouseOut(extendedGeometryJson, id, propertiesJson, x, y, lat, lng);
        }

        internal void ForwardFeatureMouseOver(string extendedGeometryJson, string id, string propertiesJson, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseMouseOver(extendedGeometryJson, id, propertiesJson, x, y, lat, lng);
        }

        internal void ForwardFeatureMouseUp(string extendedGeometryJson, string id, string propertiesJson, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseMouseUp(extendedGeometryJson, id, propertiesJson, x, y, lat, lng);
        }

        public void LoadGeoJsonFromWeb(string url)
        {
            // A null or empty URL returns before initialization, so nothing reaches the bridge.
            if (string.IsNullOrEmpty(url))
                return;

            dataLayer.Bridge.EnsureInitialized();
            // The URL string itself, not any downloaded content, is what gets passed on.
            dataLayer.NotifyInfo(url);
        }

        public void LoadGeoJsonFromFile(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return;

            // The file is read before EnsureInitialized, so a missing or unreadable file throws
            // here without touching the bridge; the whole content is then passed on as one string.
            var geoJson = System.IO.File.ReadAllText(fullPath);

            dataLayer.Bridge.EnsureInitialized();
            dataLayer.NotifyInfo(geoJson);
        }

        public string ExportDataFeatureCollectionToGeoJsonString()
        {
            dataLayer.Bridge.EnsureInitialized();

            return dataLayer.SerializeFeatures();
        }

        public void AddDataFeature(DataFeature dataFeature)
        {
            if (dataFeature == null)
                return;
            // A feature with no geometry is dropped just like a null feature, before any
            // serialization.
            if (dataFeature.Geometry == null)
                return;

            dataLayer.Bridge.EnsureInitialized();
            var geoJsonString = dataLayer.SerializeFeature(dataFeature);
            dataLayer.NotifyInfo(geoJsonString);
        }

        public int GetDataFeatureCollectionCount()
        {
            // Reads the local Features list directly, without initializing the bridge.
            return dataLayer.Features.Count;
        }

        public DataFeature GetDataFeature(int idx)
        {
            if (idx < 0)
                return null;

            // Out-of-range reads return null instead of throwing: with 3 features, indexes 0 to 2
            // return items while -1 and 3 return null.
            return idx >= dataLayer.Features.Count ? null : dataLayer.Features[idx];
        }

        public void RemoveDataFeature(int idx)
        {
            // Invalid indexes return silently, so the caller gets no signal that nothing was
            // removed.
            if (idx < 0 || idx >= dataLayer.Features.Count)
                return;

            dataLayer.RemoveFeature(idx);
        }

        public void ClearDataFeatures()
        {
            dataLayer.RemoveAllFeatures();
        }

        public void OverrideStyle(int dataFeatureIndex, StyleOptions styleOptions)
        {
            // Both the index and the options must be valid; if either check fails, the method
            // returns before initialization.
            if (dataFeatureIndex < 0 || dataFeatureIndex >= dataLayer.Features.Count)
                return;
            if (styleOptions == null)
                return;

            dataLayer.Bridge.EnsureInitialized();
            dataLayer.SetFeatureStyle(dataFeatureIndex, styleOptions);
        }

        public void SetStyle(StyleOptions styleOptions)
        {
            if (styleOptions == null)
                return;

            dataLayer.Bridge.EnsureInitialized();
            dataLayer.SetDefaultStyle(styleOptions);
        }

        public void RevertStyle(int dataFeatureIndex)
        {
            if (dataFeatureIndex < 0)
                return;
            if (dataFeatureIndex >= dataLayer.Features.Count)
                return;

            dataLayer.Bridge.EnsureInitialized();
            // Reverting passes only the index to SetFeatureIndex; no style options are involved.
            dataLayer.SetFeatureIndex(dataFeatureIndex);
        }

        public StyleOptions GetStyle()
        {
            dataLayer.Bridge.EnsureInitialized();

            return dataLayer.GetDefaultStyle();
        }
    }
}
