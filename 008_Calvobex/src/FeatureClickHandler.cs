/*
 * Callback receiving a single DataFeature and returning nothing.
 */
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Markers;

internal delegate void FeatureClickHandler(Calvobex.GoogleMap.DataLayers.DataFeature p0);
