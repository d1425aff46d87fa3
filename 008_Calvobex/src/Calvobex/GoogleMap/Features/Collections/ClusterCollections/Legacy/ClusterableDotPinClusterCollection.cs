/*
 * Holds the clusters of one dot-pin layer and reads or changes the display mode of each one by
 * index. Every member with logic first calls EnsureInitialized on the layer's Host, so map calls
 * never run ahead of it. To change a mode, the code asks ClusterableDotPinExtensions for the
 * cluster's size. That size indexes the layer's normal or highlight color settings, which the
 * script bridge turns into an image path. The size also gives a scale from ClusterSizeTable. The
 * image and scale go to the map before the new mode is stored on the Cluster.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;

using System.Collections.Generic;

namespace Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy
{
    /**********************************************************************
	ClusterableDotPinClusterCollection Class
	***********************************************************************/
    /** Represents a ClusterableDotPinClusterCollection Class
	@ingroup DotPinClusterable

	This Represent a Collection of the Cluster Objects of a ClusterableDotPinLayer

	@ingroup Cluster
	*/

    public sealed class ClusterableDotPinClusterCollection
    {
        /// <summary>
        /// The owning layer; it provides the Host and the two color-setting arrays that every mode
        /// change indexes by cluster size.
        /// </summary>
        private ClusterableDotPinLayer _clusterablePinLayer;
        /// <summary>
        /// Created empty by the constructor and never replaced, since the setter is private and
        /// only the constructor uses it.
        /// </summary>
        private List<Cluster> _clusters;

        internal ClusterableDotPinLayer DotPinLayer
        {
            get { return this._clusterablePinLayer; }
            private set { this._clusterablePinLayer = value; }
        }

        internal List<Cluster> Clusters
        {
            get { return this._clusters; }
            private set { this._clusters = value; }
        }

        internal ClusterableDotPinClusterCollection(ClusterableDotPinLayer aClusterablePinLayer)
        {
            this.DotPinLayer = aClusterablePinLayer;
            this.Clusters = new List<Cluster>();
        }

        /// <summary>
        /// Gets the Cluster at the index position.  The ClusterableDotPinClusterCollection uses a zero based system so the first Cluster
        /// Index is zero.
        /// </summary>
        public Cluster this[int clusterIndex]{ get { return this.Clusters[clusterIndex]; } }

        /// <summary>
        /// Number of clusters in the list; an empty collection gives zero, and valid indexes run
        /// from zero to Count minus one.
        /// </summary>
        public int Count { get { return this.Clusters.Count; } }

        #region ===================== Display Mode =====================

        /// <summary>
        /// Returns the DisplayModeOption for this Cluster.
        /// </summary>
        /// <param name="clusterIndex">The Cluster Index to examine</param>
        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            // The Host is initialized before the stored mode is read, matching the order used by
            // every other member.
            this.DotPinLayer.Host.EnsureInitialized();
            return this.Clusters[clusterIndex].DisplayMode;
        }

        /// <summary>
        /// Sets the DisplayModeOption of a visible Cluster and applies the matching cluster image and scale.
        /// Clusters that are not visible are left unchanged.
        /// </summary>
        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            this.DotPinLayer.Host.EnsureInitialized();
            // Reading Visible indexes the list, so an out-of-range index throws before any map
            // call.
            if (!this.Clusters[clusterIndex].Visible) { return; }

            // The size is read back through the extension for this cluster; its int value must be
            // a valid slot in both ClusterColors and ClusterHighlightColors.
            EClusterSize eClusterSize = ClusterableDotPinExtensions.GetDotClusterSize(this, clusterIndex);

            // DisplayNormal takes the plain colors; every other mode takes the highlight colors.
            var clusterSettings = displayMode == DisplayModeOption.Normal ?
                  this.DotPinLayer.ClusterColors[(int)eClusterSize] :
                  this.DotPinLayer.ClusterHighlightColors[(int)eClusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(clusterSettings);
            double scale = ClusterSizeTable.GetScale(eClusterSize);

            // Casting the scale to int truncates it, so 40.9 is sent as 40 for both width and
            // height.
            ClusterableDotPinExtensions.SetDotClusterStyle(this, clusterIndex, imagePath, (int)scale, (int)scale);

            // Stored last, so a failure in the bridge or style call leaves the previous mode in
            // place.
            this.Clusters[clusterIndex].DisplayMode = displayMode;
        }

        /// <summary>
        /// Follows SetDisplayMode step for step, but it uses the size given by the caller and skips
        /// the Visible check, so it also restyles clusters that are hidden.
        /// </summary>
        internal void ApplyDisplayMode(int aClusterIndex, DisplayModeOption bDisplayMode, EClusterSize eClusterSize)
        {
            this.DotPinLayer.Host.EnsureInitialized();

            var clusterSettings = bDisplayMode == DisplayModeOption.Normal ?
                 this.DotPinLayer.ClusterColors[(int)eClusterSize] :
                  this.DotPinLayer.ClusterHighlightColors[(int)eClusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(clusterSettings);
            double scale = ClusterSizeTable.GetScale(eClusterSize);

            ClusterableDotPinExtensions.SetDotClusterStyle(this, aClusterIndex, imagePath, (int)scale, (int)scale);

            this.Clusters[aClusterIndex].DisplayMode = bDisplayMode;
        }

        internal void SetClusterVisible(int aClusterIndex, bool bIsHideFill)
        {
            this.DotPinLayer.Host.EnsureInitialized();
        }

        internal void SetVisible(bool bWillInvoke)
        {
            this.DotPinLayer.Host.EnsureInitialized();
            // One flag for the whole collection, passed to SetDotClusterFlag; no Cluster entry is
            // touched.
            ClusterableDotPinExtensions.SetDotClusterFlag(this, bWillInvoke);
        }

        internal void SetLabelsVisible(bool bWillInvoke)
        {
            this.DotPinLayer.Host.EnsureInitialized();
            // Collection-wide switch through SetDotClusterVisible; stored modes stay unchanged.
            ClusterableDotPinExtensions.SetDotClusterVisible(this, bWillInvoke);
        }

        #endregion ===========================================
    }
}
