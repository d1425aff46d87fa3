/*
 * A feature exposes only its EFeatureType, through a read-only property.
 */
namespace Calvobex.GoogleMap.Features
{
    /// <summary>
    /// Interface for feature objects.
    /// </summary>
    public interface IFeature
    {
        EFeatureType FeatureType { get; }
    }
}
