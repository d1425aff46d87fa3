/*
 * Windows Forms twin of MapInfoWindow: watches a WorkerTask for network changes and, on each one,
 * shows the network message in the map's browser and overlay.
 */
using System;
using Calvobex.GoogleMap.Maps.WindowsForms;

internal class MapWindowBridge
{
    private readonly StringBoolEventHandler _setHtmlWrapper;
    private readonly Map _map;
    private readonly CacheEntry _cacheEntry;
    private readonly WorkerTask _worker;

    internal MapWindowBridge(Map map, CacheEntry cacheEntry)
    {
        _setHtmlWrapper = new StringBoolEventHandler(SetHtml);
        _map = map;
        _worker = new WorkerTask();
        _worker.StateChanged += OnNetworkChanged;
        _cacheEntry = cacheEntry;
        _worker.Attempt();
    }

    internal void RefreshOverlay()
    {
        _worker.Stop();
    }

    private void SetHtml(string html, bool visible)
    {
        _map.Browser.DocumentText = html;
        _map.Overlay.Visible = visible;
    }

    private void OnNetworkChanged(object sender, EventArgs e)
    {
        if (_map.IsUsable())
            _map.BeginInvoke(_setHtmlWrapper, new object[] { MessageRenderer.RenderTwelfth(_cacheEntry), true });
    }
}
