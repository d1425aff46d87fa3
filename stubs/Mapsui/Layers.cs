// Stand-in for package Mapsui 2.x (Mapsui.Layers): layers hand out their provider's or their own features by extent
// (a provider-backed layer projects them into the map's system); tile layers fetch nothing (tile fetching is a plain
// stand-in). The served Mapsui 5 has no net48 build.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using BruTile;
using Mapsui.Fetcher;
using Mapsui.Geometries;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.Widgets;

namespace Mapsui.Layers
{
    /// <summary>
    /// Map layers that hand out features for a viewport box. BaseLayer holds the shared settings
    /// and raises PropertyChanged from its backing-field setters. Layer and MemoryLayer pass the
    /// box to their IProvider, and Layer reprojects the box and the features when the provider
    /// names another system. WritableLayer filters its own locked list, and TileLayer takes its
    /// envelope and resolutions from the tile schema.
    /// </summary>
    public interface ILayer : INotifyPropertyChanged
    {
        int Id { get; }
        string Name { get; set; }
        double MinVisible { get; set; }
        double MaxVisible { get; set; }
        bool Enabled { get; set; }
        double Opacity { get; set; }
        IStyle Style { get; set; }
        string CRS { get; set; }
        ITransformation Transformation { get; set; }
        BoundingBox Envelope { get; }
        Hyperlink Attribution { get; set; }
        bool IsMapInfoLayer { get; set; }
        bool Busy { get; set; }
        IReadOnlyList<double> Resolutions { get; }
        event DataChangedEventHandler DataChanged;
        void DataHasChanged();
        IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution);
        bool? IsCrsSupported(string crs);
        void RefreshData(BoundingBox extent, double resolution, ChangeType changeType);
        void ClearCache();
    }

    public abstract class BaseLayer : ILayer
    {
        private static int _instanceCounter;
        private string _name;
        private double _minVisible;
        private double _maxVisible = double.MaxValue;
        private bool _enabled = true;
        private double _opacity = 1;
        private IStyle _style = new VectorStyle();
        private bool _busy;

        protected BaseLayer() : this("") { }
        protected BaseLayer(string name) { _name = name; Id = ++_instanceCounter; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event DataChangedEventHandler DataChanged;

        public int Id { get; }
        public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }
        public double MinVisible { get => _minVisible; set { _minVisible = value; OnPropertyChanged(); } }
        public double MaxVisible { get => _maxVisible; set { _maxVisible = value; OnPropertyChanged(); } }
        public bool Enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; OnPropertyChanged(); } }
        public double Opacity { get => _opacity; set { _opacity = value; OnPropertyChanged(); } }
        public IStyle Style { get => _style; set { _style = value; OnPropertyChanged(); } }
        public bool Busy { get => _busy; set { _busy = value; OnPropertyChanged(); } }
        public string CRS { get; set; }
        public ITransformation Transformation { get; set; }
        public Hyperlink Attribution { get; set; } = new Hyperlink();
        public bool IsMapInfoLayer { get; set; }
        public object Tag { get; set; }

        public abstract BoundingBox Envelope { get; }
        public virtual IReadOnlyList<double> Resolutions => new List<double>();
        public abstract IEnumerable<IFeature> GetFeaturesInView(BoundingBox viewport, double resolution);
        public virtual bool? IsCrsSupported(string crs) => null;
        public virtual void RefreshData(BoundingBox extent, double resolution, ChangeType changeType) { }
        public virtual void ClearCache() { }

        public void DataHasChanged() => OnDataChanged(new DataChangedEventArgs());
        protected void OnDataChanged(DataChangedEventArgs args) => DataChanged?.Invoke(this, args);
        protected virtual void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        public override string ToString() => Name;
    }

    public class MemoryLayer : BaseLayer
    {
        public MemoryLayer() { }
        public MemoryLayer(string name) : base(name) { }

        public IProvider DataSource { get; set; }
        public override BoundingBox Envelope => DataSource?.GetExtents();

        public override IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution) =>
            DataSource?.GetFeaturesInView(box, resolution) ?? Enumerable.Empty<IFeature>();

        public override void RefreshData(BoundingBox extent, double resolution, ChangeType changeType) => DataHasChanged();
    }

    /// <summary>A provider-backed layer; Delayer throttles RefreshData.</summary>
    public class Layer : BaseLayer
    {
        public Layer() { }
        public Layer(string name) : base(name) { }

        public IProvider DataSource { get; set; }
        public Delayer Delayer { get; } = new Delayer();

        /// <summary>The provider's extent, projected into the layer's (the map's) system.</summary>
        public override BoundingBox Envelope
        {
            get
            {
                var extent = DataSource?.GetExtents();
                return extent == null || !Projects ? extent : Transformation.Transform(DataSource.CRS, CRS, extent.Clone());
            }
        }

        /// <summary>The box is in the layer's system; the provider's features come back as projected copies.</summary>
        public override IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution)
        {
            if (DataSource == null) return Enumerable.Empty<IFeature>();
            if (!Projects) return DataSource.GetFeaturesInView(box, resolution);
            return DataSource.GetFeaturesInView(Transformation.Transform(CRS, DataSource.CRS, box.Clone()), resolution)
                .Select(f => (IFeature)new Feature(f) { Geometry = Transformation.Transform(DataSource.CRS, CRS, f.Geometry?.Copy()) }).ToList();
        }

        /// <summary>True when the provider names a system other than the one the map handed to the layer.</summary>
        private bool Projects => Transformation != null && !string.IsNullOrEmpty(CRS) && !string.IsNullOrEmpty(DataSource?.CRS) && DataSource.CRS != CRS;

        /// <summary>
        /// In this stub a refresh only raises DataChanged after the Delayer's wait, and
        /// GetFeaturesInView asks the provider directly; Mapsui's Layer fetches features into a
        /// cache in the background and answers from that cache.
        /// </summary>
        public override void RefreshData(BoundingBox extent, double resolution, ChangeType changeType) =>
            Delayer.ExecuteDelayed(DataHasChanged);
    }

    /// <summary>A layer whose features are added and removed directly.</summary>
    public class WritableLayer : BaseLayer
    {
        private readonly List<IFeature> _features = new List<IFeature>();
        private readonly object _lock = new object();

        public override BoundingBox Envelope
        {
            get
            {
                lock (_lock)
                {
                    var boxes = _features.Select(f => f.Geometry?.BoundingBox).Where(b => b != null).ToList();
                    return boxes.Count == 0 ? null : new BoundingBox(boxes);
                }
            }
        }

        public IEnumerable<IFeature> GetFeatures() { lock (_lock) return _features.ToList(); }

        public override IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution)
        {
            var grown = box.Grow(resolution * 64);
            lock (_lock) return _features.Where(f => f.Geometry?.BoundingBox != null && f.Geometry.BoundingBox.Intersects(grown)).ToList();
        }

        public void Add(IFeature feature) { lock (_lock) _features.Add(feature); }
        public void AddRange(IEnumerable<IFeature> features) { lock (_lock) _features.AddRange(features); }
        public void Clear() { lock (_lock) _features.Clear(); }
        public IFeature Find(IFeature feature) { lock (_lock) return _features.FirstOrDefault(f => ReferenceEquals(f, feature)); }
        public bool TryRemove(IFeature feature) { lock (_lock) return _features.Remove(feature); }
        public override void RefreshData(BoundingBox extent, double resolution, ChangeType changeType) => DataHasChanged();
    }

    /// <summary>A layer over a BruTile tile source: envelope and resolutions come from its schema. It fetches no tiles.</summary>
    public class TileLayer : BaseLayer
    {
        /// <summary>
        /// This stub ignores the tile-count, extra-tile and fetch-strategy arguments, while
        /// Mapsui's TileLayer uses them to size its tile cache and choose how tiles are fetched.
        /// </summary>
        public TileLayer(ITileSource tileSource, int minTiles = 200, int maxTiles = 300, object dataFetchStrategy = null,
            object renderFetchStrategy = null, int minExtraTiles = -1, int maxExtraTiles = -1)
        {
            TileSource = tileSource;
            if (tileSource == null) return;
            Name = tileSource.Name;
            CRS = tileSource.Schema?.Srs;
        }

        public ITileSource TileSource { get; }

        public override BoundingBox Envelope
        {
            get
            {
                var extent = TileSource?.Schema?.Extent;
                return extent == null ? null : new BoundingBox(extent.Value.MinX, extent.Value.MinY, extent.Value.MaxX, extent.Value.MaxY);
            }
        }

        public override IReadOnlyList<double> Resolutions =>
            TileSource?.Schema?.Resolutions.OrderBy(r => r.Key).Select(r => r.Value.UnitsPerPixel).ToList() ?? new List<double>();

        /// <summary>
        /// This stub always returns an empty sequence, unlike Mapsui's TileLayer, which returns the
        /// raster features of tiles it has fetched and cached.
        /// </summary>
        public override IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution) => Enumerable.Empty<IFeature>();
        public override bool? IsCrsSupported(string crs) => string.Equals(crs?.Trim(), CRS?.Trim(), System.StringComparison.OrdinalIgnoreCase);
    }
}
