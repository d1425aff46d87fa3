/*
 * Keeps one heatmap layer's visibility and its normal and highlighted display settings, and pushes
 * each change to every feature of its collection by index. The setters skip all work when nothing
 * changes or when given null. Settings are copied into instances the layer owns, so the getters
 * always return the same two objects. The collection is built with a reference back to this layer.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features.Collections;

namespace Calvobex.GoogleMap.FeatureLayers
{
    /// <summary>
    /// Represents features that are rendered in a heatmap-style layer
    /// </summary>
    public sealed class HeatmapLayer : IFeatureLayer
    {
        /// <summary>
        /// Layers start visible, and the setter only walks the collection when the value flips, so
        /// setting true on a new layer does nothing.
        /// </summary>
        private bool _visible = true;
        /// <summary>
        /// Readonly: the setter copies values into this object instead of replacing it.
        /// </summary>
        private readonly HeatmapDisplaySettings _displaySettings = new HeatmapDisplaySettings();
        private readonly HeatmapDisplaySettings _highlightDisplaySettings = new HeatmapDisplaySettings();

        internal BridgeBase Owner { get; private set; }

        /// <summary>
        /// Indicates the type of the feature layer
        /// </summary>
        public EFeatureLayerType FeatureLayerType { get; private set; }

        /// <summary>
        /// Unique identifier of the feature layer
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Descriptive name of the feature layer
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Indicates whether the feature layer is visible or not. Determines whether the Features in this feature layer will be rendered on screen.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }

            set
            {
                if (_visible == value)
                {
                    return;
                }

                _visible = value;

                // Each feature is told in turn; with an empty collection the flag is only stored.
                for (var i = 0; i < Collection.Count; i++)
                {
                    Collection.SetVisible(i, value);
                }
            }
        }

        /// <summary>
        /// Describes how the Features will be displayed when they are not highlighted. Individual Features can override set properties in this instance.
        /// </summary>
        public HeatmapDisplaySettings DisplaySettings
        {
            get { return _displaySettings; }

            set
            {
                // A null assignment is ignored, leaving the current settings and every feature
                // untouched.
                if (value == null)
                {
                    return;
                }

                // After the copy, every feature receives the layer-wide non-highlighted settings
                // again, whether or not the copy changed anything.
                _displaySettings.CopyFrom(value);

                for (var i = 0; i < Collection.Count; i++)
                {
                    Collection.SetDisplaySettings(i, DisplayModeOption.Normal, _displaySettings);
                }
            }
        }

        /// <summary>
        /// Describes how the Features will be displayed when they are highlighted. Individual Features can override set properties in this instance.
        /// </summary>
        public HeatmapDisplaySettings HighlightDisplaySettings
        {
            get { return _highlightDisplaySettings; }

            set
            {
                if (value == null)
                {
                    return;
                }

                _highlightDisplaySettings.CopyFrom(value);

                for (var i = 0; i < Collection.Count; i++)
                {
                    // Only the highlighted slot of each feature is replaced; the settings applied
                    // through DisplaySettings stay as they were.
                    Collection.SetDisplaySettings(i, DisplayModeOption.Highlight, _highlightDisplaySettings);
                }
            }
        }

        /// <summary>
        /// The collection of Features in this feature layer
        /// </summary>
        public HeatmapCollection Collection { get; private set; }

        /// <summary>
        /// Container to store additional information with this instance
        /// </summary>
        public object Tag { get; set; }

        /// <summary />
        internal HeatmapLayer(BridgeBase owner, string id, object tag = null)
        {
            Owner = owner;

            Id = id;
            // Until the host sets one, the display name is the id.
            DisplayName = id;
            FeatureLayerType = EFeatureLayerType.Heatmap;
            // Built after Id and layer type are set, with this layer as its parent.
            Collection = new HeatmapCollection(this);
            Tag = tag;
        }
    }
}
