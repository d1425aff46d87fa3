// Stand-in for package Mapsui.Wpf 2.x (assembly Mapsui.UI.Wpf): the served Mapsui 5 has no net48 build.
// A plain WPF panel that holds the Map, a Viewport sized to the control, a Navigator and a renderer; it draws
// nothing itself and has no built-in pan/zoom gestures. Map info queries are real.
using System.Windows;
using System.Windows.Controls;
using Point = Mapsui.Geometries.Point;
using Mapsui.Rendering;
using Mapsui.Rendering.Skia;

namespace Mapsui.UI.Wpf
{
    public class MapControl : Grid
    {
        private Map _map;
        private Navigator _navigator;
        private bool _homed;

        public MapControl()
        {
            Map = new Map();
            SizeChanged += (s, e) =>
            {
                Viewport.SetSize(ActualWidth, ActualHeight);
                // The map's Home runs once the control first has a size, as the viewport needs one to fit an extent.
                if (!_homed && _map != null && Viewport.HasSize)
                {
                    _homed = true;
                    _map.Home?.Invoke(_navigator);
                }
            };
        }

        public Viewport Viewport { get; } = new Viewport();

        public Map Map
        {
            get => _map;
            set
            {
                _map = value;
                _navigator = new Navigator(_map, Viewport);
                _homed = _map != null && Viewport.HasSize;
                if (_homed) _map.Home?.Invoke(_navigator);
            }
        }

        public INavigator Navigator => _navigator;
        public IRenderer Renderer { get; set; } = new MapRenderer();

        /// <summary>Features under the screen position, topmost layer first.</summary>
        public MapInfo GetMapInfo(Point screenPosition, int margin = 0) =>
            Map == null ? null : MapInfoHelper.GetMapInfo(Map.Layers, Viewport, screenPosition, margin);

        public MapInfo GetMapInfo(System.Windows.Point screenPosition, int margin = 0) => GetMapInfo(screenPosition.ToMapsui(), margin);

        public void RefreshData(ChangeType changeType = ChangeType.Discrete) => Map?.RefreshData(Viewport.Extent, Viewport.Resolution, changeType);
        public void RefreshGraphics() => InvalidateVisual();
        public void Refresh(ChangeType changeType = ChangeType.Discrete) { RefreshData(changeType); RefreshGraphics(); }
        public void StopUpdates() { }
        public void Unsubscribe() { }
    }
}

namespace Mapsui.UI.Wpf
{
    using Point = Mapsui.Geometries.Point;

    public static class PointExtensions
    {
        public static Point ToMapsui(this System.Windows.Point point) => new Point(point.X, point.Y);
    }
}

namespace Mapsui.UI.Wpf.Extensions
{
    using Point = Mapsui.Geometries.Point;

    public static class GeometryExtensions
    {
        public static System.Windows.Point ToWpf(this Point point) => new System.Windows.Point(point.X, point.Y);
    }
}
