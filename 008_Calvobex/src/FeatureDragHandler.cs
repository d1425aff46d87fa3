/*
 * Callback taking a DataFeature, an int and four doubles.
 */
using Calvobex.GoogleMap.DataLayers.Geometries;

internal delegate void FeatureDragHandler(Calvobex.GoogleMap.DataLayers.DataFeature p0, int p1, double p2, double p3, double p4, double p5);
