/*
 * Keeps the look and interaction switches of one map layer of dot markers and their clusters, and
 * passes every change on to the two collections it owns. Each property setter stores the new value
 * in a field and returns early when nothing changed. It then walks MarkerCollection or
 * ClusterCollection by index and applies the value item by item. Marker looks live in two
 * DotPinDisplaySettings objects that are copied into rather than replaced, and cluster fill
 * colours live in two arrays indexed by cluster size. The constructor fills these before it
 * creates the collections, which are handed this layer.
 */
using System;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy
{
    public sealed class ClusterableDotPinLayer : IFeatureLayer
    {
        #region field

        /// <summary>
        /// Interaction and visibility flags. These defaults are what the getters report before any
        /// setter runs, and each setter compares against the stored value to skip redundant pushes.
        /// </summary>
        private bool _isClusterClickable = true;
        private bool _isClusterInspectable = true;
        private bool _isShowMarkerDescription = true;
        private bool _isMarkerInspectable = true;
        private bool _isMarkerClickable = true;
        private bool _isMarkerDoubleClickable = true;
        private bool _isMarkerDraggable = false;
        private bool _isVisible = true;
        /// <summary>
        /// Drawing order; the ZIndex setter keeps it at zero or above.
        /// </summary>
        private int _zIndex = 0;

        /// <summary>
        /// Created once in the constructor and never reassigned. The property setters copy new
        /// values into these instances, so the getters always return the same objects.
        /// </summary>
        private readonly DotPinDisplaySettings _drawingProperty;
        private readonly DotPinDisplaySettings _highlightDrawingProperty;

        #endregion

        #region property

        /// <summary>
        /// Host the layer was created for; set only by the internal constructor.
        /// </summary>
        internal BridgeBase Host { get; private set; }

        /// <summary>
        /// The <see cref="EFeatureLayerType"/> enum
        /// </summary>
        public EFeatureLayerType FeatureLayerType { get; private set; }

        /// <summary>
        /// A unique identifier of the layer. The string has no specific semantics and is user-managed.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// A user defined caption of the layer. The string has no specific semantics and is user-managed.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The <see cref="DotPinDisplaySettings"/> of the <see cref="ClusterableDotPin"/>.
        /// </summary>
        public DotPinDisplaySettings MarkerDisplaySettings
        {
            get { return _drawingProperty; }
            set
            {
                // A null value is ignored rather than clearing the settings.
                if (value == null)
                    return;

                _drawingProperty.CopyFrom(value);

                // Every existing marker gets the copied settings for its Default mode; with an
                // empty collection only the stored settings change.
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _drawingProperty);
                }
            }
        }

        /// <summary>
        /// The <see cref="DotPinDisplaySettings"/> for Highlight of the <see cref="ClusterableDotPin"/>.
        /// </summary>
        public DotPinDisplaySettings MarkerHighlightDisplaySettings
        {
            get { return _highlightDrawingProperty; }
            set
            {
                if (value == null)
                    return;

                _highlightDrawingProperty.CopyFrom(value);

                // Same as the plain settings, but applied to each marker's Highlight mode.
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, _highlightDrawingProperty);
                }
            }
        }

        /// <summary>
        /// One entry per EClusterSize, indexed by the enum's integer value, for plain and
        /// highlighted clusters.
        /// </summary>
        internal ClusterDisplaySettings[] ClusterColors { get; private set; }
        internal ClusterDisplaySettings[] ClusterHighlightColors { get; private set; }

        public ClusterableDotPinCollection MarkerCollection { get; private set; }
        public ClusterableDotPinClusterCollection ClusterCollection { get; private set; }

        public void SetClusterColor(EClusterSize size, Color color)
        {
            // Indexing by (int)size needs a valid index into the arrays built in the constructor;
            // an out-of-range size throws IndexOutOfRangeException. An unchanged colour returns
            // before anything is redrawn.
            var currentColor = ClusterColors[(int)size].FillColor;
            if (currentColor.Equals(color))
                return;

            ClusterColors[(int)size].FillColor = color;

            // Cluster sizes are pushed to the cluster collection before the loop reads them back
            // per cluster.
            ClusterableDotPinExtensions.PushDotClusterSizes(ClusterCollection);

            for (var i = 0; i < ClusterCollection.Count; i++)
            {
                if (ClusterableDotPinExtensions.GetDotClusterSize(ClusterCollection, i) != size)
                    continue;

                // Only clusters of this size that are in Default mode are redrawn, and highlighted
                // ones are left alone. For example, with three clusters of this size and one of
                // them highlighted, two are redrawn.
                var displayMode = ClusterCollection.GetDisplayMode(i);
                if (displayMode != DisplayModeOption.Normal)
                    continue;

                ClusterCollection.ApplyDisplayMode(i, displayMode, size);
            }
        }

        public void SetClusterHighlightColor(EClusterSize size, Color color)
        {
            var currentColor = ClusterHighlightColors[(int)size].FillColor;
            if (currentColor.Equals(color))
                return;

            ClusterHighlightColors[(int)size].FillColor = color;

            // Works like SetClusterColor but on the highlight array: only clusters of this size
            // currently in Highlight mode are redrawn, and no size push happens first.
            for (var i = 0; i < ClusterCollection.Count; i++)
            {
                if (ClusterableDotPinExtensions.GetDotClusterSize(ClusterCollection, i) != size)
                    continue;

                var displayMode = ClusterCollection.GetDisplayMode(i);

                if (displayMode == DisplayModeOption.Highlight)
                    ClusterCollection.ApplyDisplayMode(i, displayMode, size);
            }
        }

        /// <summary>
        /// The <see cref="object"/> for Tag in the layer.
        /// </summary>
        public object Tag
        {
            get; set;
        }
        #endregion

        #region constructor
        internal ClusterableDotPinLayer(BridgeBase host, string displayName, object tag = null)
        {
            Host = host;
            // Id is taken from displayName as well, so two layers with the same caption share an
            // Id, and later changes to DisplayName leave Id as it was.
            Id = displayName;
            FeatureLayerType = EFeatureLayerType.ClusterableDotPin;
            DisplayName = displayName;

            // Each cluster size gets its own settings objects: plain ones start with the
            // size-specific colour from ClusterSizeTable, and highlighted ones all start with the
            // same default colour.
            var clusterSizes = Enum.GetValues(typeof(EClusterSize));

            ClusterColors = new ClusterDisplaySettings[clusterSizes.Length];
            ClusterHighlightColors = new ClusterDisplaySettings[clusterSizes.Length];
            foreach (EClusterSize clusterSize in clusterSizes)
            {
                // Storing at (int)clusterSize relies on the enum values running from zero without
                // gaps, so each one fits inside an array of Length entries.
                ClusterColors[(int)clusterSize] = new ClusterDisplaySettings()
                {
                    ClusterSize = clusterSize,
                    FillColor = ClusterSizeTable.GetColor(clusterSize)
                };
                ClusterHighlightColors[(int)clusterSize] = new ClusterDisplaySettings()
                {
                    ClusterSize = clusterSize,
                    FillColor = ClusterSizeTable.DefaultColor
                };
            }

            // Highlighted markers start light blue; plain markers start with the settings type's
            // defaults.
            _highlightDrawingProperty = new DotPinDisplaySettings()
            {
                FillColor = Color.LightBlue
            };
            _drawingProperty = new DotPinDisplaySettings();

            // Collections are created last and given this layer, so the colour arrays and display
            // settings already exist when they are built.
            MarkerCollection = new ClusterableDotPinCollection(this);
            ClusterCollection = new ClusterableDotPinClusterCollection(this);

            Tag = tag;
        }
        #endregion

        /// <summary>
        /// Indicates whether a highlight <see cref="ClusterableDotPinCluster"/> and <see cref="ClusterableDotPin"/> can be cliced.
        /// </summary>
        public bool ClusterClickable
        {
            get { return _isClusterClickable; }
            set
            {
                // Setting the current value is a no-op; otherwise the flag is stored and forwarded
                // once to the cluster collection as a whole, not per cluster.
                if (_isClusterClickable == value)
                    return;
                _isClusterClickable = value;
                ClusterCollection.SetVisible(value);
            }
        }

        /// <summary>
        /// Indicates whether a highlight <see cref="ClusterableDotPinCluster"/> and <see cref="ClusterableDotPin"/> can be inspected.
        /// </summary>
        public bool ClusterInspectable
        {
            get { return _isClusterInspectable; }
            set
            {
                // Same early return as above; the new value goes to the cluster collection's label
                // visibility.
                if (_isClusterInspectable == value)
                    return;
                _isClusterInspectable = value;
                ClusterCollection.SetLabelsVisible(value);
            }
        }

        public bool ShowMarkerDescription
        {
            get { return _isShowMarkerDescription; }
            set
            {
                if (_isShowMarkerDescription == value)
                    return;
                _isShowMarkerDescription = value;

                // Marker flags are applied one marker at a time by index. The setters below follow
                // the same pattern, and on an empty collection they only store the flag.
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetShowDescription(i, value);
                }
            }
        }

        /// <summary>
        /// Indicates whether a <see cref="ClusterableDotPin"/> can be inspected.
        /// </summary>
        public bool MarkerInspectable
        {
            get { return _isMarkerInspectable; }
            set
            {
                if (_isMarkerInspectable == value)
                    return;
                _isMarkerInspectable = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetInspectable(i, value);
                }
            }
        }

        /// <summary>
        /// Indicates whether a <see cref="ClusterableDotPin"/> can be cliced.
        /// </summary>
        public bool MarkerClickable
        {
            get { return _isMarkerClickable; }
            set
            {
                if (_isMarkerClickable == value)
                    return;
                _isMarkerClickable = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetClickable(i, value);
                }
            }
        }

        /// <summary>
        /// Indicates whether a <see cref="ClusterableDotPin"/> can be doubled cliced.
        /// </summary>
        public bool MarkerDoubleClickable
        {
            get { return _isMarkerDoubleClickable; }
            set
            {
                if (_isMarkerDoubleClickable == value)
                    return;

                _isMarkerDoubleClickable = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDoubleClickable(i, value);
                }
            }
        }

        /// <summary>
        /// Indicates whether a <see cref="ClusterableDotPin"/> can be draged.
        /// </summary>
        public bool MarkerDraggable
        {
            get { return _isMarkerDraggable; }
            set
            {
                if (_isMarkerDraggable == value)
                    return;
                _isMarkerDraggable = value;

                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDraggable(i, value);
                }
            }
        }

        /// <summary>
        /// Indicates whether a <see cref="ClusterableDotPin"/> is visiable or not.
        /// </summary>
        public bool Visible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                // The visibility change is sent only when markers exist; the flag is stored either
                // way.
                if (MarkerCollection.Count > 0)
                    MarkerCollection.SetAllVisible(value);
            }
        }

        /// <summary>
        /// Sets or retrieves the drawing order of the <see cref="ClusterableDotPin"/> on the map.
        /// </summary>
        public int ZIndex
        {
            get { return _zIndex; }
            set
            {
                if (_zIndex == value)
                    return;
                // Negative values are clamped, so -3 stores 0. The equality check above compares
                // the raw requested value, so setting -3 while already at 0 still gets past it and
                // pushes 0 again.
                if (value < 0)
                {
                    _zIndex = 0;
                }
                else
                {
                    _zIndex = value;
                }
                // The stored, clamped value is pushed, not the requested one.
                if (MarkerCollection.Count > 0)
                    MarkerCollection.SetAllZIndex(_zIndex);
            }
        }
    }
}
