/*
 * Callback receiving a CacheStatus and an int, without LayerNotifyHandler's string.
 */
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.Features;

internal delegate void LayerIndexHandler(CacheStatus p0, int p1);
