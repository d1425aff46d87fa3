/*
 * Base for a registry of named map feature layers. Callers look layers up by ID through the
 * indexer or a typed getter, add them through the Add… methods, and remove one layer or all of
 * them. Each Add… method builds one concrete layer with the collection's host and the given ID,
 * passes it to the abstract AddLayer, and returns that same instance. Storage, lookup and removal
 * are left to a subclass, along with a large set of internal per-layer operations keyed by layer
 * ID and feature index. The host is fixed at construction and shared by every layer created here.
 */
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.Legacy;
using Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.FeatureLayers.Collections
{
    /// <summary>
    /// The class is abstract and its constructor is internal, so only types in the same assembly
    /// can derive from it. The internal abstract members below must be overridden as well, which
    /// also needs a subclass in this assembly.
    /// </summary>
    public abstract class LayerCollection
    {
        //===============================================================================================
        // フィールド
        //===============================================================================================
        private BridgeBase _Host;

        //===============================================================================================
        // プロパティ
        //===============================================================================================
        /// <summary>
        /// Returns layer that corresponds to specified layer ID. 
        /// If not exists, returns <see langword="null"/>.
        /// </summary>
        public abstract IFeatureLayer this[string layerId] { get; }

        //===============================================================================================
        // 内部プロパティ
        //===============================================================================================
        internal BridgeBase Host
        {
            // Returns the object given to the constructor. Every layer built by the Add… methods
            // receives it, so all of them share one host.
            get { return _Host; }
            // The setter is private and only the constructor uses it. The host cannot be replaced
            // later, so layers created early and late get the same object.
            private set { _Host = value; }
        }

        //===============================================================================================
        // コンストラクタ
        //===============================================================================================
        internal LayerCollection(BridgeBase host)
        {
            // No null check is made here, so a null host would be stored and passed on to every
            // layer this collection builds.
            this.Host = host;
        }

        //===============================================================================================
        // 内部メソッド
        //===============================================================================================
        internal abstract void OnMarkerMouseOver(EFeatureLayerType layerType, string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnMarkerMouseLeave(EFeatureLayerType layerType, string layerId, int index, double x, double y, double lat, double lng);
        /// <summary>
        /// Same shape as the other OnMarker… members, with a trailing button int after the four
        /// doubles.
        /// </summary>
        internal abstract void OnMarkerMouseClick(EFeatureLayerType layerType, string layerId, int index, double x, double y, double lat, double lng, int button);
        internal abstract void OnMarkerMouseDoubleClick(EFeatureLayerType layerType, string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnMarkerDragStart(EFeatureLayerType layerType, string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnMarkerDrag(EFeatureLayerType layerType, string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnMarkerDragEnd(EFeatureLayerType layerType, string layerId, int index, double x, double y, double lat, double lng);
        /// <summary>
        /// From here on the members drop the layer-type argument and name their target by layer ID
        /// and feature index alone, followed by four doubles.
        /// </summary>
        internal abstract void OnPolylineMouseMove(string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnPolylineMouseLeave(string layerId, int index, double x, double y, double lat, double lng);
        /// <summary>
        /// The …MouseClick members match the other mouse members but add a trailing
        /// button int.
        /// </summary>
        internal abstract void OnPolylineMouseClick(string layerId, int index, double x, double y, double lat, double lng, int button);
        internal abstract void OnPolylineMouseDoubleClick(string layerId, int index, double x, double y, double lat, double lng);
        /// <summary>
        /// The …Drag… members take the same ID, index and four doubles as the mouse
        /// members, plus a trailing string. Whether a null or empty path is accepted is up to the
        /// override.
        /// </summary>
        internal abstract void OnPolylineDragStart(string layerId, int index, double x, double y, double lat, double lng, string path);
        internal abstract void OnPolylineDrag(string layerId, int index, double x, double y, double lat, double lng, string path);
        internal abstract void OnPolylineDragEnd(string layerId, int index, double x, double y, double lat, double lng, string path);
        /// <summary>
        /// Takes a bool and a string in place of the four doubles.
        /// </summary>
        internal abstract void OnPolylineEditableChanged(string layerId, int index, bool editable, string path);
        /// <summary>
        /// The group of mouse, drag and editable members repeats here for polygons with
        /// identical signatures.
        /// </summary>
        internal abstract void OnPolygonMouseMove(string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnPolygonMouseLeave(string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnPolygonMouseClick(string layerId, int index, double x, double y, double lat, double lng, int button);
        internal abstract void OnPolygonMouseDoubleClick(string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnPolygonDragStart(string layerId, int index, double x, double y, double lat, double lng, string paths);
        internal abstract void OnPolygonDrag(string layerId, int index, double x, double y, double lat, double lng, string paths);
        internal abstract void OnPolygonDragEnd(string layerId, int index, double x, double y, double lat, double lng, string paths);
        internal abstract void OnPolygonEditableChanged(string layerId, int index, bool editable, string paths);
        /// <summary>
        /// The circle and rectangle groups keep the four mouse members but their drag and
        /// editable members take shape values in place of the path.
        /// </summary>
        internal abstract void OnCircleMouseMove(string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnCircleMouseLeave(string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnCircleMouseClick(string layerId, int index, double x, double y, double lat, double lng, int button);
        internal abstract void OnCircleMouseDoubleClick(string layerId, int index, double x, double y, double lat, double lng);
        /// <summary>
        /// The circle drag members take seven doubles after the ID and index, three more than
        /// the mouse members.
        /// </summary>
        internal abstract void OnCircleDragStart(string layerId, int index, double x, double y, double lat, double lng, double centerLat, double centerLng, double radius);
        internal abstract void OnCircleDrag(string layerId, int index, double x, double y, double lat, double lng, double centerLat, double centerLng, double radius);
        internal abstract void OnCircleDragEnd(string layerId, int index, double x, double y, double lat, double lng, double centerLat, double centerLng, double radius);
        /// <summary>
        /// Takes a bool followed by three doubles. Its counterpart in the next group,
        /// OnRectangleEditableChanged, takes four.
        /// </summary>
        internal abstract void OnCircleEditableChanged(string layerId, int index, bool editable, double centerLat, double centerLng, double radius);
        internal abstract void OnRectangleMouseMove(string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnRectangleMouseLeave(string layerId, int index, double x, double y, double lat, double lng);
        internal abstract void OnRectangleMouseClick(string layerId, int index, double x, double y, double lat, double lng, int button);
        internal abstract void OnRectangleMouseDoubleClick(string layerId, int index, double x, double y, double lat, double lng);
        /// <summary>
        /// The rectangle drag members take eight doubles, one more than the circle drag members.
        /// </summary>
        internal abstract void OnRectangleDragStart(string layerId, int index, double x, double y, double lat, double lng, double swLat, double swLng, double neLat, double neLng);
        internal abstract void OnRectangleDrag(string layerId, int index, double x, double y, double lat, double lng, double swLat, double swLng, double neLat, double neLng);
        internal abstract void OnRectangleDragEnd(string layerId, int index, double x, double y, double lat, double lng, double swLat, double swLng, double neLat, double neLng);
        internal abstract void OnRectangleEditableChanged(string layerId, int index, bool editable, double swLat, double swLng, double neLat, double neLng);

        /// <summary>
        /// From here the members come in nine groups of five with matching signatures: a
        /// …ClusteringBegin taking only a layer ID, a …ClusteringEnd taking a layer ID and a JSON
        /// string, and three …ClusterMouse… members taking an ID, an index, a List&lt;int&gt; of indices and four
        /// doubles.
        /// </summary>
        internal abstract void OnClusterableIconClusteringBegin(string layerId);
        /// <summary>
        /// Takes a layer ID and the clusters as a JSON string. Whether the ID may name no existing
        /// layer is decided by the override.
        /// </summary>
        internal abstract void OnClusterableIconClusteringEnd(string layerId, string clustersJson);
        /// <summary>
        /// The call hands over the caller's List&lt;int&gt; object itself. An empty or null list is
        /// not rejected here, so handling it falls to the override.
        /// </summary>
        internal abstract void OnClusterableIconClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableIconClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableIconClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        /// <summary>
        /// Second group of the five-member pattern, with the same signatures as the first.
        /// </summary>
        internal abstract void OnClusterableCharPinClusteringBegin(string layerId);
        internal abstract void OnClusterableCharPinClusteringEnd(string layerId, string clustersJson);
        internal abstract void OnClusterableCharPinClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableCharPinClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableCharPinClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableDotPinClusteringBegin(string layerId);
        internal abstract void OnClusterableDotPinClusteringEnd(string layerId, string clustersJson);
        internal abstract void OnClusterableDotPinClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableDotPinClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableDotPinClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableIconPinClusteringBegin(string layerId);
        internal abstract void OnClusterableIconPinClusteringEnd(string layerId, string clustersJson);
        internal abstract void OnClusterableIconPinClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableIconPinClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableIconPinClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        /// <summary>
        /// Fifth group of the same pattern.
        /// </summary>
        internal abstract void OnClusterableTextPinClusteringBegin(string layerId);
        internal abstract void OnClusterableTextPinClusteringEnd(string layerId, string clustersJson);
        internal abstract void OnClusterableTextPinClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableTextPinClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterableTextPinClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin1ClusteringBegin(string layerId);
        internal abstract void OnClusterablePin1ClusteringEnd(string layerId, string clustersJson);
        internal abstract void OnClusterablePin1ClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin1ClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin1ClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin2ClusteringBegin(string layerId);
        internal abstract void OnClusterablePin2ClusteringEnd(string layerId, string clustersJson);
        internal abstract void OnClusterablePin2ClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin2ClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin2ClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin3ClusteringBegin(string layerId);
        internal abstract void OnClusterablePin3ClusteringEnd(string layerId, string clustersJson);
        internal abstract void OnClusterablePin3ClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin3ClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin3ClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        /// <summary>
        /// Ninth and last group of the pattern. The public members follow.
        /// </summary>
        internal abstract void OnClusterablePin4ClusteringBegin(string layerId);
        internal abstract void OnClusterablePin4ClusteringEnd(string layerId, string clustersJson);
        internal abstract void OnClusterablePin4ClusterMouseClick(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin4ClusterMouseOver(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);
        internal abstract void OnClusterablePin4ClusterMouseLeave(string layerId, int index, List<int> indices, double x, double y, double lat, double lng);

        //===============================================================================================
        // パブリックメソッド
        //===============================================================================================
        /// <summary>
        /// Returns char-pin layer (<see cref="CharPinLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract CharPinLayer GetCharPinLayer(string layerId);
        /// <summary>
        /// Returns clusterable char-pin layer (<see cref="ClusterableCharPinLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterableCharPinLayer GetClusterableCharPinLayer(string layerId);
        /// <summary>
        /// Returns dot-pin layer (<see cref="DotPinLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract DotPinLayer GetDotPinLayer(string layerId);
        /// <summary>
        /// Returns clusterable dot-pin layer (<see cref="ClusterableDotPinLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterableDotPinLayer GetClusterableDotPinLayer(string layerId);
        /// <summary>
        /// Returns icon-pin layer (<see cref="IconPinLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract IconPinLayer GetIconPinLayer(string layerId);
        /// <summary>
        /// Returns clusterable icon-pin layer (<see cref="ClusterableIconPinLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterableIconPinLayer GetClusterableIconPinLayer(string layerId);
        /// <summary>
        /// Returns text-pin layer (<see cref="TextPinLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract TextPinLayer GetTextPinLayer(string layerId);
        /// <summary>
        /// Returns clusterable text-pin layer (<see cref="ClusterableTextPinLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterableTextPinLayer GetClusterableTextPinLayer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="IconLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract IconLayer GetIconLayer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="ClusterableIconLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterableIconLayer GetClusterableIconLayer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="PolylineLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract PolylineLayer GetPolylineLayer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="PolygonLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract PolygonLayer GetPolygonLayer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="HeatmapLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract HeatmapLayer GetHeatmapLayer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="CircleLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract CircleLayer GetCircleLayer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="RectangleLayer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract RectangleLayer GetRectangleLayer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="Pin1Layer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract Pin1Layer GetPin1Layer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="ClusterablePin1Layer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterablePin1Layer GetClusterablePin1Layer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="Pin2Layer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract Pin2Layer GetPin2Layer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="ClusterablePin2Layer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterablePin2Layer GetClusterablePin2Layer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="Pin3Layer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract Pin3Layer GetPin3Layer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="ClusterablePin3Layer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterablePin3Layer GetClusterablePin3Layer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="Pin4Layer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract Pin4Layer GetPin4Layer(string layerId);
        /// <summary>
        /// Returns feature layer (<see cref="ClusterablePin4Layer"/>) that corresponds to
        /// specified layer ID. If not exists, returns <see langword="null"/>.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>Feature layer.</returns>
        public abstract ClusterablePin4Layer GetClusterablePin4Layer(string layerId);

        /// <summary>
        /// Removes layer that corresponds to specified layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        public abstract void Remove(string layerId);

        /// <summary>
        /// Removes all layers.
        /// </summary>
        public abstract void RemoveAll();

        /// <summary>
        /// Adds char-pin layer (<see cref="CharPinLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A char-pin layer which was added.</returns>
        public CharPinLayer AddCharPinLayer(string layerId)
        {
            // The layer is built before it is registered. Its constructor receives this
            // collection's Host, the ID and null as its third argument, and then AddLayer decides
            // how the ID is stored. Nothing here checks for an existing layer with the same ID, so
            // duplicates are handled, if at all, by the AddLayer override.
            CharPinLayer layer = new CharPinLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable char-pin layer (<see cref="ClusterableCharPinLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable char-pin layer which was added.</returns>
        public ClusterableCharPinLayer AddClusterableCharPinLayer(string layerId)
        {
            // Same build, register and return steps as AddCharPinLayer, using the clusterable
            // type. If AddLayer throws, the exception propagates and the new layer is never
            // returned to the caller.
            ClusterableCharPinLayer layer = new ClusterableCharPinLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds dot-pin layer (<see cref="DotPinLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A dot-pin layer which was added.</returns>
        public DotPinLayer AddDotPinLayer(string layerId)
        {
            // The reference returned is the same object that was passed to AddLayer. It is not
            // looked up again after registration.
            DotPinLayer layer = new DotPinLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable dot-pin layer (<see cref="ClusterableDotPinLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable dot-pin layer which was added.</returns>
        public ClusterableDotPinLayer AddClusterableDotPinLayer(string layerId)
        {
            // A null layerId goes straight to the constructor and to AddLayer. This method adds no
            // check of its own.
            ClusterableDotPinLayer layer = new ClusterableDotPinLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds icon-pin layer (<see cref="IconPinLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A icon-pin layer which was added.</returns>
        public IconPinLayer AddIconPinLayer(string layerId)
        {
            // Returned as the concrete IconPinLayer rather than IFeatureLayer, so the caller gets
            // the type-specific members without a cast. The indexer, by contrast, returns only
            // IFeatureLayer.
            IconPinLayer layer = new IconPinLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable icon-pin layer (<see cref="ClusterableIconPinLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable icon-pin layer which was added.</returns>
        public ClusterableIconPinLayer AddClusterableIconPinLayer(string layerId)
        {
            // Built with the shared Host, so this layer and every other layer from this collection
            // work through the same host object.
            ClusterableIconPinLayer layer = new ClusterableIconPinLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds text-pin layer (<see cref="TextPinLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A text-pin layer which was added.</returns>
        public TextPinLayer AddTextPinLayer(string layerId)
        {
            // Example: AddTextPinLayer("a") constructs a TextPinLayer from Host, "a" and null,
            // passes it to AddLayer and returns that same instance. Whether "a" was already in use
            // is not checked at this level.
            TextPinLayer layer = new TextPinLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable text-pin layer (<see cref="ClusterableTextPinLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable text-pin layer which was added.</returns>
        public ClusterableTextPinLayer AddClusterableTextPinLayer(string layerId)
        {
            // The third constructor argument is null in every Add… method of this class, and these
            // methods offer the caller no way to supply it.
            ClusterableTextPinLayer layer = new ClusterableTextPinLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds icon layer (<see cref="IconLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>An icon layer which was added.</returns>
        public IconLayer AddIconLayer(string layerId)
        {
            // Icon layers follow the same steps as the pin layers. The only thing that differs
            // between the Add… methods is which constructor is called.
            IconLayer layer = new IconLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable icon layer (<see cref="ClusterableIconLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable icon layer which was added.</returns>
        public ClusterableIconLayer AddClusterableIconLayer(string layerId)
        {
            // If the constructor throws, AddLayer is never reached, so the collection is left
            // unchanged.
            ClusterableIconLayer layer = new ClusterableIconLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds polyline (<see cref="PolylineLayer"/>) layer corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A polyline layer which was added.</returns>
        public PolylineLayer AddPolylineLayer(string layerId)
        {
            // Only the host, the ID and null reach the constructor. Any content the polyline layer
            // is to hold is added through the returned object after the layer is already
            // registered.
            PolylineLayer layer = new PolylineLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds polygon layer (<see cref="PolygonLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A polygon layer which was added.</returns>
        public PolygonLayer AddPolygonLayer(string layerId)
        {
            // AddLayer runs before the caller can touch the layer, so the override sees it exactly
            // as its constructor left it.
            PolygonLayer layer = new PolygonLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds heatmap layer (<see cref="HeatmapLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A heatmap layer which was added.</returns>
        public HeatmapLayer AddHeatmapLayer(string layerId)
        {
            // The method keeps no state between calls. Two calls with the same ID therefore build
            // two distinct HeatmapLayer objects and pass both to AddLayer.
            HeatmapLayer layer = new HeatmapLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds circle layer (<see cref="CircleLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A circle layer which was added.</returns>
        public CircleLayer AddCircleLayer(string layerId)
        {
            // The order is required: the layer must exist before AddLayer runs, because AddLayer
            // receives the object itself rather than the ID.
            CircleLayer layer = new CircleLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds rectangle layer (<see cref="RectangleLayer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A rectangle layer which was added.</returns>
        public RectangleLayer AddRectangleLayer(string layerId)
        {
            // The layer is returned whatever the override did with it, because the return value
            // does not depend on AddLayer's outcome.
            RectangleLayer layer = new RectangleLayer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds pin1 layer (<see cref="Pin1Layer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A pin1 layer which was added.</returns>
        public Pin1Layer AddPin1Layer(string layerId)
        {
            // Pin1Layer through Pin4Layer and their clusterable forms each get their own method.
            // All of them follow the same construct, register and return steps.
            Pin1Layer layer = new Pin1Layer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable pin1 layer (<see cref="ClusterablePin1Layer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable pin1 layer which was added.</returns>
        public ClusterablePin1Layer AddClusterablePin1Layer(string layerId)
        {
            // The clusterable variant differs from the plain one only in the class constructed.
            // The collection hands both to AddLayer as IFeatureLayer.
            ClusterablePin1Layer layer = new ClusterablePin1Layer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds pin2 layer (<see cref="Pin2Layer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A pin2 layer which was added.</returns>
        public Pin2Layer AddPin2Layer(string layerId)
        {
            // The ID string is passed on unchanged, with no trimming or case folding. IDs that
            // differ only in case reach AddLayer as different strings.
            Pin2Layer layer = new Pin2Layer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable pin2 layer (<see cref="ClusterablePin2Layer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable pin2 layer which was added.</returns>
        public ClusterablePin2Layer AddClusterablePin2Layer(string layerId)
        {
            // As in the other Add… methods, the host passed is the one captured at construction,
            // which cannot change afterwards.
            ClusterablePin2Layer layer = new ClusterablePin2Layer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds pin3 layer (<see cref="Pin3Layer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A pin3 layer which was added.</returns>
        public Pin3Layer AddPin3Layer(string layerId)
        {
            // The constructor call is the only place where the concrete type is chosen. AddLayer
            // takes IFeatureLayer, so it sees every kind of layer through that interface.
            Pin3Layer layer = new Pin3Layer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable pin3 layer (<see cref="ClusterablePin3Layer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable pin3 layer which was added.</returns>
        public ClusterablePin3Layer AddClusterablePin3Layer(string layerId)
        {
            // Nothing here stops a clusterable layer and a plain layer from being added under the
            // same ID. Any such rule lives in AddLayer.
            ClusterablePin3Layer layer = new ClusterablePin3Layer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds pin4 layer (<see cref="Pin4Layer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A pin4 layer which was added.</returns>
        public Pin4Layer AddPin4Layer(string layerId)
        {
            // The new layer is returned directly rather than fetched again through the indexer or
            // GetPin4Layer. The caller therefore gets it even if the override stores it under some
            // other key.
            Pin4Layer layer = new Pin4Layer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds clusterable pin4 layer (<see cref="ClusterablePin4Layer"/>) corresponding to layer ID.
        /// </summary>
        /// <param name="layerId">Layer ID.</param>
        /// <returns>A clusterable pin4 layer which was added.</returns>
        public ClusterablePin4Layer AddClusterablePin4Layer(string layerId)
        {
            // Last of the Add… methods. Each call builds, registers and returns exactly one layer,
            // and calls share nothing except Host.
            ClusterablePin4Layer layer = new ClusterablePin4Layer(this.Host, layerId, null);
            this.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Adds <paramref name="layer"/>.
        /// </summary>
        /// <param name="layer">Layer to be added.</param>
        protected internal abstract void AddLayer(IFeatureLayer layer);
    }
}
