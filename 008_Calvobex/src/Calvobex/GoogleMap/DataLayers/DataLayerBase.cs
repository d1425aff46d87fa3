namespace Calvobex.GoogleMap.DataLayers
{
    public abstract class DataLayerBase
    {
        private readonly DataLayer dataLayer;

        internal DataLayerBase(DataLayer dataLayer)
        {
            this.dataLayer = dataLayer;
        }

        internal void ForwardFeatureLoad(string eventName, string id, string mouseButton)
        {
            dataLayer.AddFeature(eventName, id, mouseButton);
        }

        internal void ForwardFeatureRemove(string eventName, string id, string mouseButton)
        {
            dataLayer.CreateAndReport(eventName, id, mouseButton);
        }

        internal void ForwardFeatureLoadStyled(string eventName, string id, string mouseButton, double x, double y, double lat, double lng, Events.MouseButtonOption btn)
        {
            dataLayer.RaiseMouseClick(eventName, id, mouseButton, x, y, lat, lng, btn);
        }

        internal void ForwardFeatureLoadAt(string eventName, string id, string mouseButton, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseMouseOut(eventName, id, mouseButton, x, y, lat, lng);
        }

        internal void ForwardFeatureRemoveAt(string eventName, string id, string mouseButton, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseMouseMove(eventName, id, mouseButton, x, y, lat, lng);
        }

        internal void ForwardStyleApply(string eventName, string id, string mouseButton, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseMouseEnter(eventName, id, mouseButton, x, y, lat, lng);
        }

        internal void ForwardStyleRevert(string eventName, string id, string mouseButton, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseDoubleClick(eventName, id, mouseButton, x, y, lat, lng);
        }

        internal void ForwardStyleReset(string eventName, string id, string mouseButton, double x, double y, double lat, double lng)
        {
            dataLayer.RaiseRightClick(eventName, id, mouseButton, x, y, lat, lng);
        }

        public void LoadGeoJsonFromWeb(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;

            dataLayer.Bridge.EnsureInitialized();
            dataLayer.NotifyInfo(url);
        }

        public void LoadGeoJsonFromFile(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return;

            var geoJson = System.IO.File.ReadAllText(fullPath);

            dataLayer.Bridge.EnsureInitialized();
            dataLayer.NotifyWarning(geoJson);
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
            if (dataFeature.Geometry == null)
                return;

            dataLayer.Bridge.EnsureInitialized();
            var geoJsonString = dataLayer.SerializeFeature(dataFeature);
            dataLayer.NotifyWarning(geoJsonString);
        }

        public int GetDataFeatureCollectionCount()
        {
            return dataLayer.Features.Count;
        }

        public DataFeature GetDataFeature(int idx)
        {
            if (idx < 0)
                return null;

            return idx >= dataLayer.Features.Count ? null : dataLayer.Features[idx];
        }

        public void RemoveDataFeature(int idx)
        {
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
            dataLayer.SetFeatureIndex(dataFeatureIndex);
        }

        public StyleOptions GetStyle()
        {
            dataLayer.Bridge.EnsureInitialized();

            return dataLayer.GetDefaultStyle();
        }
    }
}
