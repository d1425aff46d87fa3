/*
 * Describes a layer fed by a WMS service: its URL, zoom bounds, requested layers, background
 * transparency and credentials. The whole object goes to TileSourceHelper.GetWMSTileSource. The
 * resulting tile source becomes a Mapsui layer through the base CreateTileLayer. The layer is
 * built once, on a worker thread, and cached in MapsuiLayer.
 */
using System.Threading.Tasks;
using iSiMAN5.App.Controls.Map;
using Mapsui.Layers;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class WmsLayer : BaseLayer
    {
        private string _url;
        private int? _minZoom;
        private int? _maxZoom;
        private string _layers;
        private bool _transparentBackground;
        private string _username;
        private string _password;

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
        public bool TransparentBackground
        {
            get => _transparentBackground;
            set
            {
                if (_transparentBackground == value)
                    return;
                _transparentBackground = value;
                OnPropertyChanged(nameof(TransparentBackground));
            }
        }
        /// <summary>
        /// The comparison is ordinal, as it is for Password, so a change of letter case alone is
        /// stored and announced.
        /// </summary>
        public string Username
        {
            get => _username;
            set
            {
                if (string.Equals(_username, value, System.StringComparison.Ordinal))
                    return;
                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }
        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, System.StringComparison.Ordinal))
                    return;
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        #endregion

        public override LayerSource SourceType => LayerSource.WMS;

        /// <summary>
        /// Only the first build that returns a layer reads these settings; after that the layer in
        /// MapsuiLayer is returned as is.
        /// </summary>
        public override async Task<ILayer> GetMapsuiLayer()
        {
            if (MapsuiLayer == null)
                MapsuiLayer = await Task.Run(CreateMapsuiLayer);
            return MapsuiLayer;
        }

        private ILayer CreateMapsuiLayer()
        {
            var tileSource = TileSourceHelper.GetWMSTileSource(this);
            return CreateTileLayer(tileSource);
        }
    }
}
