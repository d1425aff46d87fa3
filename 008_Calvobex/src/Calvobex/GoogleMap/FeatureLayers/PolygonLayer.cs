/*
 * Holds the shared settings for one group of polygons and applies each change to every polygon in
 * its PolygonCollection. Each property setter first updates a private field, then loops over the
 * collection by index and calls the matching per-index setter, so the layer value and the
 * polygons' values stay in step. The constructor writes defaults straight to the fields before it
 * creates the collection. The two style objects are created once and then updated in place.
 */
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.DisplaySettings;

namespace Calvobex.GoogleMap.FeatureLayers
{
    /// <summary>
    /// Represents a layer of polygons on a map
    /// </summary>
    public sealed class PolygonLayer : Calvobex.GoogleMap.FeatureLayers.IFeatureLayer
    {
        /// <summary>
        /// These are the layer-wide values the properties return; each setter below stores the new
        /// value here before walking the collection from index 0 to Count - 1.
        /// </summary>
        private bool inspectable;
        private bool clickable;
        private bool doubleClickable;
        private bool visible;
        private int zIndex;
        private bool draggable;
        private bool editable;
        /// <summary>
        /// Readonly, so the normal and highlighted style objects are created once and kept for the
        /// layer's life. Their setters merge values in with CopyFrom instead of swapping the
        /// reference, so a caller holding an object from the getter still holds the layer's own
        /// instance.
        /// </summary>
        private readonly PolygonDisplaySettings displaySettings;
        private readonly PolygonDisplaySettings highlightDisplaySettings;
        private BridgeBase mapParent;
        private EFeatureLayerType featureLayerType;
        private string id;
        private string displayName;
        /// <summary>
        /// Created in the constructor with this layer as owner and never replaced, since the only
        /// caller of its private setter is the constructor.
        /// </summary>
        private PolygonCollection collection;
        private object tag;

        /// <summary>
        /// Constructor
        /// </summary>
        internal PolygonLayer(BridgeBase mapParent, string id, object tag = null)
        {
            Context = mapParent;
            Id = id;
            // DisplayName starts equal to the id, but only Id is fixed; DisplayName can be changed
            // later through its public setter.
            DisplayName = id;
            Tag = tag;
            // Defaults go to the fields, not through the properties, because every property setter
            // walks Collection, which is still null here. For example, assigning true to
            // Inspectable differs from the field's default false, so it would reach the loop and
            // throw.
            this.inspectable = true;
            this.clickable = true;
            this.doubleClickable = true;
            this.visible = true;
            this.zIndex = 0;
            this.draggable = false;
            this.editable = false;
            // The collection starts empty, so the defaults above need no pushing to shapes; it
            // must exist before any property setter runs its loop.
            this.Collection = new PolygonCollection(this);
            // A polygon layer always reports StaticPolygon, because the private setter is used
            // only here.
            this.FeatureLayerType = EFeatureLayerType.Polygon;
            this.displaySettings = new PolygonDisplaySettings();
            // The highlight style differs from a fresh PolygonDisplaySettings only in the two
            // colours set here.
            this.highlightDisplaySettings = new PolygonDisplaySettings() { StrokeColor = Color.Green, FillColor = Color.LightGreen };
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

        /// <summary>
        /// A free label for the layer. Renaming it leaves Id unchanged, and Id has no public
        /// setter.
        /// </summary>
        public string DisplayName
        {
            get { return this.displayName; }
            set { this.displayName = value; }
        }
        /// <summary>
        /// Gets/sets whether the polygons are inspectable
        /// </summary>
        public bool Inspectable
        {
            get { return this.inspectable; }
            set
            {
                // Setting the current value returns at once, with no per-polygon calls; Clickable,
                // DoubleClickable, Visible, Draggable and Editable use the same early return.
                if(this.inspectable == value)
                    return;
                this.inspectable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetInspectable(i, value);
            }
        }
        /// <summary>
        /// Gets/sets whether the polygons are clickable
        /// </summary>
        public bool Clickable
        {
            get { return this.clickable; }
            set
            {
                if(this.clickable == value)
                    return;
                this.clickable = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetClickable(i, value);
            }
        }
        /// <summary>
        /// Gets/sets whether the polygons are double-clickable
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
        /// Gets/sets whether the polygons are visible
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
        /// Gets/sets the z-index for the polygons in this layer.
        /// Must be an integer >= 0
        /// </summary>
        public int ZIndex
        {
            get { return this.zIndex; }
            set
            {
                // Unlike the bool properties there is no equality check, so setting 3 twice pushes
                // 3 to every polygon twice. A negative value is dropped silently: after ZIndex = 5
                // and then ZIndex = -1, the layer keeps 5 and no polygon is called.
                if (value < 0)
                    return;
                this.zIndex = value;
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetZIndex(i, value);
            }
        }
        /// <summary>
        /// Gets/sets whether the polygons are draggable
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
        /// Gets/sets whether the polygons are editable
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
        /// Gets/sets the PolygonDisplaySettings to use for each polygon in this layer
        /// </summary>
        public PolygonDisplaySettings DisplaySettings
        {
            get { return this.displaySettings; }
            set {
                // A null argument is ignored and the current style stays. Otherwise the values are
                // merged into the layer's existing object, and that same object is passed for
                // every polygon with DisplayModeOption.Normal.
                if (value == null)
                    return;
                this.displaySettings.CopyFrom(value);
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetDisplaySettings(i, DisplayModeOption.Normal, displaySettings);
            }
        }
        /// <summary>
        /// Gets/sets the PolygonDisplaySettings to use when a polygon in this layer is highlighted
        /// </summary>
        public PolygonDisplaySettings HighlightDisplaySettings
        {
            get { return this.highlightDisplaySettings; }
            set
            {
                // Same steps as DisplaySettings, but it passes DisplayModeOption.Highlight, so this
                // setter makes no call for the normal style.
                if (value == null)
                    return;
                this.highlightDisplaySettings.CopyFrom(value);
                for (int i = 0; i < this.Collection.Count; i++)
                    this.Collection.SetDisplaySettings(i, DisplayModeOption.Highlight, highlightDisplaySettings);
            }
        }

        /// <summary>
        /// The collection of polygons in this layer
        /// </summary>
        public PolygonCollection Collection
        {
            get { return this.collection; }
            private set { this.collection = value; }
        }

        /// <summary>
        /// An arbitrary value given at construction or set later; nothing in this class reads it.
        /// </summary>
        public object Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }
    }
}
