/*
 * Callback taking a DataFeature, an int, four doubles and a MouseButtonOption.
 */
using Calvobex.GoogleMap.DataLayers.Geometries;

internal delegate void FeatureMouseHandler(Calvobex.GoogleMap.DataLayers.DataFeature p0, int p1, double p2, double p3, double p4, double p5, Calvobex.GoogleMap.Events.MouseButtonOption p6);
