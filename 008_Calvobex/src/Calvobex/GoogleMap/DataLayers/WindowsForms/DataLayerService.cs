/*
 * Ties a data-layer manager to a service: the manager is passed to the base service along with the
 * bridge settings and is also wrapped in a DataLayer exposed read-only to callers.
 */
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

        /// <summary>
        /// The same manager object reaches both the base class and the new DataLayer, so both work
        /// on one shared manager.
        /// </summary>
        internal DataLayerService(BridgeSettings settings, global::DataLayer dataLayerManager)
                : base(settings, dataLayerManager)
        {
            this.DataLayer = new DataLayer(dataLayerManager);
        }
        
        #endregion Constructors
    }
}
