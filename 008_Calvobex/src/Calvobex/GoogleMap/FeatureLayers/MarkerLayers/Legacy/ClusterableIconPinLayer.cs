/*
 * Keeps the shared settings for a layer of clustered icon markers and pushes each change to the
 * items in its marker and cluster collections. The constructor fills one default and one highlight
 * colour entry per cluster size and sets every switch and look. Only then does it create both
 * collections, bound to this layer. Each setter returns early when the value is unchanged, stores
 * it, and then walks a collection by index to apply it to every item. Cluster colour changes reach
 * only clusters of the matching size that are in the matching display mode.
 */
using System;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.Legacy;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers.Legacy;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy
{
    /// <summary>
    /// 集群点要素图层。
    /// </summary>
    public sealed class ClusterableIconPinLayer : IFeatureLayer
    {
        #region 字段

        /// <summary>
        /// 集群可点击状态。
        /// </summary>
        bool clusterClickable;
        /// <summary>
        /// Backing fields for the switches. The constructor sets all of them to true except
        /// markerDraggable, which starts false.
        /// </summary>
        bool clusterInspectable, showMarkerDescription, markerInspectable;
        bool markerClickable, markerDoubleClickable, markerDraggable, visible;

        /// <summary>
        /// 显示层级。
        /// </summary>
        int zIndex;

        /// <summary>
        /// 标记的默认显示设置。
        /// </summary>
        private readonly IconPinDisplaySettings markerDisplaySettings;

        /// <summary>
        /// Highlight look for markers. Like the default look, this field is readonly, so the setter
        /// copies new values into this instance and never replaces it.
        /// </summary>
        private readonly IconPinDisplaySettings markerHighlightDisplaySettings;
        BridgeBase source;
        EFeatureLayerType featureLayerType;
        string id, displayName;

        Calvobex.GoogleMap.Features.Collections.MarkerCollections.Legacy.
            ClusterableIconPinCollection markerCollection;

        ClusterableIconPinClusterCollection clusterCollection;
        object tag;
        #endregion

        #region 核心属性

        internal BridgeBase Source
        {
            get { return source; }
            private set { source = value; }
        }


        /// <summary>
        /// 获取标识类型。
        /// </summary>
        /// <remarks>该属性仅只读。</remarks>
        public EFeatureLayerType FeatureLayerType
        {
            get { return featureLayerType; }
            private set { featureLayerType = value; }
        }

        /// <summary>
        /// 获取标识 ID 的值。
        /// </summary>
        public string Id
        {
            get { return id; }
            private set { id = value; }
        }

        /// <summary>
        /// 获取或设置标识显示名称。
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        /// <summary>
        /// Both arrays are indexed by (int)EClusterSize and hold one entry per enum value. The
        /// colour setters change FillColor on these entries in place.
        /// </summary>
        ClusterDisplaySettings[] clusterColors, clusterHighlightColors;

        internal ClusterDisplaySettings[] ClusterColors
        {
            get { return clusterColors; }
            private set { clusterColors = value; }
        }

        internal ClusterDisplaySettings[] ClusterHighlightColors
        {
            get { return clusterHighlightColors; }
            private set { clusterHighlightColors = value; }
        }

        /// <summary>
        /// 获取标记的默认显示设置,如果设置的值为 Null 则忽略该值。
        /// </summary>
        public IconPinDisplaySettings MarkerDisplaySettings
        {
            get { return markerDisplaySettings; }
            set
            {
                // A null assignment is ignored silently, so the getter never returns null.
                if (value == null) return;
                markerDisplaySettings.CopyFrom(value);
                // The stored look is reapplied to every marker by index in Default mode. It is not
                // applied to markers added later.
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDisplaySettings(i,
                     DisplayModeOption.Normal, markerDisplaySettings);
                }
            }
        }

        /// <summary>
        /// 获取或设置标记的亮点显示状态,如果设置的值为 Null 则忽略该值。
        /// </summary>
        public IconPinDisplaySettings MarkerHighlightDisplaySettings
        {
            get { return markerHighlightDisplaySettings; }
            set
            {
                if (value == null) return;
                markerHighlightDisplaySettings.CopyFrom(value);
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDisplaySettings(i,
                        DisplayModeOption.Highlight, markerHighlightDisplaySettings);
                }
            }
        }
        #endregion

        #region 组成要素属性

        /// <summary>
        /// 获取或者设置图层的图标集集合。
        /// </summary>
        public ClusterableIconPinCollection MarkerCollection
        {
            get { return markerCollection; }
            private set { markerCollection = value; }
        }

        /// <summary>
        /// 获取或者设置图层的集群点集合。
        /// </summary>
        public ClusterableIconPinClusterCollection ClusterCollection
        {
            get { return clusterCollection; }
            private set { clusterCollection = value; }
        }

        #endregion

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        internal ClusterableIconPinLayer(BridgeBase source,
            string id, object tag = null)
        {
            Source = source;
            // The arrays are sized to the number of EClusterSize values and indexed by each value
            // cast to int. This requires the values to run 0, 1, 2 and so on without gaps. A value
            // equal to or beyond the count would throw IndexOutOfRangeException in the loop below.
            var sizes = Enum.GetValues(typeof(EClusterSize));
            ClusterColors = new ClusterDisplaySettings[sizes.Length];
            ClusterHighlightColors = new ClusterDisplaySettings[sizes.Length];
            Id = id;
            FeatureLayerType = EFeatureLayerType.ClusterableIconPin;
            DisplayName = id;

            foreach (EClusterSize size in sizes)
            {
                // The default colour for each size comes from ClusterSizeTable.GetColor(size).
                // Every highlight entry gets the same ClusterSizeTable.DefaultColor.
                ClusterColors[(int)size] = new ClusterDisplaySettings
                {
                    ClusterSize = size,
                    FillColor = ClusterSizeTable.GetColor(size)
                };
                ClusterHighlightColors[(int)size] = new ClusterDisplaySettings
                {
                    ClusterSize = size,
                    FillColor = ClusterSizeTable.DefaultColor
                };
            }

            // Chained assignment sets all four flags to true in one statement.
            clusterClickable = clusterInspectable = showMarkerDescription = markerInspectable = true;
            markerClickable = markerDoubleClickable = true;
            markerDraggable = false;
            visible = true;
            zIndex = 0;
            // The marker looks are created before the collections, so both readonly fields are set
            // when the collections receive this layer.
            markerDisplaySettings = new IconPinDisplaySettings();
            markerHighlightDisplaySettings = new IconPinDisplaySettings
            {
                FillColor = Color.LightBlue
            };
            // Both collections are built last, after every colour, flag and look above is set.
            MarkerCollection = new
                    ClusterableIconPinCollection(this);
            ClusterCollection = new ClusterableIconPinClusterCollection(this);
            Tag = tag;
        }

        /// <summary>
        /// 设置集群的显示背景色。
        /// </summary>
        public void SetClusterColor(EClusterSize size, Color color)
        {
            // Returns before any work when the colour is unchanged, so setting the same colour
            // twice costs nothing.
            if (ClusterColors[(int)size].FillColor.Equals(color)) return;
            ClusterColors[(int)size].FillColor = color;
            // Cluster labels are refreshed once for the whole collection before the per-cluster
            // loop.
            LegacyPinClusterExtensions.RefreshLegacyClusterLabels(ClusterCollection);
            // For example, if four clusters have this size and one of them is highlighted, only
            // the other three are re-applied. The highlighted one keeps its highlight colour.
            for (var i = 0; i < ClusterCollection.Count; i++)
            {
                if (LegacyPinClusterExtensions.GetLegacyClusterSize(ClusterCollection, i) != size) continue;
                var p = ClusterCollection.GetDisplayMode(i);
                // Clusters in any mode other than Default are skipped here.
                if (p != DisplayModeOption.Normal) continue;
                ClusterCollection.ApplyDisplayMode(i, p, size);
            }
        }

        /// <summary>
        /// 设置集群的亮点显示背景色。
        /// </summary>
        public void SetClusterHighlightColor(EClusterSize size, Color color)
        {
            // Same early return as SetClusterColor, but compared against the highlight entry for
            // this size.
            if (ClusterHighlightColors[(int)size].FillColor.Equals(color)) return;
            ClusterHighlightColors[(int)size].FillColor = color;
            for (var i = 0; i < ClusterCollection.Count; i++)
            {
                if (LegacyPinClusterExtensions.GetLegacyClusterSize(ClusterCollection, i) != size) continue;
                var p = ClusterCollection.GetDisplayMode(i);
                // Only clusters of this size that are currently in Highlighted mode are
                // re-applied. This loop has no label refresh before it.
                if (p != DisplayModeOption.Highlight) continue;
                ClusterCollection.ApplyDisplayMode(i, p, size);
            }
        }

        #region 点集群属性。

        /// <summary>
        /// 获取或设置集群可点击状态。
        /// </summary>
        public bool ClusterClickable
        {
            get { return clusterClickable; }
            set
            {
                // Returns early when the value is unchanged. Otherwise it stores the value and
                // makes one call on the whole cluster collection, not a loop over each cluster.
                if (clusterClickable == value) return;
                clusterClickable = value;
                ClusterCollection.SetVisible(value);
            }
        }

        /// <summary>
        /// 获取或设置集群可悬浮状态。
        /// </summary>
        public bool ClusterInspectable
        {
            get { return clusterInspectable; }
            set
            {
                if (clusterInspectable == value) return;
                clusterInspectable = value;
                // Passes the new value straight to the cluster collection's label call.
                ClusterCollection.SetLabelsVisible(value);
            }
        }
        #endregion

        public bool ShowMarkerDescription
        {
            get { return showMarkerDescription; }
            set
            {
                // Each marker switch below uses the same steps: compare, store, then set the value
                // on every marker by index. Markers added later do not get the new value from
                // these setters.
                if (showMarkerDescription == value) return;
                showMarkerDescription = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetShowDescription(i, value);
                }
            }
        }

        public bool MarkerInspectable
        {
            get { return markerInspectable; }
            set
            {
                if (markerInspectable == value) return;
                markerInspectable = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetInspectable(i, value);
                }
            }
        }

        public bool MarkerClickable
        {
            get { return markerClickable; }
            set
            {
                if (markerClickable == value) return;
                markerClickable = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetClickable(i, value);
                }
            }
        }

        public bool MarkerDoubleClickable
        {
            get { return markerDoubleClickable; }
            set
            {
                if (markerDoubleClickable == value) return;
                markerDoubleClickable = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDoubleClickable(i, value);
                }
            }
        }

        public bool MarkerDraggable
        {
            get { return markerDraggable; }
            set
            {
                if (markerDraggable == value) return;
                markerDraggable = value;
                for (var i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDraggable(i, value);
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value) return;
                visible = value;
                // The collection-wide call is skipped when there are no markers, but the stored
                // value still changes.
                if (MarkerCollection.Count > 0)
                {
                    MarkerCollection.SetVisibleAll(value);
                }
            }
        }

        public int ZIndex
        {
            get { return zIndex; }
            set
            {
                if (zIndex == value) return;
                // Negative values are clamped to 0. For example, with zIndex at 3, setting -5
                // stores 0 and pushes 0 to the markers. With zIndex already at 0, setting -5 still
                // passes the equality check and pushes 0 again.
                if (value < 0)
                    zIndex = 0;
                else zIndex = value;
                if (MarkerCollection.Count > 0)
                {
                    // The clamped field is pushed, never the raw value that was passed in.
                    MarkerCollection.SetZIndexAll(zIndex);
                }
            }
        }

    }
}
