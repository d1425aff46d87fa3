/*
 * Keeps the state of one layer of icons that group into clusters. It holds per-layer flags for
 * clicking, inspecting, double clicking, dragging, description display, visibility and draw order,
 * plus normal and highlighted styles for icons and for each cluster size. Every setter returns
 * early when the value is unchanged. Otherwise it stores the value and forwards it to the icon or
 * cluster collection, either per item by index or in one call. Cluster colors live in two arrays
 * indexed by the cluster size's integer value, filled in the constructor before either collection
 * is built.
 */
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections;

namespace Calvobex.GoogleMap.FeatureLayers
{
    /// <summary>
    /// Represents features that are rendered in a clusterable 'icon'-style layer
    /// </summary>
    public sealed class ClusterableIconLayer : IFeatureLayer
    {
        private bool _clusterClickable = true;
        private bool _clusterInspectable = true;
        /// <summary>
        /// Left false here, but the constructor sets it to true, so descriptions start shown.
        /// </summary>
        private bool _showIconDescription;
        private bool _iconInspectable = true;
        private bool _iconClickable = true;
        private bool _iconDoubleClickable = true;
        private bool _iconDraggable;
        private bool _visible = true;
        /// <summary>
        /// Starts at 0, which is also the lowest value the ZIndex setter stores.
        /// </summary>
        private int _zIndex;
        private readonly IconDisplaySettings _iconDisplaySettings = new IconDisplaySettings();
        /// <summary>
        /// Highlighted icons start with red text; the normal settings start from the
        /// IconDisplaySettings defaults.
        /// </summary>
        private readonly IconDisplaySettings _iconHighlightDisplaySettings = new IconDisplaySettings() {TextColor = Color.Red};

        /// <summary>
        /// Set once in the constructor; the layer never changes it afterwards.
        /// </summary>
        internal BridgeBase Owner { get; private set; }

        /// <summary>
        /// Indicates the type of the feature layer
        /// </summary>
        public EFeatureLayerType FeatureLayerType { get; private set; }

        /// <summary>
        /// Unique identifier of the feature layer
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Descriptive name of the feature layer
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// One entry per EClusterSize value, at index (int)size, holding the fill color for
        /// clusters that are not highlighted.
        /// </summary>
        internal ClusterDisplaySettings[] SizeStyles { get; private set; }

        /// <summary>
        /// Same layout as SizeStyles, for highlighted clusters; every size starts with
        /// ClusterSizeTable.DefaultColor.
        /// </summary>
        internal ClusterDisplaySettings[] HighlightSizeStyles { get; private set; }

        /// <summary>
        /// Describes how the Icons will be displayed when they are not highlighted. Individual Icons can override set properties in this instance.
        /// </summary>
        public IconDisplaySettings IconDisplaySettings
        {
            get { return _iconDisplaySettings; }

            set
            {
                if (value == null)
                {
                    return;
                }

                // Values are copied into the owned instance, so the getter keeps returning the
                // same object; then each icon receives the normal settings again.
                _iconDisplaySettings.CopyFrom(value);

                for (var i = 0; i < IconCollection.Count; i++)
                {
                    IconCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _iconDisplaySettings);
                }
            }
        }

        /// <summary>
        /// Describes how the Icons will be displayed when they are highlighted. Individual Icons can override set properties in this instance.
        /// </summary>
        public IconDisplaySettings IconHighlightDisplaySettings
        {
            get { return _iconHighlightDisplaySettings; }

            set
            {
                if (value == null)
                {
                    return;
                }

                _iconHighlightDisplaySettings.CopyFrom(value);

                for (var i = 0; i < IconCollection.Count; i++)
                {
                    // Only the highlighted slot of each icon is rewritten.
                    IconCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, _iconHighlightDisplaySettings);
                }
            }
        }

        /// <summary>
        /// The collection of Icons in this feature layer
        /// </summary>
        public ClusterableIconCollection IconCollection { get; private set; }

        /// <summary>
        /// The collection of Clusters in this feature layer
        /// </summary>
        public ClusterableIconClusterCollection ClusterCollection { get; private set; }

        /// <summary>
        /// Sets the colors that will be used by the different clusters
        /// </summary>
        /// <param name="size">Target cluster size</param>
        /// <param name="color">New cluster color</param>
        public void SetClusterColor(EClusterSize size, Color color)
        {
            // An equal color ends here, so setting the current color touches no cluster.
            if (SizeStyles[(int) size].FillColor.Equals(color))
            {
                return;
            }

            // The stored style is changed in place. Indexing by (int)size relies on the enum
            // values running from 0 without gaps, as the constructor's array sizing assumes.
            SizeStyles[(int) size].FillColor = color;
            IconClusterExtensions.RefreshClusterLabels(ClusterCollection);

            for (var i = 0; i < ClusterCollection.Count; i++)
            {
                if (ClusterCollection.GetClusterSize(i) != size)
                {
                    continue;
                }

                var dispMode = ClusterCollection.GetDisplayMode(i);

                // Only clusters of this size shown in non-highlighted mode are reapplied now;
                // highlighted ones keep their current look, since this color belongs to the normal
                // style. For example, with three clusters of this size, two normal and one
                // highlighted, ApplyClusterDisplayMode is called twice.
                if (dispMode != DisplayModeOption.Normal)
                {
                    continue;
                }

                ClusterCollection.ApplyClusterDisplayMode(i, dispMode, size);
            }
        }

        /// <summary>
        /// Sets the colors that will be used by the different clusters when they are highlighted
        /// </summary>
        /// <param name="size">Target cluster size</param>
        /// <param name="color">New cluster highlight color</param>
        public void SetClusterHighlightColor(EClusterSize size, Color color)
        {
            if (HighlightSizeStyles[(int)size].FillColor.Equals(color))
            {
                return;
            }

            HighlightSizeStyles[(int) size].FillColor = color;

            for (var i = 0; i < ClusterCollection.Count; i++)
            {
                if (ClusterCollection.GetClusterSize(i) != size)
                {
                    continue;
                }

                var dispMode = ClusterCollection.GetDisplayMode(i);

                // Mirror of SetClusterColor: only highlighted clusters of the given size are
                // reapplied with the new highlight color.
                if (dispMode != DisplayModeOption.Highlight)
                {
                    continue;
                }

                ClusterCollection.ApplyClusterDisplayMode(i, dispMode, size);
            }
        }
        
        /// <summary>
        /// Indicates whether Clusters in this feature layer can be clicked or not
        /// </summary>
        public bool ClusterClickable
        {
            get { return _clusterClickable; }

            set
            {
                if (_clusterClickable == value)
                {
                    return;
                }

                _clusterClickable = value;
                // The new flag goes to the cluster collection in one call, not per cluster.
                ClusterCollection.ApplyLayerVisibility(_clusterClickable);
            }
        }

        /// <summary>
        /// Indicates whether Clusters in this feature layer can be inspected or not
        /// </summary>
        public bool ClusterInspectable
        {
            get { return _clusterInspectable; }

            set
            {
                if (_clusterInspectable == value)
                {
                    return;
                }

                _clusterInspectable = value;
                // Likewise a single call to the cluster collection rather than a loop.
                ClusterCollection.ApplyLayerClusterable(_clusterInspectable);
            }
        }

        /// <summary>
        /// Indicates whether Icons in this feature layer show their descriptions or not
        /// </summary>
        public bool ShowIconDescription
        {
            get { return _showIconDescription; }

            set
            {
                if (_showIconDescription == value)
                {
                    return;
                }

                _showIconDescription = value;

                // Each icon is updated by index; with no icons the flag is only stored and nothing
                // else runs.
                for (var i = 0; i < IconCollection.Count; i++)
                {
                    IconCollection.SetShowDescription(i, _showIconDescription);
                }
            }
        }

        /// <summary>
        /// Indicates whether Icons in this feature layer can be inspected or not
        /// </summary>
        public bool IconInspectable
        {
            get { return _iconInspectable; }

            set
            {
                if (_iconInspectable == value)
                {
                    return;
                }

                _iconInspectable = value;

                for (var i = 0; i < IconCollection.Count; i++)
                {
                    IconCollection.SetInspectable(i, _iconInspectable);
                }
            }
        }

        /// <summary>
        /// Indicates whether Icons in this feature layer can be clicked or not
        /// </summary>
        public bool IconClickable
        {
            get { return _iconClickable; }

            set
            {
                if (_iconClickable == value)
                {
                    return;
                }

                _iconClickable = value;

                for (var i = 0; i < IconCollection.Count; i++)
                {
                    IconCollection.SetClickable(i, _iconClickable);
                }
            }
        }

        /// <summary>
        /// Indicates whether Icons in this feature layer can be double clicked or not
        /// </summary>
        public bool IconDoubleClickable
        {
            get { return _iconDoubleClickable; }

            set
            {
                if (_iconDoubleClickable == value)
                {
                    return;
                }

                _iconDoubleClickable = value;

                for (var i = 0; i < IconCollection.Count; i++)
                {
                    // Double clicking starts enabled, like clicking and inspecting.
                    IconCollection.SetDoubleClickable(i, _iconDoubleClickable);
                }
            }
        }

        /// <summary>
        /// Indicates whether Icons in this feature layer can be dragged or not
        /// </summary>
        public bool IconDraggable
        {
            get { return _iconDraggable; }

            set
            {
                if (_iconDraggable == value)
                {
                    return;
                }

                _iconDraggable = value;

                for (var i = 0; i < IconCollection.Count; i++)
                {
                    // Dragging starts off for the layer; turning it on updates every existing
                    // icon.
                    IconCollection.SetDraggable(i, _iconDraggable);
                }
            }
        }

        /// <summary>
        /// Indicates whether the feature layer is visible or not. Determines whether the Features in this feature layer will be rendered on screen.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }

            set
            {
                if (_visible == value)
                {
                    return;
                }

                _visible = value;

                // Unlike the per-icon flags, visibility is sent in one call to the whole icon
                // collection, and that call is skipped when the collection holds no icons.
                if (IconCollection.Count > 0)
                {
                    IconCollection.SetVisible(_visible);
                }
            }
        }

        /// <summary>
        /// Determines the render order of the icons in this layer.
        /// </summary>
        public int ZIndex
        {
            get { return _zIndex; }

            set
            {
                if (_zIndex == value)
                {
                    return;
                }

                // Negative values are clamped, so setting -5 stores 0. If the layer is already at
                // 0, -5 still passes the equality check above and sends 0 to the icons again.
                if (value < 0)
                {
                    _zIndex = 0;
                }
                else
                {
                    _zIndex = value;
                }

                if (IconCollection.Count > 0)
                {
                    // One call sets the order for all icons; with no icons the value is only
                    // stored.
                    IconCollection.SetZIndex(_zIndex);
                }
            }
        }
        
        /// <summary>
        /// Container to store additional information with this instance
        /// </summary>
        public object Tag { get; set; }

        /// <summary />
        internal ClusterableIconLayer(BridgeBase owner, string id, object tag = null)
        {
            Owner = owner;

            Id = id;
            // The display name defaults to the id.
            DisplayName = id;
            FeatureLayerType = EFeatureLayerType.ClusterableIcon;

            // Both the array length and the indices come from the enum, so every size has a style
            // in each array.
            var clusterSizes = System.Enum.GetValues(typeof(EClusterSize));

            SizeStyles = new ClusterDisplaySettings[clusterSizes.Length];
            HighlightSizeStyles = new ClusterDisplaySettings[clusterSizes.Length];

            foreach (EClusterSize size in clusterSizes)
            {
                // The normal fill color is looked up per size, while every highlight style starts
                // from the same default color.
                SizeStyles[(int) size] = new ClusterDisplaySettings
                {
                    ClusterSize = size,
                    FillColor = ClusterSizeTable.GetColor(size)
                };

                HighlightSizeStyles[(int) size] = new ClusterDisplaySettings
                {
                    ClusterSize = size,
                    FillColor = ClusterSizeTable.DefaultColor
                };
            }

            _showIconDescription = true;

            // The collections are created last, once the styles and the description flag hold
            // their starting values, each with this layer as parent.
            IconCollection = new ClusterableIconCollection(this);
            ClusterCollection = new ClusterableIconClusterCollection(this);

            Tag = tag;
        }
    }
}
