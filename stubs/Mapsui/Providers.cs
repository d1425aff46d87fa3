// Stand-in for package Mapsui 2.x (Mapsui.Providers): features and the in-memory provider; the served
// Mapsui 5 has no net48 build. Feature queries by extent are real.
using System;
using System.Collections.Generic;
using System.Linq;
using Mapsui.Geometries;
using Mapsui.Styles;

namespace Mapsui.Providers
{
    public interface IFeature
    {
        IGeometry Geometry { get; set; }
        IDictionary<IStyle, object> RenderedGeometry { get; }
        ICollection<IStyle> Styles { get; }
        object this[string key] { get; set; }
        IEnumerable<string> Fields { get; }
    }

    public class Feature : IFeature
    {
        private readonly Dictionary<string, object> _dictionary = new Dictionary<string, object>();

        public Feature() { }

        public Feature(IFeature feature)
        {
            Geometry = feature.Geometry;
            foreach (var style in feature.Styles) Styles.Add(style);
            foreach (var field in feature.Fields) this[field] = feature[field];
        }

        public IGeometry Geometry { get; set; }
        public IDictionary<IStyle, object> RenderedGeometry { get; } = new Dictionary<IStyle, object>();
        public ICollection<IStyle> Styles { get; set; } = new List<IStyle>();
        public IEnumerable<string> Fields => _dictionary.Keys;

        /// <summary>A field that was never set reads as null.</summary>
        public virtual object this[string key]
        {
            get => _dictionary.TryGetValue(key, out var value) ? value : null;
            set => _dictionary[key] = value;
        }
    }

    public interface IProvider
    {
        string CRS { get; set; }
        IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution);
        BoundingBox GetExtents();
    }

    public class MemoryProvider : IProvider
    {
        public MemoryProvider() : this(new List<IFeature>()) { }
        public MemoryProvider(IGeometry geometry) : this(new List<IFeature> { new Feature { Geometry = geometry } }) { }
        public MemoryProvider(IEnumerable<IGeometry> geometries) : this(geometries.Select(g => (IFeature)new Feature { Geometry = g }).ToList()) { }
        public MemoryProvider(IFeature feature) : this(new List<IFeature> { feature }) { }
        public MemoryProvider(IEnumerable<IFeature> features) { Features = features.ToList(); }

        public IEnumerable<IFeature> Features { get; private set; }
        public string CRS { get; set; } = "";

        /// <summary>Added to the view box before the query, in world units (points have no extent).</summary>
        public double SymbolSize { get; set; } = 64;

        public void ReplaceFeatures(IEnumerable<IFeature> features) => Features = features.ToList();
        public void Clear() => Features = new List<IFeature>();

        public virtual IEnumerable<IFeature> GetFeaturesInView(BoundingBox box, double resolution)
        {
            if (box == null) throw new ArgumentNullException(nameof(box));
            var grown = box.Grow(SymbolSize * resolution);
            return Features.Where(f => f.Geometry?.BoundingBox != null && f.Geometry.BoundingBox.Intersects(grown)).ToList();
        }

        public BoundingBox GetExtents()
        {
            var boxes = Features.Select(f => f.Geometry?.BoundingBox).Where(b => b != null).ToList();
            return boxes.Count == 0 ? null : new BoundingBox(boxes);
        }
    }
}
