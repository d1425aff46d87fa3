/*
 * Renders a cluster size as its underlying integer in decimal text.
 */
using Calvobex.GoogleMap.DisplaySettings.Clusters;

internal static class ClusterSizeExtensions
{
    internal static string ToText (this EClusterSize style)
    {
        return ((int)style).ToString();
    }
}
