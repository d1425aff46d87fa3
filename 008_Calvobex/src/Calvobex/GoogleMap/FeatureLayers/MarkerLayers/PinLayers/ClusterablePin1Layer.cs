/*
 * Keeps layer-wide defaults for a set of clusterable pins and their clusters, and pushes every
 * change down to the pins and clusters already in the layer. Each public setter returns early when
 * nothing would change; otherwise it stores the new value and then loops over MarkerCollection or
 * ClusterCollection by index to apply it. Pin looks are held in two long-lived Pin1DisplaySettings
 * objects that are overwritten in place. Cluster looks are held in two arrays with one entry per
 * EClusterSize value. Both collections are built in the constructor with this layer as their
 * owner.
 */
using System;

using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers
{
    public sealed class ClusterablePin1Layer : IFeatureLayer
    {
        /// <summary>
        /// Backing fields for the layer-wide switches; each is set in the constructor and changed
        /// only through its matching property.
        /// </summary>
        private bool dClusterClickable;
        private bool dClusterInspectable;
        private bool dShowMarkerDescription;
        private bool dMarkerInspectable;
        private bool dMarkerClickable;
        private bool dMarkerDoubleClickable;
        private bool dMarkerDraggable;
        private bool dVisible;
        private int dZIndex;
        /// <summary>
        /// Readonly, so setters copy new values into these same instances and never replace them.
        /// </summary>
        private readonly Pin1DisplaySettings dMarkerDisplaySettings;
        private readonly Pin1DisplaySettings dMarkerHighlightDisplaySettings;
        #region Internal Property 
        internal BridgeBase Host { get; private set; }
        /// <summary>
        /// One entry per EClusterSize, indexed by the enum's integer value; SetClusterColor edits
        /// the entries in place.
        /// </summary>
        internal ClusterDisplaySettings[] ClusterColors { get; private set; }
        /// <summary>
        /// Same layout as ClusterColors, used for clusters in Highlight mode.
        /// </summary>
        internal ClusterDisplaySettings[] ClusterHighlightColors { get; private set; }
        #endregion
        #region Property
        public EFeatureLayerType FeatureLayerType { get; private set; }
        public string Id { get; private set; }
        public string DisplayName { get; set; }
        public Pin1DisplaySettings MarkerDisplaySettings
        {
            get { return this.dMarkerDisplaySettings; }
            set
            {
                // A null value is ignored, so the current look stays as it is.
                if (value == null)
                {
                    return;
                }
                // CopyFrom writes the new values into the held instance, so the getter keeps
                // returning the same object.
                this.dMarkerDisplaySettings.CopyFrom(value);
                // Reapplies the updated normal look to every pin, one by one, as index i runs from
                // 0 to Count - 1.
                for (int i = default; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, this.dMarkerDisplaySettings);
                }
            }
        }
        public Pin1DisplaySettings MarkerHighlightDisplaySettings
        {
            get { return this.dMarkerHighlightDisplaySettings; }
            set
            {
                if (value == null)
                {
                    return;
                }
                this.dMarkerHighlightDisplaySettings.CopyFrom(value);
                for (int i = default; i < this.MarkerCollection.Count; i++)
                {
                    // Only the Highlight look is reapplied here; the Normal look is left as it is.
                    this.MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, this.dMarkerHighlightDisplaySettings);
                }
            }
        }
        public ClusterablePin1Collection MarkerCollection { get; private set; }
        public ClusterablePin1ClusterCollection ClusterCollection { get; private set; }
        public object Tag { get; set; }
        #endregion

        #region Constructor
        internal ClusterablePin1Layer(BridgeBase manager, string featureLayerId, object tag = null)
        {
            this.Host = manager;
            this.FeatureLayerType = EFeatureLayerType.ClusterablePin1;
            this.Id = featureLayerId;
            this.DisplayName = featureLayerId;
            // The arrays are sized by the number of enum values and written at (int)kind, so this
            // relies on EClusterSize values running from zero with no gaps; a value of 5 with only
            // three members would go out of range.
            Array o = Enum.GetValues(typeof(EClusterSize));
            this.ClusterColors = new ClusterDisplaySettings[o.Length];
            this.ClusterHighlightColors = new ClusterDisplaySettings[o.Length];
            foreach (EClusterSize kind in o)
            {
                this.ClusterColors[(int)kind] = new ClusterDisplaySettings()
                {
                    ClusterSize = kind,
                    FillColor = ClusterSizeTable.GetColor(kind),
                };
                // Every size starts with the same highlight fill, ClusterSizeTable.DefaultColor,
                // while normal fills come per size from ClusterSizeTable.GetColor.
                this.ClusterHighlightColors[(int)kind] = new ClusterDisplaySettings()
                {
                    ClusterSize = kind,
                    FillColor = ClusterSizeTable.DefaultColor,
                };
            }
            this.dClusterClickable = true;
            this.dClusterInspectable = true;
            this.dShowMarkerDescription = true;
            this.dMarkerInspectable = true;
            this.dMarkerClickable = true;
            this.dMarkerDoubleClickable = true;
            // Dragging is the only pin interaction that starts off; clicking, double-clicking,
            // inspecting and descriptions start on.
            this.dMarkerDraggable = false;
            this.dVisible = true;
            this.dZIndex = 0;
            this.dMarkerDisplaySettings = new Pin1DisplaySettings();
            this.dMarkerHighlightDisplaySettings = new Pin1DisplaySettings()
            {
                FillColor = Color.LightBlue,
            };
            // Both collections are created last and are given this layer.
            this.MarkerCollection = new ClusterablePin1Collection(this);
            this.ClusterCollection = new ClusterablePin1ClusterCollection(this);
            this.Tag = tag;
        }
        #endregion
        #region 
        public void SetClusterColor(EClusterSize size, Color color)
        {
            // Setting the color a size already has does nothing, so no refresh or redraw happens.
            if (this.ClusterColors[(int)size].FillColor.Equals(color))
            {
                return;
            }
            this.ClusterColors[(int)size].FillColor = color;
            // Cluster labels are refreshed once before the loop, on every color change.
            Pin1ClusterExtensions.RefreshPin1ClusterLabels(this.ClusterCollection);
            for (int i = default; i < this.ClusterCollection.Count; i++)
            {
                // Only clusters of the given size in Normal mode are redrawn; clusters of that
                // size in Highlight mode keep their current look. For example, after changing
                // Large, a Large cluster in Normal mode is redrawn and a Large cluster in
                // Highlight mode is skipped.
                if (Pin1ClusterExtensions.GetPin1ClusterSize(this.ClusterCollection, i) == size)
                {
                    var mode = this.ClusterCollection.GetDisplayMode(i);
                    if (mode == DisplayModeOption.Normal)
                    {
                        this.ClusterCollection.ApplyDisplayMode(i, mode, size);
                    }
                }
            }
        }
        public void SetClusterHighlightColor(EClusterSize size, Color color)
        {
            if (this.ClusterHighlightColors[(int)size].FillColor.Equals(color))
            {
                return;
            }
            // Unlike SetClusterColor, no label refresh is made; only clusters of this size in
            // Highlight mode are redrawn.
            this.ClusterHighlightColors[(int)size].FillColor = color;
            for (int i = 0; i < this.ClusterCollection.Count; i++)
            {
                if (Pin1ClusterExtensions.GetPin1ClusterSize(this.ClusterCollection, i) == size)
                {
                    var mode = this.ClusterCollection.GetDisplayMode(i);
                    if (mode == DisplayModeOption.Highlight)
                    {
                        this.ClusterCollection.ApplyDisplayMode(i, mode, size);
                    }
                }
            }
        }
        #endregion
        #region 
        #region 
        public bool ClusterClickable
        {
            get { return this.dClusterClickable; }
            set
            {
                if (this.dClusterClickable == value)
                {
                    return;
                }
                this.dClusterClickable = value;
                // The stored flag is passed to ApplyVisibility on the whole cluster collection in
                // one call, not per cluster.
                this.ClusterCollection.ApplyVisibility(this.dClusterClickable);
            }
        }
        public bool ClusterInspectable
        {
            get { return this.dClusterInspectable; }
            set
            {
                if (this.dClusterInspectable == value)
                {
                    return;
                }
                this.dClusterInspectable = value;
                // The stored flag is passed to SetClusterLabels on the whole cluster collection in
                // one call.
                this.ClusterCollection.SetClusterLabels(this.dClusterInspectable);
            }
        }
        #endregion
        #region 
        public bool ShowMarkerDescription
        {
            get { return this.dShowMarkerDescription; }
            set
            {
                if (this.dShowMarkerDescription == value)
                {
                    return;
                }
                this.dShowMarkerDescription = value;
                // Each per-pin switch below follows the same pattern: store the flag, then set it
                // on every pin by index; an empty collection just stores the flag.
                for (int i = default; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetShowDescription(i, this.dShowMarkerDescription);
                }
            }
        }
        public bool MarkerInspectable
        {
            get { return this.dMarkerInspectable; }
            set
            {
                if (this.dMarkerInspectable == value)
                {
                    return;
                }
                this.dMarkerInspectable = value;
                for (int i = default; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetInspectable(i, this.dMarkerInspectable);
                }
            }
        }
        public bool MarkerClickable
        {
            get { return this.dMarkerClickable; }
            set
            {
                if (this.dMarkerClickable == value)
                {
                    return;
                }
                this.dMarkerClickable = value;
                for (int i = default; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetClickable(i, this.dMarkerClickable);
                }
            }
        }
        public bool MarkerDoubleClickable
        {
            get { return this.dMarkerDoubleClickable; }
            set
            {
                if (this.dMarkerDoubleClickable == value)
                {
                    return;
                }
                this.dMarkerDoubleClickable = value;
                for (int i = default; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetDoubleClickable(i, this.dMarkerDoubleClickable);
                }
            }
        }
        /// <summary>
        /// Starts false, so pins can't be dragged until this is set to true.
        /// </summary>
        public bool MarkerDraggable
        {
            get { return this.dMarkerDraggable; }
            set
            {
                if (this.dMarkerDraggable == value)
                {
                    return;
                }
                this.dMarkerDraggable = value;
                for (int i = default; i < this.MarkerCollection.Count; i++)
                {
                    this.MarkerCollection.SetDraggable(i, this.dMarkerDraggable);
                }
            }
        }
        public bool Visible
        {
            get { return this.dVisible; }
            set
            {
                if (this.dVisible == value)
                {
                    return;
                }
                this.dVisible = value;
                // With no pins the new flag is only stored; one SetAllVisible call covers every
                // pin.
                if (this.MarkerCollection.Count > default(int))
                {
                    this.MarkerCollection.SetAllVisible(this.dVisible);
                }
            }
        }
        public int ZIndex
        {
            get { return this.dZIndex; }
            set
            {
                // The equality check runs before clamping, so setting -3 while ZIndex is 0 still
                // goes on and pushes 0 to the pins again.
                if (this.dZIndex == value)
                {
                    return;
                }
                int defaultValue = default;
                // Negative values are clamped to 0, so ZIndex is never below zero; for example, -5
                // is stored as 0 and 7 is stored as 7.
                if (value < defaultValue)
                {
                    this.dZIndex = defaultValue;
                }
                else
                {
                    this.dZIndex = value;
                }
                // As with Visible, one SetAllZIndex call covers every pin, and it is skipped when
                // there are no pins.
                if (this.MarkerCollection.Count > default(int))
                {
                    this.MarkerCollection.SetAllZIndex(this.dZIndex);
                }
            }
        }
        #endregion
        #endregion
    }
}
