/*
 * Holds pins and the clusters that group them in two separate collections, and keeps the
 * layer-wide settings for both. Marker settings are stored in private fields and pushed to each
 * pin through MarkerCollection, either one index at a time or with a single SetAll call; cluster
 * settings go to ClusterCollection. Cluster fill colours are kept per cluster size in two arrays,
 * one for normal and one for selected display, indexed by the integer value of EClusterSize. When
 * a colour changes, only the clusters of that size currently shown in the matching mode are
 * re-styled. Both collections are created at the end of the constructor, after all fields and
 * style arrays exist.
 */
namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers
{
    using Calvobex.GoogleMap.DisplaySettings;
    using Calvobex.GoogleMap.DisplaySettings.Clusters;
    using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
    using Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections;
    using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
    using System;

    public sealed class ClusterablePin2Layer : IFeatureLayer
    {
        private bool clusterClickable;
        private bool clusterInspectable;
        private bool showMarkerDescription;
        private bool markerInspectable;
        private bool markerClickable;
        private bool markerDoubleClickable;
        private bool markerDraggable;
        private bool visible;
        /// <summary>
        /// Layer-wide values the getters return; they change only through the setters below or the
        /// constructor.
        /// </summary>
        private int zIndex;
        private readonly Pin2DisplaySettings markerDisplaySettings;
        private readonly Pin2DisplaySettings markerHighlightDisplaySettings;

        internal BridgeBase Host
        {
            get;
            private set;
        }

        public EFeatureLayerType FeatureLayerType
        {
            get;
            private set;
        }

        public string Id
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// One entry per EClusterSize value, indexed by (int)size. The arrays are created once, and
        /// later only an entry's FillColor is changed.
        /// </summary>
        internal global::ClusterDisplaySettings[] ClusterStyles
        {
            get;
            private set;
        }

        internal global::ClusterDisplaySettings[] ClusterHighlightStyles
        {
            get;
            private set;
        }

        public void SetClusterColor(EClusterSize size, Color color)
        {
            // Nothing happens when the size already has this fill colour, so neither the labels
            // nor any cluster are touched.
            if (this.ClusterStyles[(int)size].FillColor.Equals(color))
            {
                return;
            }
            this.ClusterStyles[(int)size].FillColor = color;
            // Labels are refreshed once for the whole ClusterCollection before the loop, and only
            // when the colour actually changed.
            Pin2ClusterExtensions.RefreshPin2ClusterLabels(this.ClusterCollection);
            int i = 0;
            while (i < this.ClusterCollection.Count)
            {
                // Only clusters whose size equals the changed size and whose current mode is
                // NormalMode are re-styled; a selected cluster of that size is left as it is. For
                // example, with clusters at indexes 0, 1 and 2 where 0 and 2 have the changed size
                // and 2 is selected, only index 0 gets ApplyDisplayMode.
                if (Pin2ClusterExtensions.GetPin2ClusterSize(this.ClusterCollection, i) == size)
                {
                    var displayModeOption = this.ClusterCollection.GetDisplayMode(i);
                    if (displayModeOption == DisplayModeOption.Normal)
                    {
                        this.ClusterCollection.ApplyDisplayMode(i, displayModeOption, size);
                    }
                }
                i++;
            }
        }

        public void SetClusterHighlightColor(EClusterSize size, Color color)
        {
            if (this.ClusterHighlightStyles[(int)size].FillColor.Equals(color))
            {
                return;
            }
            // Mirrors SetClusterColor for the selected-mode array, but refreshes no labels and
            // re-styles only clusters of that size currently in SelectedMode.
            global::ClusterDisplaySettings clusterDisplaySettings = this.ClusterHighlightStyles[(int)size];
            clusterDisplaySettings.FillColor = color;
            for (int i = 0; i < this.ClusterCollection.Count; i++)
            {
                if (Pin2ClusterExtensions.GetPin2ClusterSize(this.ClusterCollection, i) == size)
                {
                    var displayModeOption = this.ClusterCollection.GetDisplayMode(i);
                    if (displayModeOption == DisplayModeOption.Highlight)
                    {
                        this.ClusterCollection.ApplyDisplayMode(i, displayModeOption, size);
                    }
                }
            }
        }

        public Pin2DisplaySettings MarkerDisplaySettings
        {
            get
            {
                return this.markerDisplaySettings;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Null is ignored. Otherwise the values are copied into the layer-owned instance,
                // which every pin then receives as its NormalMode settings.
                this.markerDisplaySettings.CopyFrom(value);
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, this.markerDisplaySettings);
                }
            }
        }

        public Pin2DisplaySettings MarkerHighlightDisplaySettings
        {
            get
            {
                return this.markerHighlightDisplaySettings;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Same as MarkerDisplaySettings, but for each pin's SelectedMode settings.
                this.markerHighlightDisplaySettings.CopyFrom(value);
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, this.markerHighlightDisplaySettings);
                }
            }
        }

        public ClusterablePin2Collection MarkerCollection
        {
            get;
            private set;
        }
        public ClusterablePin2ClusterCollection ClusterCollection
        {
            get;
            private set;
        }

        public object Tag
        {
            get;
            set;
        }

        internal ClusterablePin2Layer(BridgeBase host, string id, object tag = null)
        {
            this.Host = host;
            Tag = tag;
            DisplayName = id;
            FeatureLayerType = EFeatureLayerType.ClusterablePin2;
            Id = id;
            // Both arrays are sized by the number of EClusterSize values and filled by casting
            // each value to int. This only lines up when the values run from 0 without gaps: an
            // enum with values 0, 1 and 2 yields arrays of length 3 with every slot filled.
            this.ClusterStyles = new global::ClusterDisplaySettings[Enum.GetValues(typeof(EClusterSize)).Length];
            this.ClusterHighlightStyles = new global::ClusterDisplaySettings[Enum.GetValues(typeof(EClusterSize)).Length];
            foreach (EClusterSize clusterSize in Enum.GetValues(typeof(EClusterSize)))
            {
                // Normal styles take their per-size colour from ClusterSizeTable.GetColor, while
                // every highlight style starts with the same ClusterSizeTable.DefaultColor.
                ClusterStyles[(int)clusterSize] = new global::ClusterDisplaySettings
                {
                    ClusterSize = clusterSize,
                    FillColor = ClusterSizeTable.GetColor(clusterSize)
                };
                ClusterHighlightStyles[(int)clusterSize] = new global::ClusterDisplaySettings
                {
                    ClusterSize = clusterSize,
                    FillColor = ClusterSizeTable.DefaultColor
                };
            }
            // Defaults: clusters clickable and inspectable, marker descriptions shown, pins
            // inspectable, clickable and double-clickable but not draggable, layer visible at
            // z-index 0.
            clusterClickable = true;
            this.clusterInspectable = true;
            this.showMarkerDescription = true;
            this.markerInspectable = true;
            this.markerClickable = true;
            this.markerDoubleClickable = true;
            this.markerDraggable = false;
            this.visible = true;
            this.zIndex = 0;
            this.markerDisplaySettings = new Pin2DisplaySettings();
            this.markerHighlightDisplaySettings = new Pin2DisplaySettings
            {
                FillColor = DisplaySettings.Color.LightBlue
            };
            // The collections are created last. Every setter reads them, so none may be called
            // before this point.
            this.MarkerCollection = new ClusterablePin2Collection(this);
            this.ClusterCollection = new ClusterablePin2ClusterCollection(this);
        }

        public bool ClusterClickable
        {
            get
            {
                return this.clusterClickable;
            }
            set
            {
                if (this.clusterClickable == value)
                {
                    return;
                }
                this.clusterClickable = value;
                // The new flag goes to ClusterCollection in a single call rather than one call per
                // cluster.
                this.ClusterCollection.ApplyVisibility(this.clusterClickable);
            }
        }
        public bool ClusterInspectable
        {
            get
            {
                return this.clusterInspectable;
            }
            set
            {
                if (this.clusterInspectable == value)
                {
                    return;
                }
                this.clusterInspectable = value;
                // Passes the new flag once to ClusterCollection.SetClusterLabels instead of
                // looping over clusters.
                this.ClusterCollection.SetClusterLabels(this.clusterInspectable);
            }
        }
        public bool ShowMarkerDescription
        {
            get
            {
                return this.showMarkerDescription;
            }
            set
            {
                if (this.showMarkerDescription == value)
                {
                    return;
                }
                this.showMarkerDescription = value;
                // Each pin at index 0 to Count - 1 receives the flag; with no pins only the field
                // changes.
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetShowDescription(i, this.showMarkerDescription);
                }
            }
        }
        public bool MarkerInspectable
        {
            get
            {
                return this.markerInspectable;
            }
            set
            {
                if (this.markerInspectable == value)
                {
                    return;
                }
                this.markerInspectable = value;
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetInspectable(i, this.markerInspectable);
                }
            }
        }
        public bool MarkerClickable
        {
            get
            {
                return this.markerClickable;
            }
            set
            {
                if (this.markerClickable == value)
                {
                    return;
                }
                this.markerClickable = value;
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetClickable(i, this.markerClickable);
                }
            }
        }
        public bool MarkerDoubleClickable
        {
            get
            {
                return this.markerDoubleClickable;
            }
            set
            {
                if (this.markerDoubleClickable == value)
                {
                    return;
                }
                this.markerDoubleClickable = value;
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetDoubleClickable(i, this.markerDoubleClickable);
                }
            }
        }
        public bool MarkerDraggable
        {
            get
            {
                return this.markerDraggable;
            }
            set
            {
                if (this.markerDraggable == value)
                {
                    return;
                }
                this.markerDraggable = value;
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetDraggable(i, this.markerDraggable);
                }
            }
        }
        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                if (this.visible == value)
                {
                    return;
                }
                this.visible = value;
                // Unlike the per-index setters, visibility is pushed with one SetAllVisible call,
                // and only when at least one pin exists. Visible here reads the field just
                // assigned.
                if(this.MarkerCollection.Count > 0)
                    this.MarkerCollection.SetAllVisible(this.Visible);
            }
        }
        public int ZIndex
        {
            get
            {
                return this.zIndex;
            }
            set
            {
                // The equality check comes before clamping. With zIndex 4, setting -1 stores 0 and
                // pushes 0 to the pins. With zIndex 0, setting -5 passes the check, is clamped to
                // 0 and still calls SetAllZIndex(0) when pins exist. Negative values are clamped
                // here, whereas RectangleLayer ignores them.
                if (this.zIndex == value)
                {
                    return;
                }
                if (value >= 0)
                {
                    this.zIndex = value;
                }
                else
                {
                    this.zIndex = 0;
                }
                if(this.MarkerCollection.Count > 0)
                    this.MarkerCollection.SetAllZIndex(this.ZIndex);
            }
        }
    }
}
