/*
 * Common model for map layers: enabled state, opacity as a percentage from 0 to 100, and a name. A
 * Mapsui layer is created lazily and cached in MapsuiLayer. Subclasses build it in GetMapsuiLayer,
 * often through CreateTileLayer, and the constructor pushes later IsEnabled and Opacity changes
 * into it. ResetMapsuiLayer clears the cache so the next GetMapsuiLayer call builds a new layer.
 * That is needed after values read only at creation, such as Name, change.
 */
using BruTile;
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Controls.Map.Layers;
using iSiMAN5.App.Model.Base;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Widgets;
using MapsuiHyperlink = Mapsui.Widgets.Hyperlink;
using TileLayer = iSiMAN5.App.Controls.Map.Layers.TileLayer;
using System;
using System.Threading.Tasks;
using CalroNia.Wpf.Extensions;
using System.Xml.Serialization;

namespace iSiMAN5.App.Model.Settings.Map
{
    public abstract class BaseLayer : NotifyPropertyChangedBase
    {
        private bool _IsEnabled = true;
        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                if (_IsEnabled == value)
                    return;
                _IsEnabled = value;
                OnPropertyChanged();
            }
        }

        private int _Opacity = 100;
        public int Opacity
        {
            get => _Opacity;
            set
            {
                if (_Opacity == value)
                    return;
                _Opacity = value;
                OnPropertyChanged();
            }
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                if (string.Equals(_Name, value, StringComparison.Ordinal))
                    return;
                _Name = value;
                OnPropertyChanged();
            }
        }

        private ILayer _MapsuiLayer;
        /// <summary>
        /// Not serialized, so the cached layer lives only for the session. Setting it also notifies
        /// MapsuiLayerCreated, which is derived from it.
        /// </summary>
        [XmlIgnore]
        protected private ILayer MapsuiLayer
        {
            get => _MapsuiLayer;
            set
            {
                if (Equals(_MapsuiLayer, value))
                    return;
                _MapsuiLayer = value;
                OnPropertyChanged(nameof(MapsuiLayerCreated));
                OnPropertyChanged(nameof(MapsuiLayer));
            }
        }

        /// <summary>
        /// Get a value indicating whether a layer for this object is already created
        /// </summary>
        [XmlIgnore]
        internal bool MapsuiLayerCreated => MapsuiLayer != null;

        public BaseLayer()
        {
            // Runs after every property change. Before a layer exists, IsEnabled and Opacity are
            // only stored; they take effect when the layer is created.
            PropertyChanged += (o, e) =>
            {
                if (MapsuiLayerCreated)
                {
                    if (e.PropertyName == nameof(IsEnabled))
                        MapsuiLayer.Enabled = IsEnabled;
                    else if (e.PropertyName == nameof(Opacity))
                        MapsuiLayer.Opacity = Opacity / 100d; // mapsui layer uses a range from 0 - 1 for opacity
                }
            };
        }

        public abstract LayerSource SourceType { get; }
        public abstract Task<ILayer> GetMapsuiLayer();

        /// <summary>
        /// Creates the runtime subtype through its parameterless constructor, so every subclass
        /// needs one. Source and copy are then passed to MapTo.
        /// </summary>
        public BaseLayer Clone()
        {
            var type = GetType();
            var copy = (BaseLayer)Activator.CreateInstance(type);
            this.MapTo(type, copy, type);
            return copy;
        }

        /// <summary>
        /// Resets the layer. So it will be recreated on the next call of <see cref="GetMapsuiLayer"/>.
        /// </summary>
        public void ResetMapsuiLayer()
        {
            MapsuiLayer = null;
        }

        internal ILayer CreateTileLayer(ITileSource source)
        {
            // Without a tile source no layer is built, and null is returned to the caller.
            if (source == null)
                return null;

            // Current settings are copied into the new layer; for example, Opacity 40 becomes 0.4.
            var result = new TileLayer(source)
            {
                Enabled = IsEnabled,
                Opacity = Opacity / 100d,
                Name = Name
            };

            // An attribution with no text gives no link widget. Otherwise a left-aligned hyperlink
            // shows the source's text and URL.
            if (source.Attribution != null && !string.IsNullOrEmpty(source.Attribution.Text))
            {
                result.Attribution = new MapsuiHyperlink()
                {
                    Text = source.Attribution.Text,
                    Url = source.Attribution.Url,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
            }
            else
                result.Attribution = null;

            return result;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
