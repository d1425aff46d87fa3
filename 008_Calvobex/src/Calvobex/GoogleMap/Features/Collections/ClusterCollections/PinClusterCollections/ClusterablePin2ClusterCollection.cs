/*
 * Keeps the clusters of one pin layer in a list and lets callers count them, fetch them by index,
 * and read or change each cluster's display mode. Every method except the indexer and Count first
 * calls the layer host's EnsureInitialized and then works on the shared list. Changing a mode
 * reads the cluster's size through Pin2ClusterExtensions. That size indexes the layer's normal or
 * highlight styles, and the script bridge turns the chosen style into an image path. The path and
 * scale are sent out, and only then is the new mode stored on the cluster.
 */
using System.Collections.Generic;

using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;

namespace Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections
{
    /// <summary>
    /// Represents one of the serveral <see cref="ClusterablePin2ClusterCollection"/> objects used in a
    /// <see cref="ClusterablePin2Layer"/> to control the details of <see cref="Cluster"/> objects.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class provides several methods and properties which allow one to control the details of <see cref="Cluster"/>
    /// objects which can occur in <see cref="ClusterablePin2Layer"/> objects.
    /// </para>
    /// </remarks>
    public sealed class ClusterablePin2ClusterCollection
    {
        #region Private Fields

        /// <summary>
        /// The <see cref="ClusterablePin2Layer"/> with which this <see cref="ClusterablePin2ClusterCollection"/> is associated.
        /// </summary>
        private ClusterablePin2Layer m_MarkerLayer;

        /// <summary>
        /// All <see cref="Cluster"/> objects that belong to the <see cref="ClusterablePin2ClusterCollection"/>
        /// are contained within the <see cref="List{T}"/> class, which is contained within this class by composition.
        /// </summary>
        private List<Cluster> m_ClusterObjectsList;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the <see cref="ClusterablePin2Layer"/> that is associated with this
        /// <see cref="ClusterablePin2ClusterCollection"/>.
        /// </summary>
        internal ClusterablePin2Layer Layer
        {
            get => m_MarkerLayer;
            // Only the constructor sets this, so the collection stays bound to one layer. A null
            // layer is accepted here, and it would make every method below throw
            // NullReferenceException at Layer.Host.
            private set => m_MarkerLayer = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="List{T}"/> of <see cref="Cluster"/> objects that is associated with this
        /// <see cref="ClusterablePin2ClusterCollection"/>.
        /// </summary>
        internal List<Cluster> Clusters
        {
            get => m_ClusterObjectsList;
            // The reference never changes after construction, but the getter exposes the list
            // itself. Code in the assembly can therefore add or remove clusters, which changes the
            // indices used by every method here.
            private set => m_ClusterObjectsList = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="ClusterablePin2ClusterCollection"/> class.
        /// </summary>
        /// <param name="clusterablePin2Layer">
        /// A <see cref="ClusterablePin2Layer"/> with which to associate this <see cref="ClusterablePin2ClusterCollection"/>.
        /// </param>
        internal ClusterablePin2ClusterCollection(ClusterablePin2Layer clusterablePin2Layer)
        {
            this.Layer = clusterablePin2Layer;
            // The list starts empty, so Count is 0 and every index-based call throws
            // ArgumentOutOfRangeException until clusters are added.
            this.Clusters = new List<Cluster>();
        }

        #endregion

        #region Public Properties, Indexers

        /// <summary>
        /// Gets the <see cref="Cluster"/> object at the given index from the <see cref="ClusterablePin2ClusterCollection"/>.
        /// </summary>
        /// <param name="i">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// within this <see cref="ClusterablePin2ClusterCollection"/> that is to be obtained.</param>
        /// <returns>The <see cref="Cluster"/> object that is located at the given index of
        /// this <see cref="ClusterablePin2ClusterCollection"/>.</returns>
        public Cluster this[int i] => this.Clusters[i];

        /// <summary>
        /// Gets the number of <see cref="Cluster"/> objects contained in this
        /// <see cref="ClusterablePin2ClusterCollection"/>.
        /// </summary>
        public int Count => this.Clusters.Count;

        #endregion Public Properties, Indexers
        
        #region Public Methods

        /// <summary>
        /// Gets the <see cref="DisplayModeOption"/> of the <see cref="Cluster"/> object at the given index.
        /// </summary>
        /// <param name="clusterIndex">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// whose <see cref="DisplayModeOption"/> is to be obtained.
        /// </param>
        /// <returns>The <see cref="DisplayModeOption"/> of the <see cref="Cluster"/> object at the given index of
        /// this <see cref="ClusterablePin2ClusterCollection"/></returns>
        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            this.Layer.Host.EnsureInitialized();

            // Returns the mode stored on the cluster by the last successful set, not a value read
            // back from the map. An index below 0 or at or above Count throws
            // ArgumentOutOfRangeException.
            return this.Clusters[clusterIndex].DisplayMode;
        }

        /// <summary>
        /// Sets the <see cref="DisplayModeOption"/> of the <see cref="Cluster"/> object at the given index.
        /// </summary>
        /// <param name="clusterIndex">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// within this <see cref="ClusterablePin2ClusterCollection"/> whose <see cref="DisplayModeOption"/> is to be set.
        /// </param>
        /// <param name="displayMode">The <see cref="DisplayModeOption"/> to set for the
        /// <see cref="Cluster"/> object at this given index.</param>
        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            this.Layer.Host.EnsureInitialized();
            // Hidden clusters are ignored: nothing is sent, the stored mode is left as it was, and
            // GetDisplayMode keeps returning the old value.
            if (this.Clusters[clusterIndex].Visible)
            {
                // The size is fetched for this index on each call, whereas ApplyDisplayMode takes
                // it as an argument.
                EClusterSize clusterSize = Pin2ClusterExtensions.GetPin2ClusterSize(this, clusterIndex);

                ClusterDisplaySettings imageName;
                // Only MarkerBitmap picks the normal styles; any other mode value selects the
                // highlight styles.
                if (displayMode == DisplayModeOption.Normal)
                {
                    // The enum's integer value is the index, so ClusterStyles must follow
                    // EClusterSize's order. For example, a size whose value is 1 takes the second
                    // entry, and a value past the end throws.
                    imageName = this.Layer.ClusterStyles[(int)clusterSize];
                }
                else
                {
                    imageName = this.Layer.ClusterHighlightStyles[(int)clusterSize];
                }
                string imageNameString = BridgeBase.ScriptBridge.GetImagePath(imageName);

                // The scale is used for both dimensions passed below, so the two values sent
                // always match.
                var dimension = (int)ClusterSizeTable.GetScale(clusterSize);

                Pin2ClusterExtensions.SetPin2ClusterOption(this, clusterIndex, imageNameString, dimension, dimension);

                // The mode is recorded only after the option call returns, so if that call throws,
                // the stored mode still reflects what was last sent.
                this.Clusters[clusterIndex].DisplayMode = displayMode;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Applies the given display mode to the cluster at the given index, using the image and scale of the given cluster size.
        /// </summary>
        internal void ApplyDisplayMode(int clusterIndex, DisplayModeOption displayMode, EClusterSize clusterSize)
        {
            // Makes the same choice and send as SetDisplayMode, but with no Visible check and with
            // the size given by the caller. Hidden clusters are therefore updated as well, and the
            // supplied size is used even if it differs from the cluster's own. Keep both methods
            // choosing styles the same way.
            this.Layer.Host.EnsureInitialized();

            ClusterDisplaySettings settings = displayMode == DisplayModeOption.Normal
                ? this.Layer.ClusterStyles[(int)clusterSize]
                : this.Layer.ClusterHighlightStyles[(int)clusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(settings);
            int size = (int)ClusterSizeTable.GetScale(clusterSize);

            Pin2ClusterExtensions.SetPin2ClusterOption(this, clusterIndex, imagePath, size, size);
            this.Clusters[clusterIndex].DisplayMode = displayMode;
        }

        internal void RefreshCluster(int clusterIndex, bool refresh)
        {
            this.Layer.Host.EnsureInitialized();
        }

        internal void ApplyVisibility(bool visible)
        {
            this.Layer.Host.EnsureInitialized();
            // Applies to every cluster in the collection; the flag is passed unchanged to
            // SetPin2ShowLabels.
            Pin2ClusterExtensions.SetPin2ShowLabels(this, visible);
        }

        internal void SetClusterLabels(bool show)
        {
            this.Layer.Host.EnsureInitialized();
            // Also collection-wide; the flag is passed unchanged to SetPin2ShowCounts.
            Pin2ClusterExtensions.SetPin2ShowCounts(this, show);
        }

        #endregion
    }
}
