/*
 * Edits the settings of a map layer drawn from a web map server (WMS), as one tab of the layer
 * edit dialog. Init copies a stored WmsLayer, or a new one with zoom 0 to 22, into the bindable
 * properties. LoadWMSCapabilities fetches the server's capabilities and fills WmsLayers with the
 * requestable layers offered in EPSG:3857, the projection Mapsui uses for web maps. Once a layer
 * is loaded, changing Url, Username or Password fetches the list again. Save copies the properties
 * back into a WmsLayer, either the loaded one or a new copy.
 */
using BruTile.Wms;

using iSiMAN5.App;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;

using CalroNia.Wpf.Extensions;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using static iSiMAN5.App.Controls.Map.TileSourceHelper;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers
{
    public class WmsEditViewModel : ViewModelBase, ILayerEditTab, IChild<LayerEditViewModel>
    {
        public WmsEditViewModel(LayerEditViewModel parent)
        {
            Parent = parent;
            Title = "Wms".GetLocalized();
            // The `_layer` check keeps Init from fetching twice: Init clears `_layer` while it
            // maps the stored URL and credentials into these properties, and sets it again only
            // afterwards.
            PropertyChanged += async (o, e) =>
            {
                if (_layer != null && (e.PropertyName == nameof(Url) || e.PropertyName == nameof(Username) || e.PropertyName == nameof(Password)))
                {
                    await LoadWMSCapabilities(Url, Username, Password);
                }
            };
        }

        /// <summary>
        /// The layer passed to Init, or the new one it made. It stays null while Init is running,
        /// which makes Loaded false and keeps property changes from counting as user edits.
        /// </summary>
        WmsLayer _layer;
        int _loadVersion;

        #region Properties

        LayerEditViewModel _parent;
        public LayerEditViewModel Parent { get { return _parent; } private set { if (Equals(_parent, value)) return; _parent = value; OnPropertyChanged(); } }

        string _title;
        public string Title { get { return _title; } private set { if (string.Equals(_title, value, StringComparison.Ordinal)) return; _title = value; OnPropertyChanged(); } }

        public LayerSource SourceType { get { return LayerSource.WMS; } }

        /// <summary>
        /// The parent dialog only treats property changes as user edits while this is true, so
        /// mapping during Init does not clear its selected preset.
        /// </summary>
        public bool Loaded { get { return _layer != null; } }

        string _url;
        [RequiredLocalized]
        public string Url { get { return _url; } set { if (string.Equals(_url, value, StringComparison.Ordinal)) return; _url = value; OnPropertyChanged(); } }

        string _minZoomString;
        [RequiredLocalized, Int]
        public string MinZoomString { get { return _minZoomString; } set { if (string.Equals(_minZoomString, value, StringComparison.Ordinal)) return; _minZoomString = value; OnPropertyChanged(nameof(MinZoom)); OnPropertyChanged(); } }
        /// <summary>
        /// Setting the number writes its text form; for example, 5 becomes "5", and null clears the
        /// text.
        /// </summary>
        public int? MinZoom { get { return MinZoomString.TryConvert<int?>(); } set { if (Equals(MinZoom, value)) return; MinZoomString = value?.ToString(); OnPropertyChanged(); } }

        string _maxZoomString;
        [RequiredLocalized, Int]
        public string MaxZoomString { get { return _maxZoomString; } set { if (string.Equals(_maxZoomString, value, StringComparison.Ordinal)) return; _maxZoomString = value; OnPropertyChanged(nameof(MaxZoom)); OnPropertyChanged(); } }
        public int? MaxZoom { get { return MaxZoomString.TryConvert<int?>(); } set { if (Equals(MaxZoom, value)) return; MaxZoomString = value?.ToString(); OnPropertyChanged(); } }

        List<Layer> _wmsLayers;

        public List<Layer> WmsLayers { get { return _wmsLayers; } set { if (Equals(WmsLayers, value)) return; _wmsLayers = value; OnPropertyChanged(); } }

        Layer _wmsLayer;
        [RequiredLocalized]
        public Layer WmsLayer { get { return _wmsLayer; } set { if (Equals(_wmsLayer, value)) return; _wmsLayer = value; OnPropertyChanged(nameof(Layers)); OnPropertyChanged(); } }

        /// <summary>
        /// The selected server layer as a name. The setter resolves the name against WmsLayers, so
        /// it can only select something once the capabilities are loaded; otherwise WmsLayer stays
        /// null.
        /// </summary>
        public string Layers
        {
            get
            { return WmsLayer?.Name; }
            set { if (string.Equals(Layers, value, StringComparison.Ordinal)) return; WmsLayer = null; if (WmsLayers != null) WmsLayer = WmsLayers.Where(x => x.Name == value).FirstOrDefault(); OnPropertyChanged(); }
        }

        bool _transparentBackground;
        public bool TransparentBackground { get { return _transparentBackground; } set { if (_transparentBackground == value) return; _transparentBackground = value; OnPropertyChanged(); } }

        string _username;
        public string Username { get { return _username; } set { if (string.Equals(_username, value, StringComparison.Ordinal)) return; _username = value; OnPropertyChanged(); } }

        string _password;
        public string Password { get { return _password; } set { if (string.Equals(_password, value, StringComparison.Ordinal)) return; _password = value; OnPropertyChanged(); } }

        string _error;
        public string Error { get { return _error; } set { if (string.Equals(_error, value, StringComparison.Ordinal)) return; _error = value; OnPropertyChanged(); } }

        #endregion Properties

        /// <summary>
        /// Returns null when the validation attributes fail. With clone false it writes into the
        /// layer given to Init, so an edited layer changes in place; with clone true it fills a new
        /// WmsLayer that shares nothing with the one being edited.
        /// </summary>
        public BaseLayer Save(bool clone = false)
        {
            if (IsValid)
            {
                var wmsLayer = _layer;
                if (clone)
                    wmsLayer = new WmsLayer();

                this.MapTo(wmsLayer);

                return wmsLayer;
            }

            return null;
        }

        /// <summary>
        /// The capabilities are fetched before mapping, because mapping sets Layers, and that
        /// lookup needs WmsLayers to already hold the server's list.
        /// </summary>
        public async Task Init(BaseLayer layer)
        {
            _layer = null;
            var wmsLayer = layer as WmsLayer;
            if (wmsLayer != null)
                await LoadWMSCapabilities(wmsLayer.Url, wmsLayer.Username, wmsLayer.Password);
            else
                wmsLayer = new WmsLayer() { MinZoom = 0, MaxZoom = 22 };

            wmsLayer.MapTo(this);
            _layer = wmsLayer;

            Validate();
        }

        /// <summary>
        /// Clears the list and error first, so a stale list never stays next to a new URL. Any
        /// failure, such as an unreachable server or bad credentials, ends up in Error as its
        /// message, and the latest load resets Loading; an earlier load's answer is dropped.
        /// </summary>
        private async Task LoadWMSCapabilities(string url, string username, string password)
        {
            var version = ++_loadVersion;
            Loading = true;
            WmsLayers = null;
            Error = null;
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    // The capabilities request runs on a worker thread, so the dialog keeps
                    // responding while the server answers.
                    await Task.Run(() =>
                    {
                        var capabilities = GetWmsCapabilities(url, username, password);
                        // A later load has started meanwhile; its answer is the one shown.
                        if (version != _loadVersion)
                            return;

                        // Walks the whole layer tree from the root, parents before children, so
                        // nested layers can be chosen too.
                        var wmsLayers = capabilities.Capability.Layer.FlattenPreOrder(x => x.ChildLayers);
                        
                        // Keeps only named layers, since WMS requests can name only those, and
                        // only those listing EPSG:3857 either themselves or on the root layer. For
                        // example, a layer named "roads" with only EPSG:4326, under a root listing
                        // EPSG:3857, is kept. A grouping layer with an empty name is always
                        // dropped.
                        WmsLayers = wmsLayers.Where(x => !string.IsNullOrEmpty(x.Name) && (x.CRS.Contains("EPSG:3857") || x.SRS.Contains("EPSG:3857") 
                                                        || capabilities.Capability.Layer.CRS.Contains("EPSG:3857") || capabilities.Capability.Layer.SRS.Contains("EPSG:3857"))).OrderBy(x => x.Title).ToList();

                        // Selects the first layer by title, so a valid choice exists straight
                        // after loading.
                        if (WmsLayers.Count > 0)
                            WmsLayer = WmsLayers.First();
                    });
                }
            }
            catch (Exception ex)
            {
                if (version == _loadVersion)
                    Error = ex.Message;
            }
            finally
            {
                if (version == _loadVersion)
                    Loading = false;
            }
        }      
    }
}
