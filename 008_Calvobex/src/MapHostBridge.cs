/*
 * WPF twin of MapViewBinder: holds the licence and API keys in the bridge's label settings and, on
 * each licence status the bridge's Surface reports, puts the map page or the matching message into
 * the map's browser.
 */
using System.Windows;
using Calvobex.GoogleMap.Maps.Wpf;

/// <summary>
/// Connects a WPF Map with its WpfMapBridge. It subscribes to the Surface's Moved event and, for
/// each status reported, loads either the map page or a rendered message into the map's Browser.
/// </summary>
internal class MapHostBridge
{
    private readonly Map _map;
    private readonly WpfMapBridge _bridge;
    private readonly CacheEntry _options;

    internal MapHostBridge(Map map, WpfMapBridge bridge, CacheEntry options)
    {
        _map = map;
        _bridge = bridge;
        _options = options;
        // From this point on, every Moved report reaches OnStatusChanged.
        _bridge.Surface.Moved += OnStatusChanged;
    }

    /// <summary>
    /// Reads and writes go straight to the bridge's FeatureStore.Title; nothing is cached here.
    /// </summary>
    internal string LabelText
    {
        get => _bridge.FeatureStore.Title;
        set => _bridge.FeatureStore.Title = value;
    }

    internal string AltLabelText
    {
        get => _bridge.FeatureStore.Description;
        set => _bridge.FeatureStore.Description = value;
    }

    internal void ResetView()
    {
        // This touches the panel on the calling thread, so it has to be called on the UI thread,
        // whereas Show goes through the dispatcher.
        _map.OverlayPanel.Visibility = Visibility.Collapsed;
        _bridge.Surface.NotifyOverlayHidden();
    }

    private void Show(string html, bool overlay)
    {
        // The call is queued asynchronously on the application dispatcher, so the browser is
        // touched only on the UI thread. When there is no current Application, nothing is shown.
        Application.Current?.Dispatcher.BeginInvoke(new StringBoolEventHandler(SetContent), html, overlay);
    }

    private void SetContent(string html, bool overlay)
    {
        _map.Browser.NavigateToString(html);
        // overlay set to true makes OverlayPanel visible, while false collapses it.
        _map.OverlayPanel.Visibility = overlay ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnStatusChanged(object sender, FeatureEventArgs e)
    {
        // A status that differs from the Surface's Owner shows the fourth message and stops; only
        // a matching status reaches the switch.
        if (e.State != _bridge.Surface.Owner)
        {
            Show(MessageRenderer.RenderFourth(_options), true);
            return;
        }

        switch (e.State)
        {
            case CacheStatus.Loading:
                Show(MessageRenderer.RenderFifth(_options), true);
                break;
            // All three ready states build the map page.
            case CacheStatus.OnlineReady:
            case CacheStatus.CachedReady:
            case CacheStatus.OfflineReady:
                // The flags are filled from the three layer switches of DataLayerService: traffic
                // sets IsOnline, bicycling sets HasLocalAccess, and transit sets HasInternet.
                var flags = new NetworkFlags
                {
                    IsOnline = _map.DataLayerService.TrafficLayerEnable,
                    HasLocalAccess = _map.DataLayerService.BicyclingLayerEnable,
                    HasInternet = _map.DataLayerService.TransitLayerEnable
                };
                // Passes false, the event's Name and its Offset to the builder, and the overlay is
                // collapsed so the page shows.
                Show(MapHtmlBuilder.BuildMapScript(_map, flags, false, e.Name, _options, e.Offset), false);
                break;
            case CacheStatus.OnlineTimedOut:
                Show(MessageRenderer.RenderTenth(_options), true);
                break;
            case CacheStatus.CachedExpired:
                Show(MessageRenderer.RenderEleventh(_options), true);
                break;
            case CacheStatus.OnlineFailed:
            case CacheStatus.CachedFailed:
                Show(MessageRenderer.RenderSixth(_options), true);
                break;
            case CacheStatus.OnlineDenied:
            case CacheStatus.CachedDenied:
                Show(MessageRenderer.RenderNinth(_options), true);
                break;
            case CacheStatus.OfflineUnavailable:
                Show(MessageRenderer.RenderEighth(_options), true);
                break;
            default:
                // Any unlisted status falls back to the same message as a status that does not
                // match.
                Show(MessageRenderer.RenderFourth(_options), true);
                break;
        }
    }
}
