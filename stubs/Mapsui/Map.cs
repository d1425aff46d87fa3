// Stand-in for package Mapsui 2.x (Mapsui, Mapsui.UI, Mapsui.Fetcher, Mapsui.Projection, Mapsui.Utilities): the map,
// its viewport arithmetic (screen/world conversion, extent), navigation and zoom limits are real; the served
// Mapsui 5 has no net48 build.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.UI;
using Mapsui.Widgets;

namespace Mapsui
{
    public enum ChangeType { Continuous, Discrete }

    public class MinMax
    {
        public MinMax(double value1, double value2)
        {
            Min = Math.Min(value1, value2);
            Max = Math.Max(value1, value2);
        }

        public double Min { get; }
        public double Max { get; }
    }

    public enum ZoomMode { Unlimited, KeepWithinResolutions, KeepWithinResolutionsAndAlwaysFillViewport }
    public enum PanMode { Unlimited, KeepCenterWithinExtents, KeepViewportWithinExtents }

    public interface IViewportLimiter
    {
        MinMax ZoomLimits { get; set; }
        BoundingBox PanLimits { get; set; }
        ZoomMode ZoomMode { get; set; }
        PanMode PanMode { get; set; }
        double LimitResolution(double resolution, double screenWidth, double screenHeight, IReadOnlyList<double> mapResolutions, BoundingBox mapEnvelope);
        Point LimitExtent(Point center, BoundingBox mapEnvelope);
    }

    /// <summary>Keeps the resolution within ZoomLimits (or the map's resolutions) and the centre within PanLimits.</summary>
    public class ViewportLimiter : IViewportLimiter
    {
        public MinMax ZoomLimits { get; set; }
        public BoundingBox PanLimits { get; set; }
        public ZoomMode ZoomMode { get; set; } = ZoomMode.KeepWithinResolutions;
        public PanMode PanMode { get; set; } = PanMode.KeepCenterWithinExtents;

        /// <summary>
        /// This stub never reads screenWidth, screenHeight or mapEnvelope, so
        /// KeepWithinResolutionsAndAlwaysFillViewport acts the same as KeepWithinResolutions here.
        /// In Mapsui, that mode also caps the resolution so that the map envelope keeps filling the
        /// viewport.
        /// </summary>
        public double LimitResolution(double resolution, double screenWidth, double screenHeight, IReadOnlyList<double> mapResolutions, BoundingBox mapEnvelope)
        {
            if (ZoomMode == ZoomMode.Unlimited) return resolution;
            var limits = ZoomLimits ?? (mapResolutions != null && mapResolutions.Count > 0 ? new MinMax(mapResolutions.Min(), mapResolutions.Max()) : null);
            if (limits == null) return resolution;
            return Math.Max(limits.Min, Math.Min(limits.Max, resolution));
        }

        /// <summary>
        /// KeepViewportWithinExtents is handled the same as KeepCenterWithinExtents here, clamping
        /// only the centre point. In Mapsui, that mode keeps the whole viewport inside the limits.
        /// </summary>
        public Point LimitExtent(Point center, BoundingBox mapEnvelope)
        {
            var limits = PanLimits ?? mapEnvelope;
            if (PanMode == PanMode.Unlimited || limits == null) return center;
            return new Point(Math.Max(limits.MinX, Math.Min(limits.MaxX, center.X)), Math.Max(limits.MinY, Math.Min(limits.MaxY, center.Y)));
        }
    }

    public interface IReadOnlyViewport
    {
        event PropertyChangedEventHandler ViewportChanged;
        Point Center { get; }
        double Resolution { get; }
        BoundingBox Extent { get; }
        double Width { get; }
        double Height { get; }
        double Rotation { get; }
        bool HasSize { get; }
        Quad WindowExtent { get; }
        bool IsRotated { get; }
        Point ScreenToWorld(Point position);
        Point ScreenToWorld(double x, double y);
        Point WorldToScreen(Point worldPosition);
        Point WorldToScreen(double worldX, double worldY);
    }

    public class Viewport : IReadOnlyViewport
    {
        private Point _center = new Point(0, 0);
        private double _resolution = 1;
        private double _width;
        private double _height;
        private double _rotation;

        public Viewport() { }

        public Viewport(IReadOnlyViewport viewport)
        {
            _center = viewport.Center.Clone();
            _resolution = viewport.Resolution;
            _width = viewport.Width;
            _height = viewport.Height;
            _rotation = viewport.Rotation;
        }

        public event PropertyChangedEventHandler ViewportChanged;

        public Point Center { get => _center; set { _center = value; Changed(nameof(Center)); } }
        public double Resolution { get => _resolution; set { _resolution = value; Changed(nameof(Resolution)); } }
        public double Width { get => _width; set { _width = value; Changed(nameof(Width)); } }
        public double Height { get => _height; set { _height = value; Changed(nameof(Height)); } }
        public double Rotation { get => _rotation; set { _rotation = value; Changed(nameof(Rotation)); } }
        public bool HasSize => _width > 0 && _height > 0;
        public bool IsRotated => !double.IsNaN(_rotation) && _rotation % 360 != 0;

        public Quad WindowExtent
        {
            get
            {
                var halfW = _width * _resolution / 2;
                var halfH = _height * _resolution / 2;
                var corners = new[]
                {
                    new Point(_center.X - halfW, _center.Y - halfH), new Point(_center.X - halfW, _center.Y + halfH),
                    new Point(_center.X + halfW, _center.Y + halfH), new Point(_center.X + halfW, _center.Y - halfH)
                };
                if (IsRotated) corners = corners.Select(c => c.Rotate(-_rotation, _center)).ToArray();
                return new Quad(corners[0], corners[1], corners[2], corners[3]);
            }
        }

        public BoundingBox Extent => WindowExtent.ToBoundingBox();

        public void SetCenter(double x, double y) => Center = new Point(x, y);
        public void SetCenter(Point center) => Center = center.Clone();
        public void SetResolution(double resolution) => Resolution = resolution;
        public void SetRotation(double rotation) => Rotation = rotation;
        public void SetSize(double width, double height) { _width = width; _height = height; Changed(nameof(Width)); }

        public void Transform(Point position, Point previousPosition, double deltaResolution = 1, double deltaRotation = 0)
        {
            var previous = ScreenToWorld(previousPosition);
            var current = ScreenToWorld(position);
            _center = new Point(_center.X + previous.X - current.X, _center.Y + previous.Y - current.Y);
            if (deltaResolution != 1)
            {
                _resolution /= deltaResolution;
                var moved = ScreenToWorld(position);
                _center = new Point(_center.X + current.X - moved.X, _center.Y + current.Y - moved.Y);
            }
            // The rotation is simply added, which turns the view about the centre, so the point
            // under the gesture position drifts. Mapsui instead shifts the centre after rotating
            // so that this point stays in place.
            _rotation += deltaRotation;
            Changed(nameof(Center));
        }

        public Point WorldToScreen(Point worldPosition) => WorldToScreen(worldPosition.X, worldPosition.Y);

        public Point WorldToScreen(double worldX, double worldY)
        {
            var p = IsRotated ? new Point(worldX, worldY).Rotate(_rotation, _center) : new Point(worldX, worldY);
            return new Point((p.X - _center.X) / _resolution + _width / 2, (_center.Y - p.Y) / _resolution + _height / 2);
        }

        public Point ScreenToWorld(Point position) => ScreenToWorld(position.X, position.Y);

        public Point ScreenToWorld(double x, double y)
        {
            var p = new Point(_center.X + (x - _width / 2) * _resolution, _center.Y - (y - _height / 2) * _resolution);
            return IsRotated ? p.Rotate(-_rotation, _center) : p;
        }

        public static Viewport Create(BoundingBox extent, double resolution) => new Viewport
        {
            _center = extent.Centroid, _resolution = resolution, _width = extent.Width / resolution, _height = extent.Height / resolution
        };

        private void Changed(string name) => ViewportChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public interface INavigator
    {
        void NavigateTo(BoundingBox extent, ScaleMethod scaleMethod = ScaleMethod.Fit, long duration = 0);
        void NavigateTo(Point center, double resolution, long duration = 0);
        void NavigateToFullEnvelope(ScaleMethod scaleMethod = ScaleMethod.Fill, long duration = 0);
        void NavigateTo(Point center, long duration = 0);
        void ZoomTo(double resolution, long duration = 0);
        void ZoomTo(double resolution, Point centerOfZoom, long duration = 0);
        void ZoomIn(long duration = -1);
        void ZoomOut(long duration = -1);
        void ZoomIn(Point centerOfZoom, long duration = -1);
        void ZoomOut(Point centerOfZoom, long duration = -1);
        void CenterOn(double x, double y, long duration = 0);
        void CenterOn(Point center, long duration = 0);
        void RotateTo(double rotation, long duration = 0);
        void FlyTo(Point center, double maxResolution, long duration = 2000);
    }

    public enum ScaleMethod { Fit, Fill }

    /// <summary>Moves the viewport at once (no animation): the durations are accepted and ignored.</summary>
    public class Navigator : INavigator
    {
        private readonly Map _map;
        private readonly Viewport _viewport;

        public Navigator(Map map, Viewport viewport)
        {
            _map = map;
            _viewport = viewport;
        }

        public event EventHandler Navigated;

        private IReadOnlyList<double> Resolutions => _map?.Resolutions ?? new List<double>();

        private double Limit(double resolution) =>
            _map?.Limiter?.LimitResolution(resolution, _viewport.Width, _viewport.Height, Resolutions, _map.Envelope) ?? resolution;

        public void NavigateTo(BoundingBox extent, ScaleMethod scaleMethod = ScaleMethod.Fit, long duration = 0)
        {
            if (extent == null || !_viewport.HasSize) return;
            var rx = extent.Width / _viewport.Width;
            var ry = extent.Height / _viewport.Height;
            var resolution = scaleMethod == ScaleMethod.Fit ? Math.Max(rx, ry) : Math.Min(rx, ry);
            NavigateTo(extent.Centroid, resolution);
        }

        public void NavigateTo(Point center, double resolution, long duration = 0)
        {
            _viewport.SetCenter(center);
            _viewport.SetResolution(Limit(resolution));
            Navigated?.Invoke(this, EventArgs.Empty);
        }

        public void NavigateToFullEnvelope(ScaleMethod scaleMethod = ScaleMethod.Fill, long duration = 0) => NavigateTo(_map?.Envelope, scaleMethod, duration);
        public void NavigateTo(Point center, long duration = 0) => CenterOn(center, duration);
        public void ZoomTo(double resolution, long duration = 0) { _viewport.SetResolution(Limit(resolution)); Navigated?.Invoke(this, EventArgs.Empty); }

        public void ZoomTo(double resolution, Point centerOfZoom, long duration = 0)
        {
            var world = _viewport.ScreenToWorld(centerOfZoom);
            _viewport.SetResolution(Limit(resolution));
            var moved = _viewport.ScreenToWorld(centerOfZoom);
            _viewport.SetCenter(new Point(_viewport.Center.X + world.X - moved.X, _viewport.Center.Y + world.Y - moved.Y));
            Navigated?.Invoke(this, EventArgs.Empty);
        }

        public void ZoomIn(long duration = -1) => ZoomTo(Utilities.ZoomHelper.ZoomIn(Resolutions, _viewport.Resolution));
        public void ZoomOut(long duration = -1) => ZoomTo(Utilities.ZoomHelper.ZoomOut(Resolutions, _viewport.Resolution));
        public void ZoomIn(Point centerOfZoom, long duration = -1) => ZoomTo(Utilities.ZoomHelper.ZoomIn(Resolutions, _viewport.Resolution), centerOfZoom);
        public void ZoomOut(Point centerOfZoom, long duration = -1) => ZoomTo(Utilities.ZoomHelper.ZoomOut(Resolutions, _viewport.Resolution), centerOfZoom);
        public void CenterOn(double x, double y, long duration = 0) => CenterOn(new Point(x, y));
        public void CenterOn(Point center, long duration = 0) { _viewport.SetCenter(center); Navigated?.Invoke(this, EventArgs.Empty); }
        public void RotateTo(double rotation, long duration = 0) { _viewport.SetRotation(rotation); Navigated?.Invoke(this, EventArgs.Empty); }
        /// <summary>
        /// This stub jumps to the centre and leaves the viewport at maxResolution. Mapsui animates
        /// the flight and uses maxResolution only as the furthest zoom-out partway through it.
        /// </summary>
        public void FlyTo(Point center, double maxResolution, long duration = 2000) => NavigateTo(center, maxResolution);
    }

    public class LayerCollection : IEnumerable<ILayer>
    {
        private readonly List<ILayer> _layers = new List<ILayer>();

        public event EventHandler Changed;

        public int Count => _layers.Count;
        public ILayer this[int index] => _layers[index];

        /// <summary>Raised for each layer added or inserted, before Changed.</summary>
        public event Action<ILayer> LayerAdded;

        public void Add(params ILayer[] layers) { foreach (var layer in layers.Where(l => l != null)) { _layers.Add(layer); LayerAdded?.Invoke(layer); } Changed?.Invoke(this, EventArgs.Empty); }
        public void Insert(int index, params ILayer[] layers) { _layers.InsertRange(index, layers); foreach (var layer in layers.Where(l => l != null)) LayerAdded?.Invoke(layer); Changed?.Invoke(this, EventArgs.Empty); }
        public bool Remove(params ILayer[] layers) { var removed = layers.Count(l => _layers.Remove(l)) > 0; Changed?.Invoke(this, EventArgs.Empty); return removed; }
        public void Clear() { _layers.Clear(); Changed?.Invoke(this, EventArgs.Empty); }
        public void Move(int index, ILayer layer) { _layers.Remove(layer); _layers.Insert(Math.Min(index, _layers.Count), layer); Changed?.Invoke(this, EventArgs.Empty); }
        public IEnumerator<ILayer> GetEnumerator() => _layers.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Map : INotifyPropertyChanged
    {
        private string _crs;

        public Map()
        {
            Layers.Changed += (s, e) => OnPropertyChanged(nameof(Layers));
            // An added layer works in the map's system: it projects its provider's data with the map's transformation.
            Layers.LayerAdded += layer => { layer.CRS = CRS; layer.Transformation = Transformation; };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<MapInfoEventArgs> Info;

        public string CRS { get => _crs; set { _crs = value; OnPropertyChanged(nameof(CRS)); } }
        public ITransformation Transformation { get; set; }
        public LayerCollection Layers { get; } = new LayerCollection();
        public List<IWidget> Widgets { get; } = new List<IWidget>();
        public IViewportLimiter Limiter { get; set; } = new ViewportLimiter();
        public Color BackColor { get; set; } = Color.White;
        public Action<INavigator> Home { get; set; } = n => n.NavigateToFullEnvelope();
        public bool RotationLock { get; set; }
        public bool ZoomLock { get; set; }
        public bool PanLock { get; set; }

        /// <summary>The union of the enabled layers' envelopes.</summary>
        public BoundingBox Envelope
        {
            get
            {
                var boxes = Layers.Where(l => l.Enabled && l.Envelope != null).Select(l => l.Envelope).ToList();
                return boxes.Count == 0 ? null : new BoundingBox(boxes);
            }
        }

        /// <summary>The resolutions of the first layer that has any.</summary>
        public IReadOnlyList<double> Resolutions =>
            Layers.Select(l => l.Resolutions).FirstOrDefault(r => r != null && r.Count > 0) ?? new List<double>();

        public IEnumerable<IWidget> GetWidgetsOfMapAndLayers() =>
            Widgets.Concat(Layers.Where(l => l.Enabled && l.Attribution != null).Select(l => (IWidget)l.Attribution));

        public void ClearCache() { foreach (var layer in Layers) layer.ClearCache(); }

        public void RefreshData(BoundingBox extent, double resolution, ChangeType changeType)
        {
            foreach (var layer in Layers) layer.RefreshData(extent, resolution, changeType);
        }

        public void InvokeInfo(MapInfoEventArgs args) => Info?.Invoke(this, args);

        protected virtual void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

namespace Mapsui.UI
{
    public class MapInfoRecord
    {
        public MapInfoRecord(IFeature feature, IStyle style, ILayer layer)
        {
            Feature = feature; Style = style; Layer = layer;
        }

        public IFeature Feature { get; }
        public IStyle Style { get; }
        public ILayer Layer { get; }
    }

    public class MapInfo
    {
        public Point ScreenPosition { get; set; }
        public Point WorldPosition { get; set; }
        public double Resolution { get; set; }
        public IFeature Feature { get; set; }
        public IStyle Style { get; set; }
        public ILayer Layer { get; set; }
        public List<MapInfoRecord> MapInfoRecords { get; } = new List<MapInfoRecord>();
    }

    public class MapInfoEventArgs : EventArgs
    {
        public MapInfo MapInfo { get; set; }
        public int NumTaps { get; set; }
        public bool Handled { get; set; }
    }

    public static class MapInfoHelper
    {
        /// <summary>
        /// Features of the map-info layers under the screen position, topmost layer first; points count as hit within
        /// margin pixels, other geometries when the position lies within margin pixels of them.
        /// </summary>
        public static MapInfo GetMapInfo(IEnumerable<ILayer> layers, IReadOnlyViewport viewport, Point screenPosition, int margin = 4)
        {
            var world = viewport.ScreenToWorld(screenPosition);
            var info = new MapInfo { ScreenPosition = screenPosition, WorldPosition = world, Resolution = viewport.Resolution };
            var tolerance = margin * viewport.Resolution;
            var box = new BoundingBox(world.X, world.Y, world.X, world.Y).Grow(tolerance);
            foreach (var layer in layers.Reverse())
            {
                if (!layer.Enabled || !layer.IsMapInfoLayer || viewport.Resolution < layer.MinVisible || viewport.Resolution > layer.MaxVisible) continue;
                foreach (var feature in layer.GetFeaturesInView(box, viewport.Resolution).Reverse())
                {
                    if (feature.Geometry == null || feature.Geometry.Distance(world) > tolerance) continue;
                    var style = feature.Styles.FirstOrDefault() ?? layer.Style;
                    info.MapInfoRecords.Add(new MapInfoRecord(feature, style, layer));
                }
            }
            var first = info.MapInfoRecords.FirstOrDefault();
            info.Feature = first?.Feature;
            info.Style = first?.Style;
            info.Layer = first?.Layer;
            return info;
        }
    }
}

namespace Mapsui.Fetcher
{
    public class DataChangedEventArgs : EventArgs
    {
        public DataChangedEventArgs() { }
        public DataChangedEventArgs(Exception error, bool cancelled, object info, string layerName = null)
        {
            Error = error; Cancelled = cancelled; Info = info; LayerName = layerName;
        }

        public Exception Error { get; }
        public bool Cancelled { get; }
        public object Info { get; }
        public string LayerName { get; }
    }

    public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);

    /// <summary>Runs an action at most once per MillisecondsToWait, the last request winning.</summary>
    public class Delayer
    {
        private readonly object _lock = new object();
        private System.Threading.Timer _timer;
        private Action _pending;

        public int MillisecondsToWait { get; set; } = 500;
        public bool StartWithDelay { get; set; }

        public void ExecuteDelayed(Action action)
        {
            if (!StartWithDelay || MillisecondsToWait <= 0)
            {
                action();
                return;
            }
            lock (_lock)
            {
                _pending = action;
                if (_timer == null)
                    _timer = new System.Threading.Timer(_ =>
                    {
                        Action run;
                        lock (_lock) { run = _pending; _pending = null; _timer?.Dispose(); _timer = null; }
                        run?.Invoke();
                    }, null, MillisecondsToWait, System.Threading.Timeout.Infinite);
            }
        }
    }
}

namespace Mapsui.Projection
{
    public interface ITransformation
    {
        IGeometry Transform(string fromCRS, string toCRS, IGeometry ogcGeometry);
        BoundingBox Transform(string fromCRS, string toCRS, BoundingBox boundingBox);
        bool? IsProjectionSupported(string fromCRS, string toCRS);
    }

    /// <summary>The vertices a transformation has to move, in place.</summary>
    public static class GeometryIterator
    {
        public static IEnumerable<Point> AllVertices(IGeometry geometry) => geometry?.AllVertices() ?? Enumerable.Empty<Point>();
    }

    public static class BoundingBoxIterator
    {
        public static IEnumerable<Point> AllVertices(BoundingBox box) => new[] { box.Min, box.Max };
    }
}

namespace Mapsui.Utilities
{
    public static class ZoomHelper
    {
        /// <summary>The resolution at which the world size fits (Fit) or fills (Fill) the screen size.</summary>
        public static double DetermineResolution(double worldWidth, double worldHeight, double screenWidth, double screenHeight,
            ScaleMethod scaleMethod = ScaleMethod.Fit)
        {
            var widthResolution = worldWidth / screenWidth;
            var heightResolution = worldHeight / screenHeight;
            return scaleMethod == ScaleMethod.Fit ? Math.Max(widthResolution, heightResolution) : Math.Min(widthResolution, heightResolution);
        }

        /// <summary>The next smaller resolution in the list, or half the current one without a list.</summary>
        public static double ZoomIn(IReadOnlyList<double> resolutions, double resolution)
        {
            if (resolutions == null || resolutions.Count == 0) return resolution / 2.0;
            foreach (var r in resolutions.OrderByDescending(r => r))
                if (r < resolution - resolution * 1e-9) return r;
            return resolutions.Min();
        }

        /// <summary>The next larger resolution in the list, or double the current one without a list.</summary>
        public static double ZoomOut(IReadOnlyList<double> resolutions, double resolution)
        {
            if (resolutions == null || resolutions.Count == 0) return resolution * 2.0;
            foreach (var r in resolutions.OrderBy(r => r))
                if (r > resolution + resolution * 1e-9) return r;
            return resolutions.Max();
        }
    }
}
