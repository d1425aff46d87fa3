/*
 * Callback receiving a CacheStatus, an int and a string.
 */
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.Features;

internal delegate void LayerNotifyHandler(CacheStatus p0, int p1, string p2);
