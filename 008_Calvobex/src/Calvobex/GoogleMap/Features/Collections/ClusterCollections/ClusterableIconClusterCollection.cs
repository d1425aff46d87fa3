/*
 * Tracks the clusters of one icon layer and switches each one between its normal and highlighted
 * look. The image comes from the layer's SizeStyles or HighlightSizeStyles list, indexed by the
 * cluster's EClusterSize, and the script bridge turns it into a path. The pixel size is the size
 * table's scale, truncated to an int and used for both width and height. Public calls and the
 * internal Apply methods each call the owner's EnsureInitialized first. Layer-wide label and count
 * switches are passed on unchanged.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.Features.Clusters;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Features.Collections.ClusterCollections
{
    public sealed class ClusterableIconClusterCollection
    {
        private ClusterableIconLayer _layer;
        private List<Cluster> _clusters;

        internal ClusterableIconLayer Layer { get => this._layer; private set => this._layer = value; }
        internal List<Cluster> Clusters { get => this._clusters; private set => this._clusters = value; }

        internal ClusterableIconClusterCollection(ClusterableIconLayer layer)
        {
            this.Layer = layer;
            this.Clusters = new List<Cluster>();
        }

        public Cluster this[int i]
        {
            get
            {
                return this.Clusters[i];
            }
        }

        public int Count
        {
            get
            {
                return this.Clusters.Count;
            }
        }

        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            this.Layer.Owner.EnsureInitialized();
            return this.Clusters[clusterIndex].DisplayMode;
        }

        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            this.Layer.Owner.EnsureInitialized();

            // A hidden cluster is left as it is: neither its stored mode nor its image changes.
            if (!this.Clusters[clusterIndex].Visible)
                return;

            // The size is worked out from the cluster at this index and chooses both the style
            // entry and the scale. Its integer value must be a valid index into both style lists.
            EClusterSize size = IconClusterExtensions.GetClusterSize(this, clusterIndex);

            ClusterDisplaySettings settings = displayMode == DisplayModeOption.Normal
                ? this.Layer.SizeStyles[(int)size]
                : this.Layer.HighlightSizeStyles[(int)size];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(settings);

            this.Clusters[clusterIndex].DisplayMode = displayMode;
            // The cast truncates, so a scale of 52.7 gives an icon of 52 by 52.
            double scale = ClusterSizeTable.GetScale(size);

            IconClusterExtensions.SetClusterOption(this, clusterIndex, imagePath, (int)scale, (int)scale);
        }

        #region Internal members

        /// <summary>
        /// Unlike SetDisplayMode, this takes the size from the caller, does no visibility check,
        /// and stores the mode only after the option has been sent.
        /// </summary>
        internal void ApplyClusterDisplayMode(int clusterIndex, DisplayModeOption displayMode, EClusterSize size)
        {
            this.Layer.Owner.EnsureInitialized();

            var displayModeCopy = displayMode;
            ClusterDisplaySettings requiredSettings = displayModeCopy == DisplayModeOption.Normal
                ? this.Layer.SizeStyles[(int)size]
                : this.Layer.HighlightSizeStyles[(int)size];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(requiredSettings);
            double scale = ClusterSizeTable.GetScale(size);

            IconClusterExtensions.SetClusterOption(this, clusterIndex, imagePath, (int)scale, (int)scale);
            this.Clusters[clusterIndex].DisplayMode = displayModeCopy;
        }

        internal void ApplyClusterFlag(int clusterIndex, bool visible)
        {
            this.Layer.Owner.EnsureInitialized();
        }

        internal void ApplyLayerVisibility(bool visible)
        {
            this.Layer.Owner.EnsureInitialized();

            // The layer's visibility goes straight to SetShowLabels.
            IconClusterExtensions.SetShowLabels(this, visible);
        }

        internal void ApplyLayerClusterable(bool updateClusterDisplayMode)
        {
            this.Layer.Owner.EnsureInitialized();

            // The flag goes to SetShowCounts unchanged.
            IconClusterExtensions.SetShowCounts(this, updateClusterDisplayMode);
        }
        #endregion
    }
}
