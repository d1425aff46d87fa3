/// <summary>
/// The licence status source of a map bridge (MapBridge2 / MapBridge3). The key check behind it
/// (key decoder, constant table) is hidden in this build, so the coordinator refuses: its status is
/// always OnlineDenied and the map shows the refusal message instead of the map page.
/// </summary>
internal class RefreshCoordinator : PinEventSource
{
    private readonly CacheEntry entry;
    private readonly BridgeBase bridge;
    private bool released;

    internal RefreshCoordinator(CacheEntry entry, BridgeBase bridge)
    {
        this.entry = entry;
        this.bridge = bridge;
    }

    internal override CacheStatus Owner => CacheStatus.OnlineDenied;

    internal override CacheStatus Anchor => CacheStatus.OnlineDenied;

    internal override bool IsEnabled => false;

    internal override void Initialize()
    {
    }

    internal override bool CanMove()
    {
        if (released)
            return false;
        RaiseMoved(Owner, 0, null);
        return false;
    }

    internal override bool CanDrag()
    {
        if (released)
            return false;
        RaiseDragged(Anchor, 0);
        return false;
    }

    internal override void NotifyOverlayHidden()
    {
        CanMove();
    }

    internal override void Release()
    {
        released = true;
    }
}
