/*
 * Adapts a Map control to the BridgeBase contract by forwarding readiness checks, script calls and
 * image capture to the owning Map. CaptureBitmap always yields null, so only CaptureImage returns
 * a picture.
 */
using Calvobex.GoogleMap.Maps.WindowsForms;
using System.Drawing;
using System.Windows.Media.Imaging;

internal class WinFormsMapBridge : BridgeBase
{
    private readonly PinEventSource _surface;
    private readonly Map _owner;

    internal WinFormsMapBridge(Map owner, CacheEntry cache)
        : base()
    {
        _owner = owner;
        // The coordinator gets this bridge before the constructor finishes, and CanMove runs
        // immediately afterwards, so _owner must already be assigned.
        _surface = new RefreshCoordinator(cache, this);
        _surface.CanMove();
    }

    internal override PinEventSource Surface => _surface;

    internal override bool IsInitialized => _owner.IsMapInitialized;

    internal override bool IsLoaded => _owner.IsMapAvailable;

    internal override object InvokeMember(string scriptName) 
        => _owner.InvokeScript(scriptName);

    internal override object InvokeMember(string scriptName, object[] args) 
        => _owner.InvokeScriptWithArgs(scriptName, args);

    internal override Image CaptureImage() 
        => _owner.GetMapImage();

    internal override BitmapImage CaptureBitmap()
        => null;

}
