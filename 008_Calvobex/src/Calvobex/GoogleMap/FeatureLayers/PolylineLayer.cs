/*
 * Keeps one set of options for a group of polylines and applies each change to every line in its
 * PolylineCollection. A setter stores the value in its field and then calls the matching per-index
 * method on the collection for indexes 0 to Count - 1. The bool setters return early when the
 * value is unchanged. Both style objects are built once in the constructor and later merged into
 * with CopyFrom, so the getters always return the same instances.
 */
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.DisplaySettings;

namespace Calvobex.GoogleMap.FeatureLayers
{
    /// <summary>
    /// Sealed, and only code in the same assembly can create it, because its constructor is
    /// internal and takes the BridgeBase context.
    /// </summary>
    public sealed class PolylineLayer : Calvobex.GoogleMap.FeatureLayers.IFeatureLayer
    {
        private bool inspectable;
        private bool clickable;
        private bool doubleClickable;
        private bool visible;
        private int zIndex;
        private bool draggable;
        private bool editable;
        /// <summary>
        /// Readonly, and each is assigned once in the constructor. A caller changes a style by
        /// passing an object to the property setter, whose values are copied into this instance.
        /// </summary>
        private readonly PolylineDisplaySettings displaySettings;
        private readonly PolylineDisplaySettings highlightDisplaySettings;
        private BridgeBase mapParent;
        private EFeatureLayerType featureLayerType;
        private string id;
        private string displayName;
        /// <summary>
        /// The private setter is called only in the constructor, so the collection created there,
        /// owned by this layer, is the only one the layer ever uses.
        /// </summary>
        private PolylineCollection collection;
        private object tag;

        /// <summary>
        /// Constructor
        /// </summary>
        internal PolylineLayer(BridgeBase mapParent, string id, object tag = null)
        {
            // The id also seeds DisplayName; after construction only DisplayName and Tag can be
            // changed from outside.
            Context = mapParent;
            Id = id;
            DisplayName = id;
            Tag = tag;
            // These writes bypass the property setters on purpose. The setters loop over
            // Collection, which is not created until a few lines later, so going through them
            // here, where a value differs from the field's default, would hit a null collection.
            this.inspectable = true;
            this.clickable = true;
            this.doubleClickable = true;
            this.visible = true;
            this.zIndex = 0;
            this.draggable = false;
            this.editable = false;
            // The collection has no polylines yet, which is why none of the defaults above needs
            // to be pushed down.
            Collection = new PolylineCollection(this);
            // Fixed for this class: every polyline layer reports StaticPolyline.
            this.FeatureLayerType = EFeatureLayerType.Polyline;
            this.displaySettings = new PolylineDisplaySettings();
            // The highlighted style differs from the default one only in its LightBlue stroke
            // colour.
            this.highlightDisplaySettings = new PolylineDisplaySettings() { StrokeColor = Color.LightBlue };
        }

        /// <summary>
        /// The object that represents the parent map
        /// </summary>
        internal BridgeBase Context
        {
            get { return this.mapParent; }
            private set { this.mapParent = value; }
        }
        /// <summary>
        /// The type of this FeatureLayer
        /// </summary>
        public EFeatureLayerType FeatureLayerType
        {
            get { return this.featureLayerType; }
            private set { this.featureLayerType = value; }
        }
        /// <summary>
        /// The ID of this FeatureLayer
        /// </summary>
        public string Id
        {
            get { return this.id; }
            private set { this.id = value; }
        }

        public string DisplayName
        {
            get { return this.displayName; }
            set { this.displayName = value; }
        }
        /// <summary>
        /// Gets/sets whether the polylines are inspectable
        /// </summary>
        public bool Inspectable
        {
            get { return this.inspectable; }
            set
            {
                // An unchanged value makes no per-polyline calls; a changed value updates the
                // field first, so the getter already returns it while the loop runs.
                if (this.inspectable == value)
                    return;
                this.inspectable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetInspectable(i, value);
            }
        }
        /// <summary>
        /// Gets/sets whether the polylines are clickable
        /// </summary>
        public bool Clickable
        {
            get { return this.clickable; }
            set
            {
                if (this.clickable == value)
                    return;
                this.clickable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetClickable(i, value);
            }
        }
        /// <summary>
        /// Gets/sets whether the polylines are double-clickable
        /// </summary>
        public bool DoubleClickable
        {
            get { return this.doubleClickable; }
            set
            {
                if (this.doubleClickable == value)
                    return;
                this.doubleClickable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetDoubleClickable(i, value);
            }
        }
        /// <summary>
        /// Gets/sets whether the polylines are visible
        /// </summary>
        public bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible == value)
                    return;
                this.visible = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetVisible(i, value);
            }
        }
        /// <summary>
        /// Gets/sets the z-index for the polylines in this layer.
        /// Must be an integer >= 0
        /// </summary>
        public int ZIndex
        {
            get { return this.zIndex; }
            set
            {
                // Any value of 0 or more is stored and pushed to every polyline, even if it equals
                // the current one. A value below 0 returns without any change, so the layer and
                // its polylines keep the earlier z-index.
                if (value < 0)
                    return;
                this.zIndex = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetZIndex(i, value);
            }
        }
        /// <summary>
        /// Gets/sets whether the polylines are draggable
        /// </summary>
        public bool Draggable
        {
            get { return this.draggable; }
            set
            {
                if (this.draggable == value)
                    return;
                this.draggable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetDraggable(i, value);
            }
        }
        /// <summary>
        /// Gets/sets whether the polylines are editable
        /// </summary>
        public bool Editable
        {
            get { return this.editable; }
            set
            {
                if (this.editable == value)
                    return;
                this.editable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetEditable(i, value);
            }
        }

        /// <summary>
        /// Gets/sets the PolylineDisplaySettings to use for each polyline in this layer
        /// </summary>
        public PolylineDisplaySettings DisplaySettings
        {
            get { return this.displaySettings; }
            set
            {
                // Null is ignored, so there is no way to clear the normal style through this
                // property. A non-null value is merged into the existing object, and that object
                // goes to each polyline with DisplayModeOption.Normal.
                if (value == null)
                    return;
                this.displaySettings.CopyFrom(value);
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetDisplaySettings(i, DisplayModeOption.Normal, displaySettings);
            }
        }
        /// <summary>
        /// Gets/sets the PolylineDisplaySettings to use when a polyline in this layer is highlighted
        /// </summary>
        public PolylineDisplaySettings HighlightDisplaySettings
        {
            get { return this.highlightDisplaySettings; }
            set
            {
                // This follows DisplaySettings but uses DisplayModeOption.Highlight, so only the
                // highlighted style is sent to the polylines here.
                if (value == null)
                    return;
                this.highlightDisplaySettings.CopyFrom(value);
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetDisplaySettings(i, DisplayModeOption.Highlight, highlightDisplaySettings);
            }
        }

        /// <summary>
        /// The collection of polylines in this layer
        /// </summary>
        public PolylineCollection Collection
        {
            get { return this.collection; }
            private set { this.collection = value; }
        }

        /// <summary>
        /// An arbitrary value for the caller, set in the constructor or later; this class stores it
        /// and never reads it.
        /// </summary>
        public object Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }
    }
}
