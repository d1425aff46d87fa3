/*
 * Map layer whose tiles come from one of a fixed set of online sources, chosen by the
 * PredefinedLayers value. GetMapsuiLayer builds the tile layer once on a worker thread and caches
 * it. It picks a tile source through TileSourceHelper and wraps it with the base class's
 * CreateTileLayer. GetDefaultName supplies the display name given when a layer is created for a
 * type.
 */
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Widgets;
using MapsuiHyperlink = Mapsui.Widgets.Hyperlink;
using System;
using System.Threading.Tasks;
using BruTile;
using BruTile.Predefined;

namespace iSiMAN5.App.Model.Settings.Map
{
    public class PredefinedLayer : BaseLayer
    {
        /// <summary>
        /// BaseLayer.Clone needs this constructor, because it creates copies through Activator.
        /// </summary>
        public PredefinedLayer() { }
        /// <summary>
        /// The name is taken from the type only here. Later changes to LayerType leave Name
        /// unchanged.
        /// </summary>
        public PredefinedLayer(PredefinedLayers type) : this()
        {
            LayerType = type;
            Name = GetDefaultName(LayerType);
        }

        private PredefinedLayers _LayerType;
        public PredefinedLayers LayerType
        {
            get => _LayerType;
            set
            {
                // Changing the type does not rebuild a cached Mapsui layer. ResetMapsuiLayer must
                // be called before the next GetMapsuiLayer call will use the new source.
                if (_LayerType == value)
                    return;
                _LayerType = value;
                OnPropertyChanged();
            }
        }

        public override LayerSource SourceType => LayerSource.Predefined;

        /// <summary>
        /// Returns the cached layer when one exists. Otherwise it builds the layer off the calling
        /// thread and stores it, which also raises MapsuiLayerCreated.
        /// </summary>
        public override async Task<ILayer> GetMapsuiLayer()
        {
            if (MapsuiLayer == null)
                MapsuiLayer = await Task.Run(() => CreateMapsuiLayer());

            return MapsuiLayer;
        }

        private ILayer CreateMapsuiLayer()
        {
            ITileSource tileSource;

            // Several enum values share one helper, which receives the type and picks the variant.
            // Unlisted values leave the source null, so CreateTileLayer returns null and
            // GetMapsuiLayer yields null for them.
            switch (LayerType)
            {
                case PredefinedLayers.OpenStreetMap:
                case PredefinedLayers.OpenStreetMapDE:
                    tileSource = TileSourceHelper.GetOSMTileSource(LayerType);
                    break;
                case PredefinedLayers.BingRoads:
                case PredefinedLayers.BingAerial:
                case PredefinedLayers.BingHybrid:
                    tileSource = TileSourceHelper.GetBingTileSource(LayerType);
                    break;
                case PredefinedLayers.NrwDops:
                    tileSource = TileSourceHelper.GetNrwTileSource();
                    break;
                case PredefinedLayers.TopPlusOpen:
                    tileSource = TileSourceHelper.GetTopPlusOpenTileSource();
                    break;
                case PredefinedLayers.Google:
                case PredefinedLayers.GoogleSatellite:
                case PredefinedLayers.GoogleTerrain:
                case PredefinedLayers.GoogleHybrid:
                    tileSource = TileSourceHelper.GetGoogleTileSource(LayerType);
                    break;
                case PredefinedLayers.SachsenDops:
                    tileSource = TileSourceHelper.GetSachsenTileSource();
                    break;
                case PredefinedLayers.NiedersachsenDops:
                    tileSource = TileSourceHelper.GetNiedersachsenTileSource();
                    break;
                default:
                    tileSource = null;
                    break;
            }

            return CreateTileLayer(tileSource);
        }

        /// <summary>
        /// Takes a nullable type. Null or any unlisted value gets the localized "Unknown" text,
        /// while known values return fixed names that are not localized.
        /// </summary>
        public static string GetDefaultName(PredefinedLayers? type)
        {
            switch (type)
            {
                case PredefinedLayers.OpenStreetMap:
                    return "OpenStreetMap";
                case PredefinedLayers.OpenStreetMapDE:
                    return "OpenStreetMap DE";
                case PredefinedLayers.BingRoads:
                    return "Bing roads";
                case PredefinedLayers.BingAerial:
                    return "Bing aerial";
                case PredefinedLayers.BingHybrid:
                    return "Bing hybrid";
                case PredefinedLayers.NrwDops:
                    return "NRW DOPs";
                case PredefinedLayers.TopPlusOpen:
                    return "TopPlusOpen";
                case PredefinedLayers.Google:
                    return "Google map";
                case PredefinedLayers.GoogleSatellite:
                    return "Google satellite";
                case PredefinedLayers.GoogleTerrain:
                    return "Google terrain";
                case PredefinedLayers.GoogleHybrid:
                    return "Google hybrid";
                case PredefinedLayers.SachsenDops:
                    return "Sachsen DOPs";
                case PredefinedLayers.NiedersachsenDops:
                    return "Niedersachsen DOPs";
                default:
                    return LocalizationHelper.GetLocalized("Unknown");
            }
        }
    }
}
