/*
 * Describes a layer fed by a WMTS service through its URL and layer selection text. It builds the
 * Mapsui layer once, on a worker thread, from TileSourceHelper.GetWMTSTileSource and the base
 * CreateTileLayer, and caches it in MapsuiLayer.
 */
using System.Threading.Tasks;
using iSiMAN5.App.Controls.Map;
using Mapsui.Layers;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class WmtsLayer : BaseLayer
    {
        private string _url;
        private string _layers;

        #region Properties

        public string Url
        {
            get => _url;
            set
            {
                if (string.Equals(_url, value, System.StringComparison.Ordinal))
                    return;
                _url = value;
                OnPropertyChanged(nameof(Url));
            }
        }
        /// <summary>
        /// Kept as a single string; nothing here parses it.
        /// </summary>
        public string Layers
        {
            get => _layers;
            set
            {
                if (string.Equals(_layers, value, System.StringComparison.Ordinal))
                    return;
                _layers = value;
                OnPropertyChanged(nameof(Layers));
            }
        }

        #endregion

        public override LayerSource SourceType => LayerSource.WMTS;

        /// <summary>
        /// Once a layer is cached, Url and Layers are not read again.
        /// </summary>
        public override async Task<ILayer> GetMapsuiLayer()
        {
            if (MapsuiLayer == null)
                MapsuiLayer = await Task.Run(CreateMapsuiLayer);
            return MapsuiLayer;
        }

        private ILayer CreateMapsuiLayer()
        {
            var tileSource = TileSourceHelper.GetWMTSTileSource(this);
            return CreateTileLayer(tileSource);
        }
    }
}
