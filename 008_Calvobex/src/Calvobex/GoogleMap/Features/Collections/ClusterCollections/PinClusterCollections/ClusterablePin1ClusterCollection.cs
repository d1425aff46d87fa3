/*
 * Keeps the clusters of one pin layer in a list and lets callers count them, fetch them by index,
 * and read or change each cluster's display mode. Every method except the indexer and Count first
 * calls the layer host's EnsureInitialized and then works on the shared list. Changing a mode
 * reads the cluster's size through Pin1ClusterExtensions. That size indexes the layer's normal or
 * highlight settings, and the script bridge turns the chosen settings into an image path. The path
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
    /// Represents one of the serveral <see cref="ClusterablePin1ClusterCollection"/> objects used in a
    /// <see cref="ClusterablePin1Layer"/> to control the details of <see cref="Cluster"/> objects.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class provides several methods and properties which allow one to control the details of <see cref="Cluster"/>
    /// objects which can occur in <see cref="ClusterablePin1Layer"/> objects.
    /// </para>
    /// </remarks>
    public sealed class ClusterablePin1ClusterCollection
    {
        #region Private Fields

        /// <summary>
        /// The <see cref="ClusterablePin1Layer"/> with which this <see cref="ClusterablePin1ClusterCollection"/> is associated.
        /// </summary>
        private ClusterablePin1Layer m_MarkerLayer;

        /// <summary>
        /// All <see cref="Cluster"/> objects that belong to the <see cref="ClusterablePin1ClusterCollection"/>
        /// are contained within the <see cref="List{T}"/> class, which is contained within this class by composition.
        /// </summary>
        private List<Cluster> m_ClusterObjectsList;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the <see cref="ClusterablePin1Layer"/> that is associated with this
        /// <see cref="ClusterablePin1ClusterCollection"/>.
        /// </summary>
        internal ClusterablePin1Layer Layer
        {
            get => m_MarkerLayer;
            // Only the constructor sets this, so a collection stays tied to one layer for its
            // whole life. A null layer is not rejected, and it would make every method below throw
            // NullReferenceException at Layer.Host.
            private set => m_MarkerLayer = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="List{T}"/> of <see cref="Cluster"/> objects that is associated with this
        /// <see cref="ClusterablePin1ClusterCollection"/>.
        /// </summary>
        internal List<Cluster> Clusters
        {
            get => m_ClusterObjectsList;
            // The reference is fixed after construction, but the getter hands out the list itself.
            // Code in the assembly can therefore add or remove clusters, which shifts the indices
            // that every method here relies on.
            private set => m_ClusterObjectsList = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="ClusterablePin1ClusterCollection"/> class.
        /// </summary>
        /// <param name="clusterablePin1Layer">
        /// A <see cref="ClusterablePin1Layer"/> with which to associate this <see cref="ClusterablePin1ClusterCollection"/>.
        /// </param>
        internal ClusterablePin1ClusterCollection(ClusterablePin1Layer clusterablePin1Layer)
        {
            this.Layer = clusterablePin1Layer;
            // The list starts empty, so Count is 0 and every index-based call throws
            // ArgumentOutOfRangeException until clusters are added.
            this.Clusters = new List<Cluster>();
        }

        #endregion

        #region Public Properties, Indexers

        /// <summary>
        /// Gets the <see cref="Cluster"/> object at the given index from the <see cref="ClusterablePin1ClusterCollection"/>.
        /// </summary>
        /// <param name="i">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// within this <see cref="ClusterablePin1ClusterCollection"/> that is to be obtained.</param>
        /// <returns>The <see cref="Cluster"/> object that is located at the given index of
        /// this <see cref="ClusterablePin1ClusterCollection"/>.</returns>
        public Cluster this[int i] => this.Clusters[i];

        /// <summary>
        /// Gets the number of <see cref="Cluster"/> objects contained in this
        /// <see cref="ClusterablePin1ClusterCollection"/>.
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
        /// this <see cref="ClusterablePin1ClusterCollection"/></returns>
        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            this.Layer.Host.EnsureInitialized();

            // Returns the mode last stored on the cluster, not one read back from the map. An
            // index below 0 or at or above Count throws ArgumentOutOfRangeException.
            return this.Clusters[clusterIndex].DisplayMode;
        }

        /// <summary>
        /// Sets the <see cref="DisplayModeOption"/> of the <see cref="Cluster"/> object at the given index.
        /// </summary>
        /// <param name="clusterIndex">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// within this <see cref="ClusterablePin1ClusterCollection"/> whose <see cref="DisplayModeOption"/> is to be set.
        /// </param>
        /// <param name="displayMode">The <see cref="DisplayModeOption"/> to set for the
        /// <see cref="Cluster"/> object at this given index.</param>
        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            this.Layer.Host.EnsureInitialized();
            // Hidden clusters are skipped entirely: nothing is sent, the stored mode stays the
            // same, and a later GetDisplayMode still returns the old value.
            if (this.Clusters[clusterIndex].Visible)
            {
                // The size is looked up for this index on every call, whereas ApplyDisplayMode
                // takes it from its caller.
                EClusterSize clusterSize = Pin1ClusterExtensions.GetPin1ClusterSize(this, clusterIndex);

                ClusterDisplaySettings imageName;
                // Only MarkerBitmap selects the normal colors; every other mode value falls
                // through to the highlight colors.
                if (displayMode == DisplayModeOption.Normal)
                {
                    // The enum's integer value is used as the index, so ClusterColors must be
                    // ordered like EClusterSize. For example, a size whose value is 2 picks the
                    // third entry, and a value past the end throws.
                    imageName = this.Layer.ClusterColors[(int)clusterSize];
                }
                else
                {
                    imageName = this.Layer.ClusterHighlightColors[(int)clusterSize];
                }
                string imageNameString = BridgeBase.ScriptBridge.GetImagePath(imageName);

                // One scale serves as both dimensions passed below, so the two values sent are
                // always equal.
                var dimension = (int)ClusterSizeTable.GetScale(clusterSize);

                Pin1ClusterExtensions.SetPin1ClusterOption(this, clusterIndex, imageNameString, dimension, dimension);

                // The mode is stored only after the option call returns, so if that call throws,
                // the recorded mode still matches what was last sent.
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
            // Makes the same selection and send as SetDisplayMode, but with no Visible check and
            // with the size supplied by the caller. A hidden cluster is therefore updated too, and
            // the given size is used even if it differs from the cluster's own. Keep both methods'
            // selection rules in step.
            this.Layer.Host.EnsureInitialized();

            ClusterDisplaySettings settings = displayMode == DisplayModeOption.Normal
                ? this.Layer.ClusterColors[(int)clusterSize]
                : this.Layer.ClusterHighlightColors[(int)clusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(settings);
            int size = (int)ClusterSizeTable.GetScale(clusterSize);

            Pin1ClusterExtensions.SetPin1ClusterOption(this, clusterIndex, imagePath, size, size);
            this.Clusters[clusterIndex].DisplayMode = displayMode;
        }

        internal void RefreshCluster(int clusterIndex, bool refresh)
        {
            this.Layer.Host.EnsureInitialized();
        }

        internal void ApplyVisibility(bool visible)
        {
            this.Layer.Host.EnsureInitialized();
            // Acts on the whole collection rather than one cluster and forwards the flag unchanged
            // to SetPin1ShowLabels.
            Pin1ClusterExtensions.SetPin1ShowLabels(this, visible);
        }

        internal void SetClusterLabels(bool show)
        {
            this.Layer.Host.EnsureInitialized();
            // Also collection-wide; the flag goes unchanged to SetPin1ShowCounts.
            Pin1ClusterExtensions.SetPin1ShowCounts(this, show);
        }

        #endregion
    }
}
