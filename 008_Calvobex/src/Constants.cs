/// <summary>
/// Names of the map's routed events (WPF Map) and the designer category of the feature layer events
/// (Windows Forms FeatureLayerCollection).
/// </summary>
internal static class Constants
{
    internal const string EventColumnName = "Feature Layer Events";

    internal const string MAP_INITIALIZED_EVENT_NAME = "MapInitialized";
    internal const string MAP_IDLE_EVENT_NAME = "MapIdle";
    internal const string MAP_CENTER_CHANGED_EVENT_NAME = "MapCenterChanged";
    internal const string MAP_ZOOM_CHANGED_EVENT_NAME = "MapZoomChanged";
    internal const string MAP_BOUNDS_CHANGED_EVENT_NAME = "MapBoundsChanged";
    internal const string MAP_MOUSE_MOVE_EVENT_NAME = "MapMouseMove";
    internal const string MAP_MOUSE_UP_EVENT_NAME = "MapMouseUp";
    internal const string MAP_MOUSE_DOWN_EVENT_NAME = "MapMouseDown";
    internal const string MAP_MOUSE_CLICK_EVENT_NAME = "MapMouseClick";
    internal const string MAP_MOUSE_DOUBLE_CLICK_EVENT_NAME = "MapMouseDoubleClick";
}
