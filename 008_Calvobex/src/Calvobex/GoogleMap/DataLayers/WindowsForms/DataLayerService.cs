using Calvobex.GoogleMap.DataLayers.Geometries;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace Calvobex.GoogleMap.DataLayers.WindowsForms
{
    public class DataLayerService : DataLayerServiceBase
    {
        private DataLayer dataLayer;

        public DataLayer DataLayer
        {
            get
            {
                return this.dataLayer;
            }
            private set
            {
                this.dataLayer= value;
            }
        }

        #region Constructors

        internal DataLayerService(BridgeSettings browser, global::DataLayer mapControl)
                : base(browser, mapControl)
        {
            this.DataLayer = new DataLayer(mapControl);
        }
        
        #endregion Constructors
    }
}
