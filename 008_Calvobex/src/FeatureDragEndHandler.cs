/// <summary>
/// Same parameter list as FeatureDragHandler, but a separate delegate type.
/// </summary>
internal delegate void FeatureDragEndHandler(Calvobex.GoogleMap.DataLayers.DataFeature p0, int p1, double p2, double p3, double p4, double p5);
