/*
 * Same string-and-int signature as KeyedIndexHandler, yet a distinct delegate type that does not
 * convert implicitly.
 */
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.Features.Markers;
using Calvobex.GoogleMap.GeoData;

internal delegate void KeyedIndexNotifier(string p0, int p1);
