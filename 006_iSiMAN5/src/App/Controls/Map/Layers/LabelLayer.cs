/*
 * Exposes another memory layer's features as a second layer: feature queries, envelope,
 * resolutions and CRS support all come from the base layer, while enabled state, visible range,
 * opacity and style are copied at construction and then kept in step through the base layer's
 * change events.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Mapsui.Fetcher;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;

namespace iSiMAN5.App.Controls.Map.Layers
{
    internal class LabelLayer : MemoryLayer
    {
        private readonly MemoryLayer _baseLayer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelLayer" /> class.
        /// </summary>
        public LabelLayer(MemoryLayer baseLayer)
        {
            _baseLayer = baseLayer;

            // Copy initial state
            Enabled = _baseLayer.Enabled;
            MaxVisible = _baseLayer.MaxVisible;
            MinVisible = _baseLayer.MinVisible;
            Opacity = _baseLayer.Opacity;
            Style = _baseLayer.Style;

            _baseLayer.PropertyChanged += BaseLayerPropertyChanged;
            _baseLayer.DataChanged += BaseLayerDataChanged;
        }

        public override BoundingBox Envelope => _baseLayer.Envelope;

        /// <summary>
        /// Each query goes to the base layer, so features are read from there rather than from this
        /// layer.
        /// </summary>
        public override IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution)
        {
            return _baseLayer.GetFeaturesInView(box, resolution);
        }

        public override IReadOnlyList<double> Resolutions => _baseLayer.Resolutions;

        public override bool? IsCrsSupported(string crs) => _baseLayer.IsCrsSupported(crs);

        private void BaseLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names are matched as strings; any other property change of the base layer is
            // ignored.
            if (e.PropertyName == "Enabled")
            {
                Enabled = _baseLayer.Enabled;
            }
            else if (e.PropertyName == "MaxVisible")
            {
                MaxVisible = _baseLayer.MaxVisible;
            }
            else if (e.PropertyName == "MinVisible")
            {
                MinVisible = _baseLayer.MinVisible;
            }
            else if (e.PropertyName == "Opacity")
            {
                Opacity = _baseLayer.Opacity;
            }
            else if (e.PropertyName == "Style")
            {
                Style = _baseLayer.Style;
            }
        }

        private void BaseLayerDataChanged(object sender, DataChangedEventArgs e)
        {
            // Raising this layer's own data change tells its listeners that the base layer's data
            // changed.
            DataHasChanged();
        }
    }
}
