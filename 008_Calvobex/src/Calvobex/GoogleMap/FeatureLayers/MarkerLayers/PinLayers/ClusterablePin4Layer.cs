/*
 * Holds the layer-wide settings for a set of pins that can be grouped into clusters, and pushes
 * each change down to every pin or cluster in the layer's two collections. The constructor fills
 * the per-size cluster colour tables and the default pin looks, then creates the pin and cluster
 * collections, passing this layer to each. Each setter stores a new value only when it differs
 * from the current one and then loops over MarkerCollection or ClusterCollection, so assigning the
 * same value again does nothing. Cluster colour changes reach only clusters of the matching size
 * that are currently shown in the matching display mode.
 */
using System;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Collections.ClusterCollections.PinClusterCollections;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers
{
    /// <summary>
    /// Always reports the Pin layer type, and its constructor is internal, so instances can only be
    /// created inside this assembly.
    /// </summary>
    public sealed class ClusterablePin4Layer : IFeatureLayer
    {
        #region Property

        /// <summary>
        /// Assigned once by the constructor from its owner argument and privately settable
        /// afterwards.
        /// </summary>
        internal BridgeBase Owner { get; private set; }
        
        /// <summary>
        /// Gets an EFeatureLayerType enumerated constant for the data layer.
        /// </summary>
        public EFeatureLayerType FeatureLayerType { get; private set; }

        /// <summary>
        /// Gets the ID of the data layer.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets or sets the display name of the data layer.
        /// </summary>
        public string DisplayName { get; set; }
        
        /// <summary>
        /// The cluster colors per cluster size.
        /// </summary>
        internal ClusterDisplaySettings[] ClusterColorSettings { get; private set; }

        /// <summary>
        /// The cluster highlight colors per cluster size.
        /// </summary>
        internal ClusterDisplaySettings[] ClusterHighlightColorSettings { get; private set; }

        /// <summary>
        /// Gets or sets the display settings for pin marker.
        /// </summary>
        public Pin4DisplaySettings MarkerDisplaySettings
        {
            // Returns the layer's own instance rather than a copy; only assigning through the
            // setter runs the loop that reapplies it to every pin.
            get { return markerDisplaySettings; }
            set
            {
                // A null value is ignored silently, so the current look stays in place.
                if (value == null)
                    return;
                // Copies into the existing object instead of replacing the reference, so the
                // instance handed out earlier by the getter stays the one in use.
                markerDisplaySettings.CopyFrom(value);

                // Reapplies the Normal-mode look to each pin by index; with an empty collection
                // the loop does not run.
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                    this.MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, markerDisplaySettings);
            }
        }

        /// <summary>
        /// Gets or sets the highlight display settings for pin marker.
        /// </summary>
        public Pin4DisplaySettings MarkerHighlightDisplaySettings
        {
            get { return markerHighlightDisplaySettings; }
            set
            {
                if (value == null)
                    return;
                // Copies into the existing highlight object, keeping the same instance that the
                // getter returns.
                markerHighlightDisplaySettings.CopyFrom(value);

                // Reapplies the Highlight-mode look to each pin by index.
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                    this.MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, markerHighlightDisplaySettings);
            }
        }

        /// <summary>
        /// Gets the pins.
        /// </summary>
        /// <value>
        /// The pins.
        /// </value>
        public ClusterablePin4Collection MarkerCollection { get; private set; }

        /// <summary>
        /// Gets the pin clusters.
        /// </summary>
        public ClusterablePin4ClusterCollection ClusterCollection { get; private set; }

        #endregion Property

        #region Field

        /// <summary>
        /// The cluster clickable
        /// </summary>
        private bool _clusterClickable;
        /// <summary>
        /// The cluster inspectable
        /// </summary>
        private bool _clusterInspectable;
        /// <summary>
        /// The show marker description
        /// </summary>
        private bool _showMarkerDescription;
        /// <summary>
        /// The marker inspectable
        /// </summary>
        private bool _markerInspectable;
        /// <summary>
        /// The marker clickable
        /// </summary>
        private bool _markerClickable;
        /// <summary>
        /// The marker double clickable
        /// </summary>
        private bool _markerDoubleClickable;
        /// <summary>
        /// The marker draggable
        /// </summary>
        private bool _markerDraggable;
        /// <summary>
        /// The visible
        /// </summary>
        private bool _visible;
        /// <summary>
        /// The z index
        /// </summary>
        private int _zIndex;
        /// <summary>
        /// The marker display settings
        /// </summary>
        private Pin4DisplaySettings markerDisplaySettings;
        /// <summary>
        /// The marker highlight display settings
        /// </summary>
        private Pin4DisplaySettings markerHighlightDisplaySettings;
        /// <summary>
        /// The tag
        /// </summary>
        private object _tag;

        #endregion Field

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ClusterablePin4Layer"/> class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        /// <param name="id">DataLayer id</param>
        /// <param name="tag">Tag object.</param>
        internal ClusterablePin4Layer(BridgeBase owner, string id, object tag = null)
        {
            // Id is fixed after construction, while DisplayName starts equal to it and can be
            // changed later through its public setter.
            this.Owner = owner;
            this.FeatureLayerType = EFeatureLayerType.ClusterablePin4;
            this.Id = id;
            this.DisplayName = id;

            // Both arrays are sized to the number of EClusterSize members and indexed by casting a
            // size to int, so the members must have the values 0 to count minus 1 to avoid an
            // IndexOutOfRangeException; for example, three sizes valued 0, 1 and 2 give arrays of
            // length 3 with slots 0 to 2.
            var sizes = Enum.GetValues(typeof(EClusterSize));
            this.ClusterColorSettings = new ClusterDisplaySettings[sizes.Length];
            this.ClusterHighlightColorSettings = new ClusterDisplaySettings[sizes.Length];
            foreach (EClusterSize size in sizes)
            {
                // The normal fill is looked up per size in ClusterSizeTable, while every highlight
                // entry gets the same ClusterSizeTable.DefaultColor.
                ClusterColorSettings[(int) size] = new ClusterDisplaySettings { ClusterSize = size, FillColor = ClusterSizeTable.GetColor(size) };
                ClusterHighlightColorSettings[(int) size] = new ClusterDisplaySettings { ClusterSize = size, FillColor = ClusterSizeTable.DefaultColor };
            }

            // By default, clusters are clickable and inspectable, and pins show descriptions and
            // are inspectable, clickable and double-clickable but not draggable; the layer starts
            // visible with z-index 0.
            this._clusterClickable = true;
            this._clusterInspectable = true;
            this.markerDisplaySettings = new Pin4DisplaySettings();
            this._showMarkerDescription = true;
            this._markerInspectable = true;
            this._markerClickable = true;
            this._markerDoubleClickable = true;
            this._markerDraggable = false;
            // The highlight pin look differs from a fresh Pin4DisplaySettings only in the fill
            // colour set here.
            this.markerHighlightDisplaySettings = new Pin4DisplaySettings()
            {
                FillColor = Color.LightBlue,
            };
            this._visible = true;
            this._zIndex = 0;
            this._tag = tag;

            // The collections are created last and receive this layer, so every field above
            // already holds its default value when they are built.
            this.MarkerCollection = new ClusterablePin4Collection(this);
            this.ClusterCollection = new ClusterablePin4ClusterCollection(this);
        }

        #endregion Constructors

        #region Methods
        
        /// <summary>
        /// Sets the color of the cluster.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="color">The color.</param>
        public void SetClusterColor(EClusterSize size, Color color)
        {
            // Indexes the colour table by the size cast to int, which relies on the same member
            // values as the constructor.
            var oldColor = this.ClusterColorSettings[(int) size].FillColor;
            // An unchanged colour returns at once, skipping both the label refresh and the loop.
            if (oldColor.Equals(color))
                return;
            // Writes into the existing entry, so the array keeps the same ClusterDisplaySettings
            // objects.
            ClusterColorSettings[(int) size].FillColor = color;
            // Labels are refreshed for the whole cluster collection before any cluster fill is
            // reapplied.
            Pin4ClusterExtensions.RefreshPin4ClusterLabels(this.ClusterCollection);
            
            //Change field color.
            for (int i = 0; i < this.ClusterCollection.Count; i++)
            {
                // Only clusters of the changed size are considered; all other sizes keep their
                // current fill.
                if (Pin4ClusterExtensions.GetPin4ClusterSize(this.ClusterCollection, i) != size)
                    continue;
                DisplayModeOption mode = this.ClusterCollection.GetDisplayMode(i);
                // Highlighted clusters of this size are left as they are; only clusters now in
                // Normal mode get the new colour.
                if (mode != DisplayModeOption.Normal)
                    continue;
                // Reapplies the cluster's current Normal mode together with its size.
                this.ClusterCollection.ApplyDisplayMode(i, mode, size);
            }
        }

        /// <summary>
        /// Sets the color of the cluster highlight.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="color">The color.</param>
        public void SetClusterHighlightColor(EClusterSize size, Color color)
        {
            // Returns early for an unchanged colour; unlike SetClusterColor, no label refresh
            // follows the change.
            var oldColor = this.ClusterHighlightColorSettings[(int)size].FillColor;
            if (oldColor.Equals(color))
                return;
            ClusterHighlightColorSettings[(int)size].FillColor = color;

            //Change field color.
            for (int i = 0; i < this.ClusterCollection.Count; i++)
            {
                // Skips clusters whose size differs from the one whose highlight colour changed.
                if (Pin4ClusterExtensions.GetPin4ClusterSize(this.ClusterCollection, i) != size)
                    continue;
                DisplayModeOption mode = this.ClusterCollection.GetDisplayMode(i);
                // Only highlighted clusters of this size are reapplied; clusters in Normal mode
                // keep their normal fill.
                if (mode != DisplayModeOption.Highlight)
                    continue;
                this.ClusterCollection.ApplyDisplayMode(i, mode, size);
            }
        }

        #endregion Methods

        #region Setting

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ClusterablePin4Layer"/> is clickable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if clickable; otherwise, <c>false</c>.
        /// </value>
        public bool ClusterClickable
        {
            get { return _clusterClickable; }
            set
            {
                // Assigning the current value returns before the cluster collection is touched.
                if (_clusterClickable == value)
                    return;
                _clusterClickable = value;
                
                // The new flag is applied to all clusters in one call to
                // ClusterCollection.ApplyVisibility rather than per index.
                this.ClusterCollection.ApplyVisibility(_clusterClickable);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ClusterablePin4Layer"/> is inspectable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if inspectable; otherwise, <c>false</c>.
        /// </value>
        public bool ClusterInspectable
        {
            get { return _clusterInspectable; }
            set
            {
                if (_clusterInspectable == value)
                    return;
                _clusterInspectable = value;

                // The new flag is applied to all clusters in one call to
                // ClusterCollection.SetClusterLabels.
                this.ClusterCollection.SetClusterLabels(_clusterInspectable);
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether [show pin description].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show pin description]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowMarkerDescription
        {
            get { return _showMarkerDescription; }
            set
            {
                // Assigning the current value returns before any pin is touched.
                if (this._showMarkerDescription == value)
                    return;
                this._showMarkerDescription = value;
                // Applies the flag to each pin by index; with no pins, only the stored flag
                // changes.
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                    this.MarkerCollection.SetShowDescription(i, _showMarkerDescription);
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ClusterablePin4Layer"/> is pin <see cref="MarkerInspectable" />.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pin inspectable; otherwise, <c>false</c>.
        /// </value>
        public bool MarkerInspectable
        {
            get { return _markerInspectable; }
            set
            {
                if (_markerInspectable == value)
                    return;
                _markerInspectable = value;
                // Applies the inspectable flag to each pin by index.
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                    this.MarkerCollection.SetInspectable(i, _markerInspectable);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ClusterablePin4Layer"/> is pin <see cref="MarkerClickable" />.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pin clickable; otherwise, <c>false</c>.
        /// </value>
        public bool MarkerClickable
        {
            get { return _markerClickable; }
            set
            {
                if (_markerClickable == value)
                    return;
                _markerClickable = value;
                // Applies the clickable flag to each pin by index.
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                    this.MarkerCollection.SetClickable(i, _markerClickable);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ClusterablePin4Layer"/> is pin <see cref="MarkerDoubleClickable" />.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pin double clickable; otherwise, <c>false</c>.
        /// </value>
        public bool MarkerDoubleClickable
        {
            get { return _markerDoubleClickable; }
            set
            {
                if (_markerDoubleClickable == value)
                    return;
                _markerDoubleClickable = value;
                // Applies the double-click flag to each pin by index.
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                    this.MarkerCollection.SetDoubleClickable(i, _markerDoubleClickable);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ClusterablePin4Layer"/> is pin <see cref="MarkerDraggable" />.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pin draggable; otherwise, <c>false</c>.
        /// </value>
        public bool MarkerDraggable
        {
            get { return _markerDraggable; }
            set
            {
                if (_markerDraggable == value)
                    return;
                _markerDraggable = value;
                // Applies the draggable flag to each pin by index; pins start with this set to
                // false.
                for (int i = 0; i < this.MarkerCollection.Count; i++)
                    this.MarkerCollection.SetDraggable(i, _markerDraggable);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ClusterablePin4Layer"/> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                // The flag is always stored, but SetAllVisible is called only when at least one
                // pin exists, and only pins are changed here, not clusters.
                if (this.MarkerCollection.Count > 0)
                    this.MarkerCollection.SetAllVisible(_visible);
            }
        }

        /// <summary>
        /// Gets or sets the Z-index.
        /// </summary>
        public int ZIndex
        {
            get { return _zIndex; }
            set
            {
                if (_zIndex == value)
                    return;
                // Negative values are clamped to 0, and the equality check runs before clamping;
                // for example, with the z-index at 0, setting -5 passes the check, stores 0 and
                // still calls SetAllZIndex(0).
                if (value < 0)
                    _zIndex = 0;
                else
                    _zIndex = value;

                // SetAllZIndex is called only when the layer holds at least one pin.
                if (this.MarkerCollection.Count > 0)
                    this.MarkerCollection.SetAllZIndex(_zIndex);
            }
        }
        
        /// <summary>
        /// Gets or sets an object.
        /// </summary>
        public object Tag
        {
            // Plain storage with no change handling; it starts as the constructor's tag argument.
            get { return _tag; }
            set { _tag = value; }
        }

        #endregion Setting
    }
}
