/*
 * Turns marker input into routed WPF events raised on the owning map, and looks up feature layers
 * by id. Each public event accessor stores its handler on the map itself, keyed by a routed event
 * field, so the collection keeps no handler list of its own. OnMarkerMouseOver takes a layer type,
 * ids and pointer coordinates, and chooses one mouse-over routed event to match that type. It then
 * raises that event on the same map, so the handlers attached through these accessors receive it.
 * The map reference and the empty layer dictionary are set once, in the constructor.
 */
using System.Windows;
using System.Collections.Generic;

using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Maps.Wpf;
using Calvobex.GoogleMap.FeatureLayers.Events.Wpf;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Routed Event Accessors

        /// <summary>
        /// Each accessor below registers the handler on the map element rather than on this
        /// collection, so subscribing here has the same effect as calling AddHandler on the map for
        /// the same routed event. A handler therefore stays attached for as long as the map does,
        /// and it hears the event whether it was raised through this class or raised directly on
        /// the map.
        /// </summary>
        public event RoutedEventHandler ClusterablePin2ClusteringEnd
        {
            // AddHandler with two arguments registers the handler only for events not yet marked
            // Handled, so a handler earlier on the route that sets Handled stops this one from
            // running.
            add    { map.AddHandler(ClusterablePin2ClusteringEndEvent, value   ); }
            // Removal matches on the delegate instance, so callers must pass the same delegate
            // they subscribed with, or the handler stays attached to the map.
            remove { map.RemoveHandler(ClusterablePin2ClusteringEndEvent, value); }
        }

        /// <summary>
        /// The cluster click, over and leave accessors follow the same pattern and forward to the
        /// map's handler store for their own routed event.
        /// </summary>
        public event RoutedEventHandler ClusterablePin2ClusterMouseClick
        {
            add    { map.AddHandler(ClusterablePin2ClusterMouseClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2ClusterMouseClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin2ClusterMouseOver
        {
            add    { map.AddHandler(ClusterablePin2ClusterMouseOverEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2ClusterMouseOverEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin2ClusterMouseLeave
        {
            add    { map.AddHandler(ClusterablePin2ClusterMouseLeaveEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2ClusterMouseLeaveEvent, value); }
        }

        /// <summary>
        /// This is one of the events that OnMarkerMouseOver raises in this class, for the
        /// ClusterablePin2 layer type, with a FeatureMouseRoutedEventArgs argument that a handler
        /// can cast to read the layer id, feature id and positions.
        /// </summary>
        public event RoutedEventHandler ClusterablePin2MouseOver
        {
            add    { map.AddHandler(ClusterablePin2MouseOverEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2MouseOverEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin2MouseLeave
        {
            add    { map.AddHandler(ClusterablePin2MouseLeaveEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2MouseLeaveEvent, value); }
        }

        /// <summary>
        /// The click, double-click and drag accessors follow the same pattern; their routed
        /// events are raised by the matching hook methods (FeatureLayerCollection.Hooks.cs).
        /// </summary>
        public event RoutedEventHandler ClusterablePin2MouseClick
        {
            add    { map.AddHandler(ClusterablePin2MouseClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2MouseClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin2MouseDoubleClick
        {
            add    { map.AddHandler(ClusterablePin2MouseDoubleClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2MouseDoubleClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin2DragStart
        {
            add    { map.AddHandler(ClusterablePin2DragStartEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2DragStartEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin2Drag
        {
            add    { map.AddHandler(ClusterablePin2DragEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2DragEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin2DragEnd
        {
            add    { map.AddHandler(ClusterablePin2DragEndEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin2DragEndEvent, value); }
        }

        /// <summary>
        /// OnMarkerMouseOver raises this event for layers of type Pin3, so handlers attached here
        /// receive the mouse-over for plain Pin3 markers.
        /// </summary>
        public event RoutedEventHandler Pin3MouseOver
        {
            add    { map.AddHandler(Pin3MouseOverEvent, value   ); }
            remove { map.RemoveHandler(Pin3MouseOverEvent, value); }
        }

        public event RoutedEventHandler Pin3MouseLeave
        {
            add    { map.AddHandler(Pin3MouseLeaveEvent, value   ); }
            remove { map.RemoveHandler(Pin3MouseLeaveEvent, value); }
        }

        public event RoutedEventHandler Pin3MouseClick
        {
            add    { map.AddHandler(Pin3MouseClickEvent, value   ); }
            remove { map.RemoveHandler(Pin3MouseClickEvent, value); }
        }

        public event RoutedEventHandler Pin3MouseDoubleClick
        {
            add    { map.AddHandler(Pin3MouseDoubleClickEvent, value   ); }
            remove { map.RemoveHandler(Pin3MouseDoubleClickEvent, value); }
        }

        public event RoutedEventHandler Pin3DragStart
        {
            add    { map.AddHandler(Pin3DragStartEvent, value   ); }
            remove { map.RemoveHandler(Pin3DragStartEvent, value); }
        }

        public event RoutedEventHandler Pin3Drag
        {
            add    { map.AddHandler(Pin3DragEvent, value   ); }
            remove { map.RemoveHandler(Pin3DragEvent, value); }
        }

        public event RoutedEventHandler Pin3DragEnd
        {
            add    { map.AddHandler(Pin3DragEndEvent, value   ); }
            remove { map.RemoveHandler(Pin3DragEndEvent, value); }
        }

        /// <summary>
        /// The Pin3 clusterable group exposes both clustering begin and end, alongside the cluster
        /// mouse events and the per-marker events.
        /// </summary>
        public event RoutedEventHandler ClusterablePin3ClusteringBegin
        {
            add    { map.AddHandler(ClusterablePin3ClusteringBeginEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3ClusteringBeginEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3ClusteringEnd
        {
            add    { map.AddHandler(ClusterablePin3ClusteringEndEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3ClusteringEndEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3ClusterMouseClick
        {
            add    { map.AddHandler(ClusterablePin3ClusterMouseClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3ClusterMouseClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3ClusterMouseOver
        {
            add    { map.AddHandler(ClusterablePin3ClusterMouseOverEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3ClusterMouseOverEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3ClusterMouseLeave
        {
            add    { map.AddHandler(ClusterablePin3ClusterMouseLeaveEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3ClusterMouseLeaveEvent, value); }
        }

        /// <summary>
        /// OnMarkerMouseOver raises this event when the layer type is ClusterablePin3.
        /// </summary>
        public event RoutedEventHandler ClusterablePin3MouseOver
        {
            add    { map.AddHandler(ClusterablePin3MouseOverEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3MouseOverEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3MouseLeave
        {
            add    { map.AddHandler(ClusterablePin3MouseLeaveEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3MouseLeaveEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3MouseClick
        {
            add    { map.AddHandler(ClusterablePin3MouseClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3MouseClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3MouseDoubleClick
        {
            add    { map.AddHandler(ClusterablePin3MouseDoubleClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3MouseDoubleClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3DragStart
        {
            add    { map.AddHandler(ClusterablePin3DragStartEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3DragStartEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3Drag
        {
            add    { map.AddHandler(ClusterablePin3DragEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3DragEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin3DragEnd
        {
            add    { map.AddHandler(ClusterablePin3DragEndEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin3DragEndEvent, value); }
        }

        /// <summary>
        /// The Pin4 accessors repeat the Pin3 layout. Pin4MouseOver is raised by OnMarkerMouseOver
        /// for the Pin4 type.
        /// </summary>
        public event RoutedEventHandler Pin4MouseOver
        {
            add    { map.AddHandler(Pin4MouseOverEvent, value   ); }
            remove { map.RemoveHandler(Pin4MouseOverEvent, value); }
        }

        public event RoutedEventHandler Pin4MouseLeave
        {
            add    { map.AddHandler(Pin4MouseLeaveEvent, value   ); }
            remove { map.RemoveHandler(Pin4MouseLeaveEvent, value); }
        }

        public event RoutedEventHandler Pin4MouseClick
        {
            add    { map.AddHandler(Pin4MouseClickEvent, value   ); }
            remove { map.RemoveHandler(Pin4MouseClickEvent, value); }
        }

        public event RoutedEventHandler Pin4MouseDoubleClick
        {
            add    { map.AddHandler(Pin4MouseDoubleClickEvent, value   ); }
            remove { map.RemoveHandler(Pin4MouseDoubleClickEvent, value); }
        }

        public event RoutedEventHandler Pin4DragStart
        {
            add    { map.AddHandler(Pin4DragStartEvent, value   ); }
            remove { map.RemoveHandler(Pin4DragStartEvent, value); }
        }

        public event RoutedEventHandler Pin4Drag
        {
            add    { map.AddHandler(Pin4DragEvent, value   ); }
            remove { map.RemoveHandler(Pin4DragEvent, value); }
        }

        public event RoutedEventHandler Pin4DragEnd
        {
            add    { map.AddHandler(Pin4DragEndEvent, value   ); }
            remove { map.RemoveHandler(Pin4DragEndEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4ClusteringBegin
        {
            add    { map.AddHandler(ClusterablePin4ClusteringBeginEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4ClusteringBeginEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4ClusteringEnd
        {
            add    { map.AddHandler(ClusterablePin4ClusteringEndEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4ClusteringEndEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4ClusterMouseClick
        {
            add    { map.AddHandler(ClusterablePin4ClusterMouseClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4ClusterMouseClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4ClusterMouseOver
        {
            add    { map.AddHandler(ClusterablePin4ClusterMouseOverEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4ClusterMouseOverEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4ClusterMouseLeave
        {
            add    { map.AddHandler(ClusterablePin4ClusterMouseLeaveEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4ClusterMouseLeaveEvent, value); }
        }

        /// <summary>
        /// OnMarkerMouseOver raises this event when the layer type is ClusterablePin4.
        /// </summary>
        public event RoutedEventHandler ClusterablePin4MouseOver
        {
            add    { map.AddHandler(ClusterablePin4MouseOverEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4MouseOverEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4MouseLeave
        {
            add    { map.AddHandler(ClusterablePin4MouseLeaveEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4MouseLeaveEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4MouseClick
        {
            add    { map.AddHandler(ClusterablePin4MouseClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4MouseClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4MouseDoubleClick
        {
            add    { map.AddHandler(ClusterablePin4MouseDoubleClickEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4MouseDoubleClickEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4DragStart
        {
            add    { map.AddHandler(ClusterablePin4DragStartEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4DragStartEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4Drag
        {
            add    { map.AddHandler(ClusterablePin4DragEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4DragEvent, value); }
        }

        public event RoutedEventHandler ClusterablePin4DragEnd
        {
            add    { map.AddHandler(ClusterablePin4DragEndEvent, value   ); }
            remove { map.RemoveHandler(ClusterablePin4DragEndEvent, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create the collection and
        /// bind it to a map. The bridge goes to the base LayerCollection, and the map is kept here
        /// for event registration and raising.
        /// </summary>
        internal FeatureLayerCollection(
            Map        owner,
            BridgeBase bridge )
            : base(bridge)
        {
            // Every event accessor and every branch of OnMarkerMouseOver dereferences this field,
            // so a null owner would make each of them throw NullReferenceException.
            map           = owner;
            // The dictionary uses the default string comparer, which is ordinal and
            // case-sensitive, so the ids "roads" and "Roads" are two different keys.
            featureLayers = new Dictionary<string, IFeatureLayer>(); 
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// The indexer returns null for an unknown id instead of throwing KeyNotFoundException, so
        /// callers must check the result before using it. A null layerId still throws
        /// ArgumentNullException, because ContainsKey rejects null keys.
        /// </summary>
        public override IFeatureLayer this[ string layerId ]
        {
            // ContainsKey and the indexer each hash the key, so a hit costs two lookups while a
            // miss costs one.
            get{ return featureLayers.ContainsKey(layerId) ? featureLayers[layerId] : null; }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Maps a layer type to its mouse-over routed event and raises that event on the map with
        /// the layer id, feature id and both positions of the pointer. Only the routed event
        /// identity changes between branches. The arguments are built once here and passed
        /// unchanged into every FeatureMouseRoutedEventArgs.
        /// </summary>
        internal override void OnMarkerMouseOver(
            EFeatureLayerType type,
            string            layerId,
            int               featureId,
            double            screenX,
            double            screenY,
            double            lat,
            double            lon )
        {
            // Latitude is passed first and longitude second, and the values are used exactly as
            // they arrive.
            LatLng mouseLatLng = new LatLng(lat, lon);
            // The int casts truncate toward zero before the values are widened back to double for
            // Point. For example, screenX 12.7 and screenY -3.9 become the point (12, -3), so
            // handlers only ever see whole-pixel screen positions.
            Point  mouseScrXY  = new Point(
                                    (int)screenX,
                                    (int)screenY);

            // Each case matches exactly one EFeatureLayerType value, so one call raises at most
            // one routed event.
            switch (type)
            {
                // Layers of type Icon raise IconMouseOverEvent on the map.
                case EFeatureLayerType.Icon:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        IconMouseOverEvent));
                    // The return that ends each case also ends the method, so nothing runs after
                    // the event is raised. Handlers attached to the map run synchronously inside
                    // RaiseEvent, before control comes back here.
                    return;

                // Each clusterable variant uses its own routed event, separate from the plain
                // type's event, so a handler for Icon does not fire for ClusterableIcon.
                case EFeatureLayerType.ClusterableIcon:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId,
                        featureId,
                        mouseScrXY,
                        mouseLatLng,
                        ClusterableIconMouseOverEvent));
                    return;

                // CharPin and ClusterableCharPin raise their own mouse-over events in the same
                // way.
                case EFeatureLayerType.CharPin:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId,
                        featureId,
                        mouseScrXY,
                        mouseLatLng,
                        CharPinMouseOverEvent));
                    return;

                case EFeatureLayerType.ClusterableCharPin:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId,
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        ClusterableCharPinMouseOverEvent));
                    return;

                // DotPin raises DotPinMouseOverEvent.
                case EFeatureLayerType.DotPin:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        DotPinMouseOverEvent));
                    return;

                case EFeatureLayerType.ClusterableDotPin:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId,
                        featureId,
                        mouseScrXY,
                        mouseLatLng,
                        ClusterableDotPinMouseOverEvent));
                    return;

                // IconPin raises IconPinMouseOverEvent.
                case EFeatureLayerType.IconPin:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        IconPinMouseOverEvent));
                    return;

                case EFeatureLayerType.ClusterableIconPin:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        ClusterableIconPinMouseOverEvent));
                    return;

                // TextPin raises TextPinMouseOverEvent, and the clusterable text pin has its own
                // case below.
                case EFeatureLayerType.TextPin:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        TextPinMouseOverEvent));
                    return;

                case EFeatureLayerType.ClusterableTextPin:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        ClusterableTextPinMouseOverEvent));
                    return;

                // The numbered pin types Pin1 to Pin4, and their clusterable forms, each have one
                // case. Only the Pin2, Pin3 and Pin4 events have public accessors in this class.
                case EFeatureLayerType.Pin1:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        Pin1MouseOverEvent));
                    return;

                case EFeatureLayerType.ClusterablePin1:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        ClusterablePin1MouseOverEvent));
                    return;

                case EFeatureLayerType.Pin2:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        Pin2MouseOverEvent));
                    return;

                // Handlers attached through the ClusterablePin2MouseOver accessor above receive
                // this event.
                case EFeatureLayerType.ClusterablePin2:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        ClusterablePin2MouseOverEvent));
                    return;

                // Handlers attached through Pin3MouseOver receive this event.
                case EFeatureLayerType.Pin3:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        Pin3MouseOverEvent));
                    return;

                // Handlers attached through ClusterablePin3MouseOver receive this event.
                case EFeatureLayerType.ClusterablePin3:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        ClusterablePin3MouseOverEvent));
                    return;

                // Handlers attached through Pin4MouseOver receive this event.
                case EFeatureLayerType.Pin4:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        Pin4MouseOverEvent));
                    return;

                // Handlers attached through ClusterablePin4MouseOver receive this event.
                case EFeatureLayerType.ClusterablePin4:

                    map.RaiseEvent(new FeatureMouseRoutedEventArgs(
                        layerId, 
                        featureId,
                        mouseScrXY,
                        mouseLatLng, 
                        ClusterablePin4MouseOverEvent));
                    return;

                // An EFeatureLayerType value not listed above, including any integer cast to the
                // enum, raises nothing and returns without an error.
                default:
                    return;
            }
        }

        #endregion
    }
}
