using Calvobex.GoogleMap.Exceptions;

internal static class MapExtensions
{
    internal static void EnsureInitialized(this BridgeBase bridge)
    {
        if (!bridge.IsInitialized)
            throw new MapNotInitializedException();
    }
}
