/*
 * Holds the clusters of one text-pin layer and reads or changes the display mode of each cluster
 * by index. Every member with logic first calls EnsureInitialized on the layer's Host, so the map
 * is never touched before that. A mode change reads the cluster's size through
 * ClusterCollectionExtensions and uses it to pick a normal or highlight style from the layer. The
 * script bridge turns that style into an image path, and ClusterSizeTable gives a scale for the
 * same size. WriteClusterLabel applies both before the new mode is recorded on the Cluster.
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
    /// Represents a <c><see cref="ClusterableTextPinClusterCollection">ClusterableTextPinClusterCollection</see></c>
    /// </summary>
    /// <remarks>
    /// <para>
    /// This Represent a Collection of the Cluster Objects of a ClusterableTextPinLayer
    /// </para>
    /// </remarks>
    /// --------------------------------------------------------------------
    public sealed class ClusterableTextPinClusterCollection
    {
        /// <summary>
        /// The owning layer; it supplies the Host to initialize and the style arrays indexed by
        /// cluster size.
        /// </summary>
        private ClusterableTextPinLayer _textPinLayer;
        /// <summary>
        /// Starts empty; an index outside zero to Count minus one throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private List<Cluster> _textClusters;

        internal ClusterableTextPinLayer TextPinLayer
        {
            get { return this._textPinLayer; }
            private set { this._textPinLayer = value; }
        }

        internal List<Cluster> Clusters
        {
            get { return this._textClusters; }
            private set { this._textClusters = value; }
        }

        /// <summary>
        /// No null check is made, so a null layer fails at the first Host access instead of at
        /// construction.
        /// </summary>
        internal ClusterableTextPinClusterCollection(ClusterableTextPinLayer textPinLayer)
        {
            this.TextPinLayer = textPinLayer;
            this.Clusters = new List<Cluster>();

        }
        /// <summary>
        /// Gets the Cluster at the index position.  The <c>ClusterableTextPinClusterCollection</c> uses a zero based system so the first Cluster Index is zero.
        /// </summary>
        public Cluster this[int i]{ get { return this.Clusters[i]; } }

        /// <summary>
        /// Gets the number of Clusters contained in this <c>ClusterableTextPinClusterCollection</c>
        /// </summary>
        public int Count { get { return this.Clusters.Count; } }


        /// <summary>
        /// Returns the DisplayModeOption for this Cluster.
        /// </summary>
        /// <param name="clusterIndex">The Cluster Index to examine</param>
        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            // Initialization comes first; the value returned is the mode last stored by
            // SetDisplayMode or ApplyDisplayMode.
            TextPinLayer.Host.EnsureInitialized();
            return this.Clusters[clusterIndex].DisplayMode;
        }

        /// <summary>
        /// Sets the DisplayModeOption of a visible Cluster and applies the matching cluster image and scale.
        /// Clusters that are not visible are left unchanged.
        /// </summary>
        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            TextPinLayer.Host.EnsureInitialized();
            // Indexing for Visible throws on a bad index before any map call is made.
            if (!this.Clusters[clusterIndex].Visible) { return; }

            // The size is read back per cluster, and its int value must fit both ClusterStyles and
            // ClusterHighlightStyles.
            EClusterSize eClusterSize = ClusterCollectionExtensions.ReadClusterSize(this, clusterIndex);

            // DisplayNormal uses the plain styles; every other mode uses the highlight styles.
            var clusterSettings = displayMode == DisplayModeOption.Normal ?
                  TextPinLayer.ClusterStyles[(int)eClusterSize] :
                  TextPinLayer.ClusterHighlightStyles[(int)eClusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(clusterSettings);
            double scale = ClusterSizeTable.GetScale(eClusterSize);

            // The scale is truncated by the int cast and sent as both dimensions, so 48.5 goes out
            // as 48 by 48.
            ClusterCollectionExtensions.WriteClusterLabel(this, clusterIndex, imagePath, (int)scale, (int)scale);

            // Stored after the label write, so an exception there leaves the old mode recorded.
            this.Clusters[clusterIndex].DisplayMode = displayMode;
        }

        /// <summary>
        /// Matches SetDisplayMode but takes the size from the caller and has no Visible check, so
        /// hidden clusters get restyled too.
        /// </summary>
        internal void ApplyDisplayMode(int aClusterIndex, DisplayModeOption bDisplayMode, EClusterSize eClusterSize)
        {
            this.TextPinLayer.Host.EnsureInitialized();

            var clusterSettings = bDisplayMode == DisplayModeOption.Normal ?
                  this.TextPinLayer.ClusterStyles[(int)eClusterSize]:
                  this.TextPinLayer.ClusterHighlightStyles[(int)eClusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(clusterSettings);
            double scale = ClusterSizeTable.GetScale(eClusterSize);

            ClusterCollectionExtensions.WriteClusterLabel(this, aClusterIndex, imagePath, (int)scale, (int)scale);

            this.Clusters[aClusterIndex].DisplayMode = bDisplayMode;
        }

        internal void SetClusterVisible(int aClusterIndex, bool bIsHideFill)
        {
            this.TextPinLayer.Host.EnsureInitialized();
        }

        internal void SetVisible(bool bWillInvoke)
        {
            this.TextPinLayer.Host.EnsureInitialized();
            // Collection-wide flag passed to WriteClusterFlag; Cluster entries are not changed.
            ClusterCollectionExtensions.WriteClusterFlag(this, bWillInvoke);
        }
        internal void SetLabelsVisible(bool bWillInvoke)
        {
            this.TextPinLayer.Host.EnsureInitialized();
            // Collection-wide switch passed to WriteClusterToggle; stored modes stay as they are.
            ClusterCollectionExtensions.WriteClusterToggle(this, bWillInvoke);
        }
    }
}
