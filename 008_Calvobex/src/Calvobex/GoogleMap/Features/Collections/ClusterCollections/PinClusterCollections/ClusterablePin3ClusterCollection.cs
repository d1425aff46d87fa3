/*
 * Keeps the clusters of one pin layer in a list and lets callers count them, fetch them by index,
 * and read or change each cluster's display mode. Every method except the indexer and Count first
 * calls EnsureInitialized on the layer's Owner and then works on the shared list. Changing a mode
 * reads the cluster's size through Pin3ClusterExtensions. That size indexes the layer's normal or
 * highlight colors, and the script bridge turns the chosen settings into an image path. The path
 * and scale are sent out, and only then is the new mode stored on the cluster.
 */
using System.Collections.Generic;

using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;

namespace Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections
{
    /// <summary>
    /// Represents one of the serveral <see cref="ClusterablePin3ClusterCollection"/> objects used in a
    /// <see cref="ClusterablePin3Layer"/> to control the details of <see cref="Cluster"/> objects.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class provides several methods and properties which allow one to control the details of <see cref="Cluster"/>
    /// objects which can occur in <see cref="ClusterablePin3Layer"/> objects.
    /// </para>
    /// </remarks>
    public sealed class ClusterablePin3ClusterCollection
    {
        #region Private Fields

        /// <summary>
        /// The <see cref="ClusterablePin3Layer"/> with which this <see cref="ClusterablePin3ClusterCollection"/> is associated.
        /// </summary>
        private ClusterablePin3Layer m_MarkerLayer;

        /// <summary>
        /// All <see cref="Cluster"/> objects that belong to the <see cref="ClusterablePin3ClusterCollection"/>
        /// are contained within the <see cref="List{T}"/> class, which is contained within this class by composition.
        /// </summary>
        private List<Cluster> m_ClusterObjectsList;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the <see cref="ClusterablePin3Layer"/> that is associated with this
        /// <see cref="ClusterablePin3ClusterCollection"/>.
        /// </summary>
        internal ClusterablePin3Layer Layer
        {
            get => m_MarkerLayer;
            // Only the constructor assigns this, so the layer link is fixed for the collection's
            // lifetime. A null layer is not checked, and it would make every method below throw
            // NullReferenceException at Layer.Owner.
            private set => m_MarkerLayer = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="List{T}"/> of <see cref="Cluster"/> objects that is associated with this
        /// <see cref="ClusterablePin3ClusterCollection"/>.
        /// </summary>
        internal List<Cluster> Clusters
        {
            get => m_ClusterObjectsList;
            // The list reference is set once, but the getter returns the list itself. Code in the
            // assembly can therefore add or remove clusters, which moves the indices every method
            // here depends on.
            private set => m_ClusterObjectsList = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="ClusterablePin3ClusterCollection"/> class.
        /// </summary>
        /// <param name="clusterablePin3Layer">
        /// A <see cref="ClusterablePin3Layer"/> with which to associate this <see cref="ClusterablePin3ClusterCollection"/>.
        /// </param>
        internal ClusterablePin3ClusterCollection(ClusterablePin3Layer clusterablePin3Layer)
        {
            this.Layer = clusterablePin3Layer;
            // The list starts empty, so Count is 0 and every index-based call throws
            // ArgumentOutOfRangeException until clusters are added.
            this.Clusters = new List<Cluster>();
        }

        #endregion

        #region Public Properties, Indexers

        /// <summary>
        /// Gets the <see cref="Cluster"/> object at the given index from the <see cref="ClusterablePin3ClusterCollection"/>.
        /// </summary>
        /// <param name="i">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// within this <see cref="ClusterablePin3ClusterCollection"/> that is to be obtained.</param>
        /// <returns>The <see cref="Cluster"/> object that is located at the given index of
        /// this <see cref="ClusterablePin3ClusterCollection"/>.</returns>
        public Cluster this[int i] => this.Clusters[i];

        /// <summary>
        /// Gets the number of <see cref="Cluster"/> objects contained in this
        /// <see cref="ClusterablePin3ClusterCollection"/>.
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
        /// this <see cref="ClusterablePin3ClusterCollection"/></returns>
        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            this.Layer.Owner.EnsureInitialized();

            // Gives back the mode kept on the cluster, not one queried from the map. An index
            // below 0 or at or above Count throws ArgumentOutOfRangeException.
            return this.Clusters[clusterIndex].DisplayMode;
        }

        /// <summary>
        /// Sets the <see cref="DisplayModeOption"/> of the <see cref="Cluster"/> object at the given index.
        /// </summary>
        /// <param name="clusterIndex">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// within this <see cref="ClusterablePin3ClusterCollection"/> whose <see cref="DisplayModeOption"/> is to be set.
        /// </param>
        /// <param name="displayMode">The <see cref="DisplayModeOption"/> to set for the
        /// <see cref="Cluster"/> object at this given index.</param>
        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            this.Layer.Owner.EnsureInitialized();
            // Clusters that are not visible are left alone: nothing is sent, the stored mode is
            // not touched, and GetDisplayMode still reports the earlier value.
            if (this.Clusters[clusterIndex].Visible)
            {
                // The size is fetched afresh for this index, whereas ApplyDisplayMode receives it
                // from its caller.
                EClusterSize clusterSize = Pin3ClusterExtensions.GetPin3ClusterSize(this, clusterIndex);

                ClusterDisplaySettings imageName;
                // Only MarkerBitmap uses the normal colors; all other mode values use the
                // highlight colors.
                if (displayMode == DisplayModeOption.Normal)
                {
                    // The enum's integer value is the index, so ClusterColors must be ordered like
                    // EClusterSize. For example, a size whose value is 0 takes the first entry,
                    // and a value beyond the end throws.
                    imageName = this.Layer.ClusterColors[(int)clusterSize];
                }
                else
                {
                    imageName = this.Layer.ClusterHighlightColors[(int)clusterSize];
                }
                string imageNameString = BridgeBase.ScriptBridge.GetImagePath(imageName);

                // A single scale is passed as both dimensions below, so the two values sent are
                // always equal.
                var dimension = (int)ClusterSizeTable.GetScale(clusterSize);

                Pin3ClusterExtensions.SetPin3ClusterOption(this, clusterIndex, imageNameString, dimension, dimension);

                // The mode is set only after the option call succeeds, so if that call throws, the
                // stored mode still agrees with what was last sent.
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
            // Makes the same selection and send as SetDisplayMode, but without the Visible check
            // and using the caller's size. A hidden cluster is therefore updated as well, and a
            // size that differs from the cluster's own is still applied. Keep both methods' color
            // choice aligned.
            this.Layer.Owner.EnsureInitialized();

            ClusterDisplaySettings settings = displayMode == DisplayModeOption.Normal
                ? this.Layer.ClusterColors[(int)clusterSize]
                : this.Layer.ClusterHighlightColors[(int)clusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(settings);
            int size = (int)ClusterSizeTable.GetScale(clusterSize);

            Pin3ClusterExtensions.SetPin3ClusterOption(this, clusterIndex, imagePath, size, size);
            this.Clusters[clusterIndex].DisplayMode = displayMode;
        }

        internal void RefreshCluster(int clusterIndex, bool refresh)
        {
            this.Layer.Owner.EnsureInitialized();
        }

        internal void ApplyVisibility(bool visible)
        {
            this.Layer.Owner.EnsureInitialized();
            // Covers every cluster in the collection; the flag goes unchanged to
            // SetPin3ShowLabels.
            Pin3ClusterExtensions.SetPin3ShowLabels(this, visible);
        }

        internal void SetClusterLabels(bool show)
        {
            this.Layer.Owner.EnsureInitialized();
            // Also collection-wide; the flag goes unchanged to SetPin3ShowCounts.
            Pin3ClusterExtensions.SetPin3ShowCounts(this, show);
        }

        #endregion
    }
}
