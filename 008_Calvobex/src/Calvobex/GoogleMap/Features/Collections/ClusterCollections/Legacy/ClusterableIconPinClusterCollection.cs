/*
 * Stores the clusters of one icon-pin layer and reads or changes each cluster's display mode by
 * its position. Each member with logic begins by calling EnsureInitialized on the layer's Source,
 * so later map calls always follow initialization. A mode change gets the cluster size from
 * LegacyPinClusterExtensions and uses it as an index into the layer's normal or highlight color
 * settings. The chosen settings are turned into an image path by the script bridge, a scale comes
 * from ClusterSizeTable for the same size, and SetLegacyClusterOption sends both to the map. Only
 * after that is the mode written to the Cluster.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;

using System.Collections.Generic;

namespace Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy
{
    /// *********************************************************************
    /// <summary>
    /// Represents a <c><see cref="ClusterableIconPinClusterCollection">ClusterableIconPinClusterCollection</see></c>
    /// </summary>
    /// <remarks>
    /// <para>
    /// This Represent a Collection of the Cluster Objects of a ClusterableIconPinLayer
    /// </para>
    /// </remarks>
    /// --------------------------------------------------------------------
    public sealed class ClusterableIconPinClusterCollection
    {
        /// <summary>
        /// The owning layer; its Source is initialized before each operation, and its color arrays
        /// are indexed by cluster size.
        /// </summary>
        private ClusterableIconPinLayer _iconPinLayer;
        /// <summary>
        /// Zero-based list of clusters; indexing past the end throws ArgumentOutOfRangeException.
        /// </summary>
        private List<Cluster> _iconClusters;


        internal ClusterableIconPinLayer IconPinLayer
        {
            get { return this._iconPinLayer; }
            private set { this._iconPinLayer = value; }
        }
        internal List<Cluster> Clusters
        {
            get { return this._iconClusters; }
            private set { this._iconClusters = value; }
        }

        /// <summary>
        /// The layer reference is kept without a null check, so a null layer only fails once a
        /// member reaches Source.
        /// </summary>
        internal ClusterableIconPinClusterCollection(ClusterableIconPinLayer iconPinLayer)
        {
            this.IconPinLayer = iconPinLayer;
            this.Clusters = new List<Cluster>();
        }

        /// <summary>
        /// Gets the Cluster at the index position.  The <c>ClusterableIconPinClusterCollection</c> uses a zero based system so the first Cluster Index is zero.
        /// </summary>
        public Cluster this[int i]{ get { return this.Clusters[i]; } }

        /// <summary>
        /// Gets the number of Clusters contained in this <c>ClusterableIconPinClusterCollection</c>
        /// </summary>
        public int Count { get { return this.Clusters.Count; } }

        /// <summary>
        /// Returns the DisplayModeOption for this Cluster.
        /// </summary>
        /// <param name="clusterIndex">The Cluster Index to examine</param>
        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            // The Source is initialized before the read; the result is the mode last stored by
            // SetDisplayMode or ApplyDisplayMode.
            IconPinLayer.Source.EnsureInitialized();
            return this.Clusters[clusterIndex].DisplayMode;
        }

        /// <summary>
        /// Sets the DisplayModeOption of a visible Cluster and applies the matching cluster image and scale.
        /// Clusters that are not visible are left unchanged.
        /// </summary>
        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            this.IconPinLayer.Source.EnsureInitialized();
            // The Visible check indexes the list, so a bad index throws before the map is called.
            if (!this.Clusters[clusterIndex].Visible) { return; }

            // The size is read per cluster through the extension, and its int value must be a
            // valid slot in both ClusterColors and ClusterHighlightColors.
            EClusterSize eClusterSize = LegacyPinClusterExtensions.GetLegacyClusterSize(this, clusterIndex);
            // A mode of DisplayNormal picks the plain colors; every other mode picks the highlight
            // colors.
            ClusterDisplaySettings iconClusterSettings = (displayMode == DisplayModeOption.Normal) ?
                                          this.IconPinLayer.ClusterColors[(int)eClusterSize] :
                                           this.IconPinLayer.ClusterHighlightColors[(int)eClusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(iconClusterSettings);
            double scale = ClusterSizeTable.GetScale(eClusterSize);

            // Width and height both get the scale cast to int, which drops the fraction, so 36.7
            // becomes 36 by 36.
            LegacyPinClusterExtensions.SetLegacyClusterOption(this, clusterIndex, imagePath, (int)scale, (int)scale);

            // Written after the map call, so if that call throws, the stored mode is not changed.
            this.Clusters[clusterIndex].DisplayMode = displayMode;
        }

        /// <summary>
        /// Same sequence as SetDisplayMode, but the size comes from the caller and there is no
        /// Visible check, so the style is applied even to hidden clusters.
        /// </summary>
        internal void ApplyDisplayMode(int aClusterIndex, DisplayModeOption bDisplayMode, EClusterSize eClusterSize)
        {
            this.IconPinLayer.Source.EnsureInitialized();

            var clusterSettings = bDisplayMode == DisplayModeOption.Normal ? 
                this.IconPinLayer.ClusterColors[(int)eClusterSize] :
                this.IconPinLayer.ClusterHighlightColors[(int)eClusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(clusterSettings);
            double scale = ClusterSizeTable.GetScale(eClusterSize);

            LegacyPinClusterExtensions.SetLegacyClusterOption(this, aClusterIndex, imagePath, (int)scale, (int)scale);

            this.Clusters[aClusterIndex].DisplayMode = bDisplayMode;
        }

        internal void SetClusterVisible(int aClusterIndex, bool bIsHideFill)
        {
            this.IconPinLayer.Source.EnsureInitialized();
        }

        internal void SetVisible(bool bWillInvoke)
        {
            this.IconPinLayer.Source.EnsureInitialized();
            // This switch goes to SetLegacyShowLabels for the whole collection, not to one
            // cluster.
            LegacyPinClusterExtensions.SetLegacyShowLabels(this, bWillInvoke);
        }
        internal void SetLabelsVisible(bool bWillInvoke)
        {
            this.IconPinLayer.Source.EnsureInitialized();
            // This switch goes to SetLegacyShowCounts for the whole collection; no stored mode is
            // changed.
            LegacyPinClusterExtensions.SetLegacyShowCounts(this, bWillInvoke);
        }
    }
}
