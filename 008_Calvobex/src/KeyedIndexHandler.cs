/*
 * Callback receiving a string key and an int index, returning nothing.
 */
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.Features.Markers;
using Calvobex.GoogleMap.GeoData;

internal delegate void KeyedIndexHandler(string p0, int p1);
