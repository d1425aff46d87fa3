/*
 * Adapts a WPF map control to the bridge base, so readiness flags and script calls go straight to
 * the control and screenshots come back as a BitmapImage. The constructor builds the host from the
 * cache entry and this bridge.
 */
using System.Windows.Media.Imaging;

internal class WpfMapBridge : BridgeBase
{
    private readonly PinEventSource _host;

    internal WpfMapBridge(Calvobex.GoogleMap.Maps.Wpf.Map map, CacheEntry cache)
    {
        MapControl = map;
        _host = new RefreshCoordinator(cache,this) ;
        // Runs once, after the host already holds a reference to this bridge.
        _host.CanMove();
    }

    internal Calvobex.GoogleMap.Maps.Wpf.Map MapControl { get; private set; }

    internal override PinEventSource Surface
    {
        get { return _host; }
    }

    internal override bool IsInitialized
    {
        get { return MapControl.IsMapInitialized; }
    }

    internal override bool IsLoaded
    {
        get { return MapControl.IsMapAvailable; }
    }

    internal override object InvokeMember(string functionName)
    {
        return MapControl.InvokeScript(functionName);
    }
    /// <summary>
    /// The argument array is handed through unchanged.
    /// </summary>
    internal override object InvokeMember(string functionName, object[] args)
    {
        return MapControl.InvokeScriptWithArgs(functionName, args);
    }

    internal override System.Drawing.Image CaptureImage()
    {
        return null;
    }

    internal override BitmapImage CaptureBitmap()
    {
        return MapControl.CaptureScreenshot();
    }
}
