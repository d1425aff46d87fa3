/*
 * Describes a layer fed by an XYZ tile service, holding the URL template, attribution text, server
 * nodes, tile size and zoom bounds. GetMapsuiLayer passes this object to
 * TileSourceHelper.GetXYZTileSource and hands the tile source to the base CreateTileLayer. The
 * result is kept in MapsuiLayer, so the work runs only once, on a worker thread.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using iSiMAN5.App.Controls.Map;
using Mapsui.Layers;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class XyzLayer : BaseLayer
    {
        private string _url;
        private string _attribution;
        private List<string> _serverNodes;
        private int? _tileSize;
        private int? _minZoom;
        private int? _maxZoom;

        #region Properties

        public string Url
        {
            get => _url;
            set
            {
                // The comparison is ordinal, so a URL that differs only in letter case is stored
                // and announced.
                if (string.Equals(_url, value, System.StringComparison.Ordinal))
                    return;
                _url = value;
                OnPropertyChanged(nameof(Url));
            }
        }
        public string Attribution
        {
            get => _attribution;
            set
            {
                if (string.Equals(_attribution, value, System.StringComparison.Ordinal))
                    return;
                _attribution = value;
                OnPropertyChanged(nameof(Attribution));
            }
        }
        public List<string> ServerNodes
        {
            get => _serverNodes;
            set
            {
                // Compares list references, so editing the existing list in place raises no
                // notification.
                if (Equals(ServerNodes, value))
                    return;
                _serverNodes = value;
                OnPropertyChanged(nameof(ServerNodes));
            }
        }
        public int? TileSize
        {
            get => _tileSize;
            set
            {
                if (_tileSize == value)
                    return;
                _tileSize = value;
                OnPropertyChanged(nameof(TileSize));
            }
        }
        /// <summary>
        /// The zoom bounds are nullable and are not compared with each other here.
        /// </summary>
        public int? MinZoom
        {
            get => _minZoom;
            set
            {
                if (_minZoom == value)
                    return;
                _minZoom = value;
                OnPropertyChanged(nameof(MinZoom));
            }
        }
        public int? MaxZoom
        {
            get => _maxZoom;
            set
            {
                if (_maxZoom == value)
                    return;
                _maxZoom = value;
                OnPropertyChanged(nameof(MaxZoom));
            }
        }

        #endregion

        public override LayerSource SourceType => LayerSource.XYZ;
        /// <summary>
        /// A layer is built only while MapsuiLayer is null. Later calls return that same layer
        /// without reading these settings again.
        /// </summary>
        public override async Task<ILayer> GetMapsuiLayer()
        {
            if (MapsuiLayer == null)
                MapsuiLayer = await Task.Run(CreateMapsuiLayer);
            return MapsuiLayer;
        }

        private ILayer CreateMapsuiLayer()
        {
            var tileSource = TileSourceHelper.GetXYZTileSource(this);
            return CreateTileLayer(tileSource);
        }
    }
}
