/*
 * Keeps the clusters of one pin layer in a list and lets callers count them, fetch them by index,
 * and read or change each cluster's display mode. Every method except the indexer and Count first
 * calls EnsureInitialized on the layer's Owner and then works on the shared list. Changing a mode
 * reads the cluster's size through Pin4ClusterExtensions. That size indexes the layer's normal or
 * highlight color settings, and the script bridge turns the chosen entry into an image path. The
 * path and scale are sent out, and only then is the new mode stored on the cluster.
 */
using System.Collections.Generic;

using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Clusters;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;

namespace Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections
{
    /// <summary>
    /// Represents one of the serveral <see cref="ClusterablePin4ClusterCollection"/> objects used in a
    /// <see cref="ClusterablePin4Layer"/> to control the details of <see cref="Cluster"/> objects.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class provides several methods and properties which allow one to control the details of <see cref="Cluster"/>
    /// objects which can occur in <see cref="ClusterablePin4Layer"/> objects.
    /// </para>
    /// </remarks>
    public sealed class ClusterablePin4ClusterCollection
    {
        #region Private Fields

        /// <summary>
        /// The <see cref="ClusterablePin4Layer"/> with which this <see cref="ClusterablePin4ClusterCollection"/> is associated.
        /// </summary>
        private ClusterablePin4Layer m_MarkerLayer;

        /// <summary>
        /// All <see cref="Cluster"/> objects that belong to the <see cref="ClusterablePin4ClusterCollection"/>
        /// are contained within the <see cref="List{T}"/> class, which is contained within this class by composition.
        /// </summary>
        private List<Cluster> m_ClusterObjectsList;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the <see cref="ClusterablePin4Layer"/> that is associated with this
        /// <see cref="ClusterablePin4ClusterCollection"/>.
        /// </summary>
        internal ClusterablePin4Layer Layer
        {
            get => m_MarkerLayer;
            // Set only by the constructor, so the collection is bound to one layer for good. A
            // null layer is not refused, and it would make every method below throw
            // NullReferenceException at Layer.Owner.
            private set => m_MarkerLayer = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="List{T}"/> of <see cref="Cluster"/> objects that is associated with this
        /// <see cref="ClusterablePin4ClusterCollection"/>.
        /// </summary>
        internal List<Cluster> Clusters
        {
            get => m_ClusterObjectsList;
            // The reference is fixed once constructed, but the getter exposes the list itself.
            // Code in the assembly can therefore insert or remove clusters, which shifts the
            // indices used by every method here.
            private set => m_ClusterObjectsList = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="ClusterablePin4ClusterCollection"/> class.
        /// </summary>
        /// <param name="clusterablePin4Layer">
        /// A <see cref="ClusterablePin4Layer"/> with which to associate this <see cref="ClusterablePin4ClusterCollection"/>.
        /// </param>
        internal ClusterablePin4ClusterCollection(ClusterablePin4Layer clusterablePin4Layer)
        {
            this.Layer = clusterablePin4Layer;
            // The list starts empty, so Count is 0 and any index-based call throws
            // ArgumentOutOfRangeException until clusters are added.
            this.Clusters = new List<Cluster>();
        }

        #endregion

        #region Public Properties, Indexers

        /// <summary>
        /// Gets the <see cref="Cluster"/> object at the given index from the <see cref="ClusterablePin4ClusterCollection"/>.
        /// </summary>
        /// <param name="i">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// within this <see cref="ClusterablePin4ClusterCollection"/> that is to be obtained.</param>
        /// <returns>The <see cref="Cluster"/> object that is located at the given index of
        /// this <see cref="ClusterablePin4ClusterCollection"/>.</returns>
        public Cluster this[int i] => this.Clusters[i];

        /// <summary>
        /// Gets the number of <see cref="Cluster"/> objects contained in this
        /// <see cref="ClusterablePin4ClusterCollection"/>.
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
        /// this <see cref="ClusterablePin4ClusterCollection"/></returns>
        public DisplayModeOption GetDisplayMode(int clusterIndex)
        {
            this.Layer.Owner.EnsureInitialized();

            // Returns the mode stored on the cluster, not a value read back from the map. An index
            // below 0 or at or above Count throws ArgumentOutOfRangeException.
            return this.Clusters[clusterIndex].DisplayMode;
        }

        /// <summary>
        /// Sets the <see cref="DisplayModeOption"/> of the <see cref="Cluster"/> object at the given index.
        /// </summary>
        /// <param name="clusterIndex">A 32-bit signed integer that represents the index of the <see cref="Cluster"/> object
        /// within this <see cref="ClusterablePin4ClusterCollection"/> whose <see cref="DisplayModeOption"/> is to be set.
        /// </param>
        /// <param name="displayMode">The <see cref="DisplayModeOption"/> to set for the
        /// <see cref="Cluster"/> object at this given index.</param>
        public void SetDisplayMode(int clusterIndex, DisplayModeOption displayMode)
        {
            this.Layer.Owner.EnsureInitialized();
            // Invisible clusters are skipped: no option is sent, the stored mode is kept, and
            // GetDisplayMode goes on returning the previous value.
            if (this.Clusters[clusterIndex].Visible)
            {
                // The size is looked up anew for this index on each call, whereas ApplyDisplayMode
                // takes it from the caller.
                EClusterSize clusterSize = Pin4ClusterExtensions.GetPin4ClusterSize(this, clusterIndex);

                ClusterDisplaySettings imageName;
                // Only MarkerBitmap chooses the normal color settings; any other mode value
                // chooses the highlight settings.
                if (displayMode == DisplayModeOption.Normal)
                {
                    // The enum's integer value is the index, so ClusterColorSettings must match
                    // EClusterSize's order. For example, a size whose value is 3 takes the fourth
                    // entry, and a value past the end throws.
                    imageName = this.Layer.ClusterColorSettings[(int)clusterSize];
                }
                else
                {
                    imageName = this.Layer.ClusterHighlightColorSettings[(int)clusterSize];
                }
                string imageNameString = BridgeBase.ScriptBridge.GetImagePath(imageName);

                // The one scale is sent as both dimensions below, so the two values are always the
                // same.
                var dimension = (int)ClusterSizeTable.GetScale(clusterSize);

                Pin4ClusterExtensions.SetPin4ClusterOption(this, clusterIndex, imageNameString, dimension, dimension);

                // The mode is written only after the option call returns, so if that call throws,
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
            // Makes the same lookup and send as SetDisplayMode, but without checking Visible and
            // with the size passed in. Hidden clusters are changed too, and a size that differs
            // from the cluster's own is applied as given. Keep both methods choosing settings by
            // the same rule.
            this.Layer.Owner.EnsureInitialized();

            ClusterDisplaySettings settings = displayMode == DisplayModeOption.Normal
                ? this.Layer.ClusterColorSettings[(int)clusterSize]
                : this.Layer.ClusterHighlightColorSettings[(int)clusterSize];
            string imagePath = BridgeBase.ScriptBridge.GetImagePath(settings);
            int size = (int)ClusterSizeTable.GetScale(clusterSize);

            Pin4ClusterExtensions.SetPin4ClusterOption(this, clusterIndex, imagePath, size, size);
            this.Clusters[clusterIndex].DisplayMode = displayMode;
        }

        internal void RefreshCluster(int clusterIndex, bool refresh)
        {
            this.Layer.Owner.EnsureInitialized();
        }

        internal void ApplyVisibility(bool visible)
        {
            this.Layer.Owner.EnsureInitialized();
            // Applies to the whole collection; the flag is forwarded unchanged to
            // SetPin4ShowLabels.
            Pin4ClusterExtensions.SetPin4ShowLabels(this, visible);
        }

        internal void SetClusterLabels(bool show)
        {
            this.Layer.Owner.EnsureInitialized();
            // Also collection-wide; the flag is forwarded unchanged to SetPin4ShowCounts.
            Pin4ClusterExtensions.SetPin4ShowCounts(this, show);
        }

        #endregion
    }
}
