/*
 * Creates and exposes the WPF data-layer wrapper for a manager that is also passed to the base
 * service.
 */
using System.Web;
using System.Windows;
using Calvobex.GoogleMap;
using System.Xml.Serialization;
using System.Windows.Controls;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.Maps;
using Calvobex.GoogleMap.Maps.Wpf;


namespace Calvobex.GoogleMap.DataLayers.Wpf
{
    /// <summary>
    /// 数据图层服务。
    /// </summary>
    public class DataLayerService : DataLayerServiceBase
    {
        DataLayer dataLayer;

        /// <summary>
        /// 获取数据图层。
        /// </summary>
        public DataLayer DataLayer { get => dataLayer; private set => dataLayer = value; }

        /// <summary>
        /// The same impl goes to both the base and the wrapper. The wrapper's constructor installs
        /// its callbacks on impl, so they are in place as soon as the service exists.
        /// </summary>
        internal DataLayerService(BridgeSettings settings, global::DataLayer impl) : base(settings, impl)
        {
            this.DataLayer = new DataLayer(impl);
        }
    }
}
