/*
 * Keeps a KmlLayerCollection's local Layers store and the map script in step. Each method changes
 * the local entry keyed by layerId and invokes the matching map script member. The adds pass the
 * layer id, the URL and the four option values in a fixed argument order.
 */
using Calvobex.GoogleMap.Kml;
using Calvobex.GoogleMap.Kml.Data;

// ReSharper disable once CheckNamespace
internal static class KmlLayerCollectionExtensions
{
    #region AddLayer

    internal static KmlLayer AddLayer(this KmlLayerCollection thisCollection, string layerId, string kmlUrl)
    {
        var layer = new KmlLayer(thisCollection, layerId, kmlUrl);

        thisCollection.Layers.Add(layerId, layer);

        // Sends the options the new layer was built with, since this overload takes none from the
        // caller.
        thisCollection.Map.InvokeMember("addLayer", new object[] { layerId, kmlUrl, layer.Options.Clickable, layer.Options.PreserveViewport, layer.Options.ScreenOverlays, layer.Options.ZIndex });

        return layer;
    }

    internal static KmlLayer AddLayerWithOptions(this KmlLayerCollection thisCollection, string layerId, string kmlUrl, KmlLayerOptions options)
    {
        var layer = new KmlLayer(thisCollection, layerId, kmlUrl, options);

        thisCollection.Layers.Add(layerId, layer);

        thisCollection.Map.InvokeMember("addLayer2", new object[] { layerId, kmlUrl, options.Clickable, options.PreserveViewport, options.ScreenOverlays, options.ZIndex });

        return layer;
    }

    #endregion

    #region UpdateLayerUrl

    internal static void UpdateLayerUrl(this KmlLayerCollection thisCollection, string layerId, string kmlUrl)
    {
        var layer = thisCollection.Layers[layerId];
        // Resets the status to Unknown before the script call, because the old status describes
        // the previous URL.
        layer.Status = KmlLayerStatusOption.Unknown;
        layer.Url = kmlUrl;

        thisCollection.Map.InvokeMember("setStatus", new object[] { layerId, kmlUrl });
    }

    #endregion

    #region RemoveLayer

    internal static void RemoveLayer(this KmlLayerCollection thisCollection, string layerId)
    {
        // Removes the script layer before the local entry, so the layer id is still registered
        // while the script call runs.
        thisCollection.Map.InvokeMember("removeKmlLayer", new object[] { layerId });

        thisCollection.Layers.Remove(layerId);
    }

    #endregion
}
