/*
 * Keeps the clusters of one char-pin layer in a list and lets callers read or change each
 * cluster's display mode. Every member with logic first calls EnsureInitialized on the layer's
 * Source, so no map work runs before the source is ready. A mode change picks a normal or
 * highlight style by cluster size from the layer. The script bridge turns that style into an image
 * path, a scale is looked up for the same size, and both are pushed to the map through
 * ClusterableCharPinExtensions. The new mode is recorded on the Cluster last. The list starts
 * empty here and is filled elsewhere.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;

using System.Collections.Generic;
namespace Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy
{
    /**********************************************************************
	ClusterableCharPinClusterCollection Class
	***********************************************************************/
    /** Represents a ClusterableCharPinClusterCollection Class
	@ingroup CharPinClusterable
	
	This Represent a Collection of the Cluster Objects of a ClusterableCharPinLayer

	@ingroup Cluster
	*/
    public sealed class ClusterableCharPinClusterCollection
    {
        /// <summary>
        /// The owning layer; it supplies the Source that must be initialized and the normal and
        /// highlight style arrays indexed by cluster size.
        /// </summary>
        private ClusterableCharPinLayer _charPinLayer;
        /// <summary>
        /// Indexed by cluster position, so an index outside zero to Count minus one throws
        /// ArgumentOutOfRangeException from the List.
        /// </summary>
        private List<Cluster> _charClusters;

        internal ClusterableCharPinLayer CharPinLayer
        {
            get { return _charPinLayer; }
            private set { _charPinLayer = value; }
        }
        internal List<Cluster> Clusters
        {
            get { return _charClusters; }
            private set { _charClusters = value; }
        }

        /// <summary>
        /// The layer is stored as given with no null check, so a null layer fails at the first
        /// Source access rather than here.
        /// </summary>
        internal ClusterableCharPinClusterCollection(ClusterableCharPinLayer charPinLayer)
        {
            CharPinLayer = charPinLayer;
            Clusters = new List<Cluster>();
        }

        /// <summary>
        /// Gets the Cluster at the index position.  The ClusterableCharPinClusterCollection uses a zero based system so the first Cluster
        /// Index is zero.
        /// </summary>
        public Cluster this[int i]
        {
            get { return Clusters[i]; }
        }

        /// <summary>
        /// Gets the number of Clusters contained in this ClusterableCharPinClusterCollection
        /// </summary>
        public int Count
        {
            get { return Clusters.Count; }
        }


        /// <summary>
        /// Returns the DisplayModeOption for this Cluster.
        /// </summary>
        /// <param name="clusterIndex">The Cluster Index to examine</param>
        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            // Initialization runs before the read; the value returned is the one last written by
            // SetDisplayMode or ApplyDisplayMode.
            CharPinLayer.Source.EnsureInitialized();
            return Clusters[clusterIndex].DisplayMode;
        }

        /// <summary>
        /// Sets the DisplayModeOption of a visible Cluster and applies the matching cluster image and scale.
        /// Clusters that are not visible are left unchanged.
        /// </summary>
        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            CharPinLayer.Source.EnsureInitialized();
            // The Visible check reads the list entry, so a bad index throws here before any map
            // call is made.
            if (!Clusters[clusterIndex].Visible) { return; }

            // The size comes from the map side, not from the caller; it picks both the style slot
            // and the scale, so both style arrays need an entry for every EClusterSize value cast
            // to int.
            EClusterSize eClusterSize = ClusterableCharPinExtensions.GetCharClusterSize(this, clusterIndex);
            // Any mode other than DisplayNormal falls to the highlight array.
            ClusterDisplaySettings style = (displayMode == DisplayModeOption.Normal)
                ? CharPinLayer.ClusterStyles[(int)eClusterSize]
                : CharPinLayer.ClusterHighlightStyles[(int)eClusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(style);
            double scale = ClusterSizeTable.GetScale(eClusterSize);

            // The double scale is cast to int, which truncates toward zero, and the same value is
            // sent for both dimensions; a scale of 52.8 goes out as 52 by 52.
            ClusterableCharPinExtensions.SetCharClusterStyle(this, clusterIndex, imagePath, (int)scale, (int)scale);

            // The mode is stored only after the style call returns, so if that call throws the
            // cluster keeps its old mode.
            this.Clusters[clusterIndex].DisplayMode = displayMode;
        }


        /// <summary>
        /// Same steps as SetDisplayMode, but the caller supplies the size and there is no Visible
        /// check, so hidden clusters are restyled too.
        /// </summary>
        internal void ApplyDisplayMode(int aClusterIndex, DisplayModeOption bDisplayMode, EClusterSize eClusterSize)
        {
            this.CharPinLayer.Source.EnsureInitialized();

            ClusterDisplaySettings style = (bDisplayMode == DisplayModeOption.Normal)
                ? CharPinLayer.ClusterStyles[(int)eClusterSize]
                : CharPinLayer.ClusterHighlightStyles[(int)eClusterSize];

            string sImagePath = BridgeBase.ScriptBridge.GetImagePath(style);
            double dScale = ClusterSizeTable.GetScale(eClusterSize);

            ClusterableCharPinExtensions.SetCharClusterStyle(this, aClusterIndex, sImagePath, (int)dScale, (int)dScale);

            this.Clusters[aClusterIndex].DisplayMode = bDisplayMode;
        }

        internal void SetClusterVisible(int aClusterIndex, bool bIsHideFill)
        {
            this.CharPinLayer.Source.EnsureInitialized();
        }

        /// <summary>
        /// The flag applies to the whole collection through SetCharClusterFlag; no Cluster entry or
        /// stored mode changes.
        /// </summary>
        internal void SetVisible(bool bWillInvoke)
        {
            this.CharPinLayer.Source.EnsureInitialized();
            ClusterableCharPinExtensions.SetCharClusterFlag(this, bWillInvoke);
        }
        /// <summary>
        /// Also collection-wide, going through SetCharClusterVisible; per-cluster modes are left as
        /// they are.
        /// </summary>
        internal void SetLabelsVisible(bool bWillInvoke)
        {
            this.CharPinLayer.Source.EnsureInitialized();
            ClusterableCharPinExtensions.SetCharClusterVisible(this, bWillInvoke);
        }
    }
}
