using Calvobex.GoogleMap.Features;
namespace Calvobex.GoogleMap.FeatureLayers
{
    /// <summary>
    /// Interface for feature layers
    /// </summary>
    public interface IFeatureLayer
    {
        /// <summary>
        /// Gets the class underlying the member data type...
        /// </summary>
        EFeatureLayerType FeatureLayerType { get; }

        /// <summary>
        /// The unique id of the feature.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The display name of the feature.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Indicates the visibility of the feature on the map.
        /// </summary>
        bool Visible { get; set; }
    }
}
