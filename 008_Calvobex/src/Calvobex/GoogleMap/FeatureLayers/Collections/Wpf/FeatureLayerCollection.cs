/*
 * Defines one bubbling routed-event identifier for each pointer, drag and clustering notification
 * that feature-layer items can produce, and wraps the icon and shape identifiers in CLR events
 * whose accessors pass subscribers straight to the hosting map instead of storing them here. Every
 * identifier is registered once, while the type's static fields initialize, with this class as
 * owner and the shared RoutedEventHandler signature. A handler therefore runs only when an
 * instance of its identifier is raised on the map or bubbles up through it from an element inside
 * the map. The readonly map field must be set before any accessor runs, because each add or remove
 * dereferences it. The featureLayers dictionary holds the collection's layers keyed by string.
 */
using System.Collections.Generic;
using System.Windows;
using Calvobex.GoogleMap.Maps.Wpf;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region RoutedEvent

        #region Icon

        /// <summary>
        /// EventManager.RegisterRoutedEvent runs for every field below during static
        /// initialization, once per application domain. Registering the same name twice for the
        /// same owner type throws ArgumentException, which surfaces as a
        /// TypeInitializationException on first use of the class. Each name string in this class
        /// must therefore stay unique, including after a line is copied to add a new event.
        /// </summary>
        public static readonly RoutedEvent IconMouseOverEvent = EventManager.RegisterRoutedEvent("IconMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// The accessors keep no delegate list on this object. A handler given here is attached to
        /// map, so it runs when IconMouseOverEvent is raised on map or bubbles through it. It does
        /// not run for an instance raised on an element outside map's subtree.
        /// </summary>
        public event RoutedEventHandler IconMouseOver
        {
            // map is readonly, so every add and remove on this collection reaches the same object
            // for the collection's whole life. If map is still null when a caller subscribes, this
            // line throws NullReferenceException.
            add { map.AddHandler(IconMouseOverEvent, value); }
            // The block-bodied accessors here and the expression-bodied ones below forward
            // identical arguments. A handler added through this event can also be removed by
            // calling RemoveHandler on map with IconMouseOverEvent directly.
            remove { map.RemoveHandler(IconMouseOverEvent, value); }
        }

        /// <summary>
        /// Leave has its own identifier, so a handler attached for IconMouseOverEvent is never
        /// called for it. Code that tracks whether the pointer is over an icon needs both
        /// subscriptions.
        /// </summary>
        public static readonly RoutedEvent IconMouseLeaveEvent = EventManager.RegisterRoutedEvent("IconMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Inside a handler, sender is map, the element the handler is attached to.
        /// e.OriginalSource is the element the event was raised on, and e.Source is the source as
        /// adjusted during routing.
        /// </summary>
        public event RoutedEventHandler IconMouseLeave
        {
            // map's handler store, not this collection, holds the delegate added here. The
            // subscriber's target object therefore stays reachable for as long as map keeps the
            // handler.
            add => map.AddHandler(IconMouseLeaveEvent, value);
            // Short-lived subscribers remove the same delegate they added, because map holds the
            // reference created by the add accessor above.
            remove => map.RemoveHandler(IconMouseLeaveEvent, value);
        }

        /// <summary>
        /// Single click and double click are registered as separate identifiers. A handler on
        /// IconMouseClickEvent receives no call for IconMouseDoubleClickEvent, and each needs its
        /// own subscription.
        /// </summary>
        public static readonly RoutedEvent IconMouseClickEvent = EventManager.RegisterRoutedEvent("IconMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Because the delegate type is RoutedEventHandler, e is typed RoutedEventArgs. A raiser
        /// may pass a subclass that carries more data, and a handler needing it must cast e; an
        /// as-cast yields null when the base type was used.
        /// </summary>
        public event RoutedEventHandler IconMouseClick
        {
            // Forwards with map's two-argument AddHandler, the same form used by every accessor in
            // this class.
            add => map.AddHandler(IconMouseClickEvent, value);
            remove => map.RemoveHandler(IconMouseClickEvent, value);
        }

        /// <summary>
        /// With RoutingStrategy.Bubble, handlers on elements between the raiser and map run before
        /// map's handlers. Under WPF routing, if one of them sets e.Handled to true, map's ordinary
        /// handlers for this instance are skipped.
        /// </summary>
        public static readonly RoutedEvent IconMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("IconMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Subscribing to this event and to IconMouseClick with one method lets the handler tell
        /// them apart only through e.RoutedEvent, since both use the same delegate type.
        /// </summary>
        public event RoutedEventHandler IconMouseDoubleClick
        {
            // map receives exactly the identifier named in this accessor. Pasting an accessor pair
            // into another group without renaming the field would subscribe to the wrong event,
            // with no compile error.
            add => map.AddHandler(IconMouseDoubleClickEvent, value);
            remove => map.RemoveHandler(IconMouseDoubleClickEvent, value);
        }

        /// <summary>
        /// Start, Drag and End are three independent identifiers. Subscribing to IconDragEvent
        /// alone gives no signal when a drag begins or finishes, so state kept across a drag needs
        /// handlers for all three.
        /// </summary>
        public static readonly RoutedEvent IconDragStartEvent = EventManager.RegisterRoutedEvent("IconDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// All identifiers in this class share one owner type. EventManager.GetRoutedEventsForOwner
        /// with FeatureLayerCollection therefore returns the drag events together with every other
        /// event declared here.
        /// </summary>
        public event RoutedEventHandler IconDragStart
        {
            add => map.AddHandler(IconDragStartEvent, value);
            remove => map.RemoveHandler(IconDragStartEvent, value);
        }

        /// <summary>
        /// Nothing beyond RoutedEventArgs is registered, so an icon's position is not part of the
        /// declared handler signature. Handlers reach it through e.Source or through a derived
        /// argument type chosen by the raiser.
        /// </summary>
        public static readonly RoutedEvent IconDragEvent = EventManager.RegisterRoutedEvent("IconDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// The string passed at registration, here IconDrag, is what RoutedEvent.Name reports. It
        /// is independent of the CLR event name, even though the two match throughout this class.
        /// </summary>
        public event RoutedEventHandler IconDrag
        {
            // A handler added in the middle of a drag sees only IconDrag and IconDragEnd instances
            // raised after this call. Registration does not replay earlier events.
            add => map.AddHandler(IconDragEvent, value);
            remove => map.RemoveHandler(IconDragEvent, value);
        }

        /// <summary>
        /// The End identifier is distinct from IconDragEvent. A handler that does the same work for
        /// both must be added to each of them.
        /// </summary>
        public static readonly RoutedEvent IconDragEndEvent = EventManager.RegisterRoutedEvent("IconDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// These accessors do not enforce that an IconDragStart handler exists, so an IconDragEnd
        /// handler cannot assume any setup made at drag start has run.
        /// </summary>
        public event RoutedEventHandler IconDragEnd
        {
            add => map.AddHandler(IconDragEndEvent, value);
            remove => map.RemoveHandler(IconDragEndEvent, value);
        }

        #region ClusterableIcon

        /// <summary>
        /// Clusterable icons have their own twelve identifiers: five that concern clusters (begin,
        /// end, and cluster click, over and leave) and seven that mirror the plain icon set. A
        /// handler on IconMouseClickEvent is not called for ClusterableIconMouseClickEvent, so
        /// treating both kinds alike takes two subscriptions.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterableIconClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// ClusteringBegin and ClusteringEnd are separate identifiers. Work started in a Begin
        /// handler needs a matching subscription here to be finished.
        /// </summary>
        public event RoutedEventHandler ClusterableIconClusteringBegin
        {
            // The subscription goes to map like every other one, so clustering handlers and
            // per-icon handlers share one handler store and one routing path.
            add => map.AddHandler(ClusterableIconClusteringBeginEvent, value);
            remove => map.RemoveHandler(ClusterableIconClusteringBeginEvent, value);
        }

        /// <summary>
        /// Registered apart from ClusterableIconClusteringBeginEvent. A handler comparing
        /// e.RoutedEvent against these two fields can serve both with one method.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterableIconClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Removing a ClusteringEnd handler leaves any ClusteringBegin handler in place, since the
        /// two accessors pass different identifiers to map.
        /// </summary>
        public event RoutedEventHandler ClusterableIconClusteringEnd
        {
            add => map.AddHandler(ClusterableIconClusteringEndEvent, value);
            remove => map.RemoveHandler(ClusterableIconClusteringEndEvent, value);
        }

        /// <summary>
        /// Cluster clicks and clicks on a single clusterable icon reach map under different
        /// identifiers. They can be told apart by subscription alone, without inspecting e.Source.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableIconClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// There is no cluster double-click identifier in this group, and the cluster events are
        /// limited to click, over and leave.
        /// </summary>
        public event RoutedEventHandler ClusterableIconClusterMouseClick
        {
            add => map.AddHandler(ClusterableIconClusterMouseClickEvent, value);
            remove => map.RemoveHandler(ClusterableIconClusterMouseClickEvent, value);
        }

        /// <summary>
        /// Cluster hover uses MouseOver like the icon events, not the MouseMove naming used by the
        /// shape groups below.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableIconClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// A handler for cluster hover does not receive ClusterableIconMouseOverEvent, which covers
        /// a single clusterable icon.
        /// </summary>
        public event RoutedEventHandler ClusterableIconClusterMouseOver
        {
            add => map.AddHandler(ClusterableIconClusterMouseOverEvent, value);
            remove => map.RemoveHandler(ClusterableIconClusterMouseOverEvent, value);
        }

        /// <summary>
        /// Pairs by name with ClusterableIconClusterMouseOverEvent. Hover state for clusters is
        /// tracked with these two identifiers only.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableIconClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// sender is map here as for every event of this class, so handlers must identify the
        /// cluster through e.Source or e.OriginalSource.
        /// </summary>
        public event RoutedEventHandler ClusterableIconClusterMouseLeave
        {
            add => map.AddHandler(ClusterableIconClusterMouseLeaveEvent, value);
            remove => map.RemoveHandler(ClusterableIconClusterMouseLeaveEvent, value);
        }

        /// <summary>
        /// The seven per-item identifiers from here on repeat the plain Icon set (over, leave,
        /// click, double click, drag start, drag, drag end) under the Clusterable prefix.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableIconMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Forwards ClusterableIconMouseOverEvent, not IconMouseOverEvent, so an icon hover handler
        /// added through IconMouseOver is not called for clusterable icons.
        /// </summary>
        public event RoutedEventHandler ClusterableIconMouseOver
        {
            add => map.AddHandler(ClusterableIconMouseOverEvent, value);
            remove => map.RemoveHandler(ClusterableIconMouseOverEvent, value);
        }

        /// <summary>
        /// Leave counterpart of ClusterableIconMouseOverEvent, registered separately, so both need
        /// subscriptions for hover tracking.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableIconMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler ClusterableIconMouseLeave
        {
            add => map.AddHandler(ClusterableIconMouseLeaveEvent, value);
            remove => map.RemoveHandler(ClusterableIconMouseLeaveEvent, value);
        }

        /// <summary>
        /// Click on a single clusterable item. Cluster-level clicks use
        /// ClusterableIconClusterMouseClickEvent instead.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableIconMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Like every event here, adding the same delegate twice passes it to map twice. How often
        /// it then runs is decided by map's handler store.
        /// </summary>
        public event RoutedEventHandler ClusterableIconMouseClick
        {
            add => map.AddHandler(ClusterableIconMouseClickEvent, value);
            remove => map.RemoveHandler(ClusterableIconMouseClickEvent, value);
        }

        /// <summary>
        /// Double click for a clusterable item. It is distinct from ClusterableIconMouseClickEvent,
        /// so handling both needs two subscriptions.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterableIconMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler ClusterableIconMouseDoubleClick
        {
            add => map.AddHandler(ClusterableIconMouseDoubleClickEvent, value);
            remove => map.RemoveHandler(ClusterableIconMouseDoubleClickEvent, value);
        }

        /// <summary>
        /// Drag start for a clusterable item. As with the plain icon trio, the start, drag and end
        /// identifiers are independent.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconDragStartEvent = EventManager.RegisterRoutedEvent("ClusterableIconDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler ClusterableIconDragStart
        {
            add => map.AddHandler(ClusterableIconDragStartEvent, value);
            remove => map.RemoveHandler(ClusterableIconDragStartEvent, value);
        }

        /// <summary>
        /// Repeated drag notification for a clusterable item. The handler signature carries no
        /// position or delta.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconDragEvent = EventManager.RegisterRoutedEvent("ClusterableIconDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler ClusterableIconDrag
        {
            add => map.AddHandler(ClusterableIconDragEvent, value);
            remove => map.RemoveHandler(ClusterableIconDragEvent, value);
        }

        /// <summary>
        /// Final identifier of the clusterable icon drag trio. It ends the nineteen icon-related
        /// identifiers: seven plain and twelve clusterable.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconDragEndEvent = EventManager.RegisterRoutedEvent("ClusterableIconDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Removing handlers for this event leaves the start and drag handlers attached, since each
        /// accessor works only on its own identifier.
        /// </summary>
        public event RoutedEventHandler ClusterableIconDragEnd
        {
            add => map.AddHandler(ClusterableIconDragEndEvent, value);
            remove => map.RemoveHandler(ClusterableIconDragEndEvent, value);
        }

        #endregion

        #endregion

        #region Polyline

        /// <summary>
        /// Shape groups from here through Rectangle each declare seven identifiers and use
        /// MouseMove where icons use MouseOver. A hover handler written for icons must subscribe
        /// under a different name for lines, and the shape groups have no clustering events.
        /// </summary>
        public static readonly RoutedEvent PolylineMouseMoveEvent = EventManager.RegisterRoutedEvent("PolylineMouseMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Forwards PolylineMouseMoveEvent to map. A handler may be called many times while the
        /// pointer stays over one line, so per-call work should be kept small.
        /// </summary>
        public event RoutedEventHandler PolylineMouseMove
        {
            add => map.AddHandler(PolylineMouseMoveEvent, value);
            remove => map.RemoveHandler(PolylineMouseMoveEvent, value);
        }

        /// <summary>
        /// Leave for polylines. It pairs with PolylineMouseMoveEvent rather than with an over
        /// event.
        /// </summary>
        public static readonly RoutedEvent PolylineMouseLeaveEvent = EventManager.RegisterRoutedEvent("PolylineMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// A handler shared with the icon leave events can tell polylines apart by comparing
        /// e.RoutedEvent with PolylineMouseLeaveEvent.
        /// </summary>
        public event RoutedEventHandler PolylineMouseLeave
        {
            add => map.AddHandler(PolylineMouseLeaveEvent, value);
            remove => map.RemoveHandler(PolylineMouseLeaveEvent, value);
        }

        /// <summary>
        /// Click on a polyline. It reaches map under its own identifier, separate from icon and
        /// polygon clicks.
        /// </summary>
        public static readonly RoutedEvent PolylineMouseClickEvent = EventManager.RegisterRoutedEvent("PolylineMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolylineMouseClick
        {
            add => map.AddHandler(PolylineMouseClickEvent, value);
            remove => map.RemoveHandler(PolylineMouseClickEvent, value);
        }

        /// <summary>
        /// Double click on a polyline, registered apart from PolylineMouseClickEvent.
        /// </summary>
        public static readonly RoutedEvent PolylineMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("PolylineMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolylineMouseDoubleClick
        {
            add => map.AddHandler(PolylineMouseDoubleClickEvent, value);
            remove => map.RemoveHandler(PolylineMouseDoubleClickEvent, value);
        }

        /// <summary>
        /// Polyline drag start. The start, drag and end identifiers follow the same three-way split
        /// as the icon drags.
        /// </summary>
        public static readonly RoutedEvent PolylineDragStartEvent = EventManager.RegisterRoutedEvent("PolylineDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolylineDragStart
        {
            add => map.AddHandler(PolylineDragStartEvent, value);
            remove => map.RemoveHandler(PolylineDragStartEvent, value);
        }

        /// <summary>
        /// Repeated drag notification for polylines. Changed line geometry is not carried by the
        /// declared RoutedEventArgs type.
        /// </summary>
        public static readonly RoutedEvent PolylineDragEvent = EventManager.RegisterRoutedEvent("PolylineDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolylineDrag
        {
            add => map.AddHandler(PolylineDragEvent, value);
            remove => map.RemoveHandler(PolylineDragEvent, value);
        }

        /// <summary>
        /// End of a polyline drag, the last of the seven polyline identifiers.
        /// </summary>
        public static readonly RoutedEvent PolylineDragEndEvent = EventManager.RegisterRoutedEvent("PolylineDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Accessors follow the same forwarding pattern. Unsubscribing here affects only
        /// PolylineDragEndEvent handlers on map.
        /// </summary>
        public event RoutedEventHandler PolylineDragEnd
        {
            add => map.AddHandler(PolylineDragEndEvent, value);
            remove => map.RemoveHandler(PolylineDragEndEvent, value);
        }

        #endregion

        #region Polygon

        /// <summary>
        /// Polygon group of seven identifiers, using MouseMove naming like polylines. A handler for
        /// line events is not called for polygons.
        /// </summary>
        public static readonly RoutedEvent PolygonMouseMoveEvent = EventManager.RegisterRoutedEvent("PolygonMouseMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Forwards PolygonMouseMoveEvent to map. Handlers are reached through bubbling from the
        /// raising element up to map.
        /// </summary>
        public event RoutedEventHandler PolygonMouseMove
        {
            add => map.AddHandler(PolygonMouseMoveEvent, value);
            remove => map.RemoveHandler(PolygonMouseMoveEvent, value);
        }

        /// <summary>
        /// Leave for polygons, paired with PolygonMouseMoveEvent.
        /// </summary>
        public static readonly RoutedEvent PolygonMouseLeaveEvent = EventManager.RegisterRoutedEvent("PolygonMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolygonMouseLeave
        {
            add => map.AddHandler(PolygonMouseLeaveEvent, value);
            remove => map.RemoveHandler(PolygonMouseLeaveEvent, value);
        }

        /// <summary>
        /// Click on a polygon, separate from PolygonMouseDoubleClickEvent.
        /// </summary>
        public static readonly RoutedEvent PolygonMouseClickEvent = EventManager.RegisterRoutedEvent("PolygonMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolygonMouseClick
        {
            add => map.AddHandler(PolygonMouseClickEvent, value);
            remove => map.RemoveHandler(PolygonMouseClickEvent, value);
        }

        /// <summary>
        /// Double click on a polygon. A shared click handler checks e.RoutedEvent to tell it from
        /// the single click.
        /// </summary>
        public static readonly RoutedEvent PolygonMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("PolygonMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolygonMouseDoubleClick
        {
            add => map.AddHandler(PolygonMouseDoubleClickEvent, value);
            remove => map.RemoveHandler(PolygonMouseDoubleClickEvent, value);
        }

        /// <summary>
        /// Polygon drag start. It is independent of the drag and drag-end identifiers that follow.
        /// </summary>
        public static readonly RoutedEvent PolygonDragStartEvent = EventManager.RegisterRoutedEvent("PolygonDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolygonDragStart
        {
            add => map.AddHandler(PolygonDragStartEvent, value);
            remove => map.RemoveHandler(PolygonDragStartEvent, value);
        }

        /// <summary>
        /// Repeated polygon drag notification with plain RoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent PolygonDragEvent = EventManager.RegisterRoutedEvent("PolygonDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler PolygonDrag
        {
            add => map.AddHandler(PolygonDragEvent, value);
            remove => map.RemoveHandler(PolygonDragEvent, value);
        }

        /// <summary>
        /// End of a polygon drag.
        /// </summary>
        public static readonly RoutedEvent PolygonDragEndEvent = EventManager.RegisterRoutedEvent("PolygonDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Closes the polygon accessors. Every polygon subscription is stored on map, never on this
        /// collection.
        /// </summary>
        public event RoutedEventHandler PolygonDragEnd
        {
            add => map.AddHandler(PolygonDragEndEvent, value);
            remove => map.RemoveHandler(PolygonDragEndEvent, value);
        }

        #endregion

        #region Circle

        /// <summary>
        /// Circle group of seven identifiers, with the same MouseMove, leave, click, double-click
        /// and drag layout as the other shapes.
        /// </summary>
        public static readonly RoutedEvent CircleMouseMoveEvent = EventManager.RegisterRoutedEvent("CircleMouseMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Forwards CircleMouseMoveEvent. It shares the bubbling path through map with every other
        /// identifier.
        /// </summary>
        public event RoutedEventHandler CircleMouseMove
        {
            add => map.AddHandler(CircleMouseMoveEvent, value);
            remove => map.RemoveHandler(CircleMouseMoveEvent, value);
        }

        /// <summary>
        /// Leave for circles, paired with CircleMouseMoveEvent.
        /// </summary>
        public static readonly RoutedEvent CircleMouseLeaveEvent = EventManager.RegisterRoutedEvent("CircleMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler CircleMouseLeave
        {
            add => map.AddHandler(CircleMouseLeaveEvent, value);
            remove => map.RemoveHandler(CircleMouseLeaveEvent, value);
        }

        /// <summary>
        /// Click on a circle, distinct from clicks on any other feature kind.
        /// </summary>
        public static readonly RoutedEvent CircleMouseClickEvent = EventManager.RegisterRoutedEvent("CircleMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler CircleMouseClick
        {
            add => map.AddHandler(CircleMouseClickEvent, value);
            remove => map.RemoveHandler(CircleMouseClickEvent, value);
        }

        /// <summary>
        /// Double click on a circle.
        /// </summary>
        public static readonly RoutedEvent CircleMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("CircleMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler CircleMouseDoubleClick
        {
            add => map.AddHandler(CircleMouseDoubleClickEvent, value);
            remove => map.RemoveHandler(CircleMouseDoubleClickEvent, value);
        }

        /// <summary>
        /// Circle drag start. Circle drags have three independent identifiers like the other
        /// shapes.
        /// </summary>
        public static readonly RoutedEvent CircleDragStartEvent = EventManager.RegisterRoutedEvent("CircleDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler CircleDragStart
        {
            add => map.AddHandler(CircleDragStartEvent, value);
            remove => map.RemoveHandler(CircleDragStartEvent, value);
        }

        /// <summary>
        /// Repeated circle drag notification. Radius or center changes are not part of the declared
        /// handler signature.
        /// </summary>
        public static readonly RoutedEvent CircleDragEvent = EventManager.RegisterRoutedEvent("CircleDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler CircleDrag
        {
            add => map.AddHandler(CircleDragEvent, value);
            remove => map.RemoveHandler(CircleDragEvent, value);
        }

        /// <summary>
        /// End of a circle drag.
        /// </summary>
        public static readonly RoutedEvent CircleDragEndEvent = EventManager.RegisterRoutedEvent("CircleDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler CircleDragEnd
        {
            add => map.AddHandler(CircleDragEndEvent, value);
            remove => map.RemoveHandler(CircleDragEndEvent, value);
        }

        #endregion

        #region Rectangle

        /// <summary>
        /// Rectangle group, the last shape set with CLR event wrappers. It has seven identifiers in
        /// the same order as Circle.
        /// </summary>
        public static readonly RoutedEvent RectangleMouseMoveEvent = EventManager.RegisterRoutedEvent("RectangleMouseMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Forwards RectangleMouseMoveEvent to map.
        /// </summary>
        public event RoutedEventHandler RectangleMouseMove
        {
            add => map.AddHandler(RectangleMouseMoveEvent, value);
            remove => map.RemoveHandler(RectangleMouseMoveEvent, value);
        }

        /// <summary>
        /// Leave for rectangles.
        /// </summary>
        public static readonly RoutedEvent RectangleMouseLeaveEvent = EventManager.RegisterRoutedEvent("RectangleMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler RectangleMouseLeave
        {
            add => map.AddHandler(RectangleMouseLeaveEvent, value);
            remove => map.RemoveHandler(RectangleMouseLeaveEvent, value);
        }

        /// <summary>
        /// Click on a rectangle.
        /// </summary>
        public static readonly RoutedEvent RectangleMouseClickEvent = EventManager.RegisterRoutedEvent("RectangleMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler RectangleMouseClick
        {
            add => map.AddHandler(RectangleMouseClickEvent, value);
            remove => map.RemoveHandler(RectangleMouseClickEvent, value);
        }

        /// <summary>
        /// Double click on a rectangle.
        /// </summary>
        public static readonly RoutedEvent RectangleMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("RectangleMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler RectangleMouseDoubleClick
        {
            add => map.AddHandler(RectangleMouseDoubleClickEvent, value);
            remove => map.RemoveHandler(RectangleMouseDoubleClickEvent, value);
        }

        /// <summary>
        /// Rectangle drag start.
        /// </summary>
        public static readonly RoutedEvent RectangleDragStartEvent = EventManager.RegisterRoutedEvent("RectangleDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler RectangleDragStart
        {
            add => map.AddHandler(RectangleDragStartEvent, value);
            remove => map.RemoveHandler(RectangleDragStartEvent, value);
        }

        /// <summary>
        /// Repeated rectangle drag notification.
        /// </summary>
        public static readonly RoutedEvent RectangleDragEvent = EventManager.RegisterRoutedEvent("RectangleDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public event RoutedEventHandler RectangleDrag
        {
            add => map.AddHandler(RectangleDragEvent, value);
            remove => map.RemoveHandler(RectangleDragEvent, value);
        }

        /// <summary>
        /// End of a rectangle drag. The four shape groups register twenty-eight identifiers in all.
        /// </summary>
        public static readonly RoutedEvent RectangleDragEndEvent = EventManager.RegisterRoutedEvent("RectangleDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Last accessor pair in this class. Identifiers after this point are exposed only as
        /// fields.
        /// </summary>
        public event RoutedEventHandler RectangleDragEnd
        {
            add => map.AddHandler(RectangleDragEndEvent, value);
            remove => map.RemoveHandler(RectangleDragEndEvent, value);
        }

        #endregion

        #region CharPin

        /// <summary>
        /// CharPin group: seven per-item identifiers followed by twelve clusterable ones, nineteen
        /// in all. Only over and leave have CLR events in this class.
        /// </summary>
        public static readonly RoutedEvent CharPinMouseOverEvent = EventManager.RegisterRoutedEvent("CharPinMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Forwards CharPinMouseOverEvent to map, the same way the icon hover event does.
        /// </summary>
        public event RoutedEventHandler CharPinMouseOver
        {
            add => map.AddHandler(CharPinMouseOverEvent, value);
            remove => map.RemoveHandler(CharPinMouseOverEvent, value);
        }

        /// <summary>
        /// Leave for character pins. A handler for IconMouseLeave is not called for it.
        /// </summary>
        public static readonly RoutedEvent CharPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("CharPinMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Removal affects only this identifier's handlers on map.
        /// </summary>
        public event RoutedEventHandler CharPinMouseLeave
        {
            add => map.AddHandler(CharPinMouseLeaveEvent, value);
            remove => map.RemoveHandler(CharPinMouseLeaveEvent, value);
        }

        /// <summary>
        /// The identifiers from here on are exposed only as fields. A handler is attached by
        /// passing the field to AddHandler on map or another element on the route, for example
        /// map.AddHandler(FeatureLayerCollection.CharPinMouseClickEvent, handler).
        /// </summary>
        public static readonly RoutedEvent CharPinMouseClickEvent = EventManager.RegisterRoutedEvent("CharPinMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Double click for character pins, registered separately from CharPinMouseClickEvent.
        /// </summary>
        public static readonly RoutedEvent CharPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("CharPinMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the character pin drag trio. Its three identifiers are subscribed
        /// independently.
        /// </summary>
        public static readonly RoutedEvent CharPinDragStartEvent = EventManager.RegisterRoutedEvent("CharPinDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Repeated drag notification for character pins.
        /// </summary>
        public static readonly RoutedEvent CharPinDragEvent = EventManager.RegisterRoutedEvent("CharPinDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// End of a character pin drag.
        /// </summary>
        public static readonly RoutedEvent CharPinDragEndEvent = EventManager.RegisterRoutedEvent("CharPinDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #region ClusterableCharPin

        /// <summary>
        /// ClusterableCharPin follows the same twelve-identifier layout as ClusterableIcon: five
        /// cluster-level identifiers, then seven per-item ones.
        /// </summary>
        public static readonly RoutedEvent ClusterableCharPinClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableCharPinClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster click for character pins. It is separate from ClusterableCharPinMouseClickEvent,
        /// which covers a single pin.
        /// </summary>
        public static readonly RoutedEvent ClusterableCharPinClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster hover for character pins uses MouseOver naming.
        /// </summary>
        public static readonly RoutedEvent ClusterableCharPinClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableCharPinClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// First per-item identifier of the clusterable character pin set.
        /// </summary>
        public static readonly RoutedEvent ClusterableCharPinMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableCharPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableCharPinMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableCharPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the clusterable character pin drag trio.
        /// </summary>
        public static readonly RoutedEvent ClusterableCharPinDragStartEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableCharPinDragEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Last of the nineteen character pin identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterableCharPinDragEndEvent = EventManager.RegisterRoutedEvent("ClusterableCharPinDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #endregion

        #endregion

        #region DotPin

        /// <summary>
        /// DotPin repeats the pin layout: seven per-item identifiers, then twelve clusterable ones.
        /// None has a CLR event here, so every DotPin handler is attached through AddHandler with
        /// these fields.
        /// </summary>
        public static readonly RoutedEvent DotPinMouseOverEvent = EventManager.RegisterRoutedEvent("DotPinMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent DotPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("DotPinMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Click for dot pins. A handler registered for CharPinMouseClickEvent is not called for
        /// it.
        /// </summary>
        public static readonly RoutedEvent DotPinMouseClickEvent = EventManager.RegisterRoutedEvent("DotPinMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent DotPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("DotPinMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the dot pin drag trio.
        /// </summary>
        public static readonly RoutedEvent DotPinDragStartEvent = EventManager.RegisterRoutedEvent("DotPinDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent DotPinDragEvent = EventManager.RegisterRoutedEvent("DotPinDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent DotPinDragEndEvent = EventManager.RegisterRoutedEvent("DotPinDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #region ClusterableDotPin

        /// <summary>
        /// Twelve clusterable dot pin identifiers, cluster-level ones first.
        /// </summary>
        public static readonly RoutedEvent ClusterableDotPinClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableDotPinClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster click for dot pins.
        /// </summary>
        public static readonly RoutedEvent ClusterableDotPinClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableDotPinClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableDotPinClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Per-item hover for clusterable dot pins, separate from DotPinMouseOverEvent.
        /// </summary>
        public static readonly RoutedEvent ClusterableDotPinMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableDotPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableDotPinMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableDotPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Drag start for clusterable dot pins.
        /// </summary>
        public static readonly RoutedEvent ClusterableDotPinDragStartEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableDotPinDragEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Ends the dot pin identifiers, nineteen in all.
        /// </summary>
        public static readonly RoutedEvent ClusterableDotPinDragEndEvent = EventManager.RegisterRoutedEvent("ClusterableDotPinDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #endregion

        #endregion

        #region IconPin

        /// <summary>
        /// IconPin group with the same seven-plus-twelve layout. These identifiers are distinct
        /// from the Icon ones at the top of the class despite the similar names.
        /// </summary>
        public static readonly RoutedEvent IconPinMouseOverEvent = EventManager.RegisterRoutedEvent("IconPinMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent IconPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("IconPinMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Click for icon pins. It does not reach handlers added through the IconMouseClick event.
        /// </summary>
        public static readonly RoutedEvent IconPinMouseClickEvent = EventManager.RegisterRoutedEvent("IconPinMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent IconPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("IconPinMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the icon pin drag trio.
        /// </summary>
        public static readonly RoutedEvent IconPinDragStartEvent = EventManager.RegisterRoutedEvent("IconPinDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent IconPinDragEvent = EventManager.RegisterRoutedEvent("IconPinDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent IconPinDragEndEvent = EventManager.RegisterRoutedEvent("IconPinDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #region ClusterableIconPin

        /// <summary>
        /// Twelve clusterable icon pin identifiers, laid out as in the other clusterable groups.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconPinClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableIconPinClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster click for icon pins.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconPinClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableIconPinClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableIconPinClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableIconPinMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableIconPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Per-item click for clusterable icon pins.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconPinMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableIconPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Drag start for clusterable icon pins.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconPinDragStartEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableIconPinDragEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Ends the icon pin identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterableIconPinDragEndEvent = EventManager.RegisterRoutedEvent("ClusterableIconPinDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #endregion

        #endregion

        #region TextPin

        /// <summary>
        /// TextPin group: seven per-item and twelve clusterable identifiers, exposed only as
        /// fields.
        /// </summary>
        public static readonly RoutedEvent TextPinMouseOverEvent = EventManager.RegisterRoutedEvent("TextPinMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent TextPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("TextPinMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Click for text pins.
        /// </summary>
        public static readonly RoutedEvent TextPinMouseClickEvent = EventManager.RegisterRoutedEvent("TextPinMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent TextPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("TextPinMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the text pin drag trio.
        /// </summary>
        public static readonly RoutedEvent TextPinDragStartEvent = EventManager.RegisterRoutedEvent("TextPinDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent TextPinDragEvent = EventManager.RegisterRoutedEvent("TextPinDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent TextPinDragEndEvent = EventManager.RegisterRoutedEvent("TextPinDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #region ClusterableTextPin

        /// <summary>
        /// Clusterable text pin identifiers, cluster-level ones first.
        /// </summary>
        public static readonly RoutedEvent ClusterableTextPinClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableTextPinClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster click for text pins.
        /// </summary>
        public static readonly RoutedEvent ClusterableTextPinClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableTextPinClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableTextPinClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableTextPinMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableTextPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Per-item click for clusterable text pins.
        /// </summary>
        public static readonly RoutedEvent ClusterableTextPinMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableTextPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Drag start for clusterable text pins.
        /// </summary>
        public static readonly RoutedEvent ClusterableTextPinDragStartEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinDragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterableTextPinDragEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Ends the text pin identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterableTextPinDragEndEvent = EventManager.RegisterRoutedEvent("ClusterableTextPinDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #endregion

        #endregion

        #region Pin1

        /// <summary>
        /// Pin1 group. Its names and layout follow the other pin groups: seven per-item identifiers
        /// plus twelve clusterable ones.
        /// </summary>
        public static readonly RoutedEvent Pin1MouseOverEvent = EventManager.RegisterRoutedEvent("Pin1MouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin1MouseLeaveEvent = EventManager.RegisterRoutedEvent("Pin1MouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Click for Pin1.
        /// </summary>
        public static readonly RoutedEvent Pin1MouseClickEvent = EventManager.RegisterRoutedEvent("Pin1MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin1MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("Pin1MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the Pin1 drag trio.
        /// </summary>
        public static readonly RoutedEvent Pin1DragStartEvent = EventManager.RegisterRoutedEvent("Pin1DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin1DragEvent = EventManager.RegisterRoutedEvent("Pin1Drag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin1DragEndEvent = EventManager.RegisterRoutedEvent("Pin1DragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #region ClusterablePin1

        /// <summary>
        /// Clusterable Pin1 identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin1ClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterablePin1ClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin1ClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterablePin1ClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster click for Pin1.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin1ClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin1ClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin1ClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterablePin1ClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin1ClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterablePin1ClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin1MouseOverEvent = EventManager.RegisterRoutedEvent("ClusterablePin1MouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin1MouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterablePin1MouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Per-item click for clusterable Pin1.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin1MouseClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin1MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin1MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin1MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Drag start for clusterable Pin1.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin1DragStartEvent = EventManager.RegisterRoutedEvent("ClusterablePin1DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin1DragEvent = EventManager.RegisterRoutedEvent("ClusterablePin1Drag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Ends the Pin1 identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin1DragEndEvent = EventManager.RegisterRoutedEvent("ClusterablePin1DragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #endregion

        #endregion

        #region Pin2

        /// <summary>
        /// Pin2 group with the same nineteen-identifier layout as Pin1.
        /// </summary>
        public static readonly RoutedEvent Pin2MouseOverEvent = EventManager.RegisterRoutedEvent("Pin2MouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin2MouseLeaveEvent = EventManager.RegisterRoutedEvent("Pin2MouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Click for Pin2. A Pin1 handler is not called for it.
        /// </summary>
        public static readonly RoutedEvent Pin2MouseClickEvent = EventManager.RegisterRoutedEvent("Pin2MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin2MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("Pin2MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the Pin2 drag trio.
        /// </summary>
        public static readonly RoutedEvent Pin2DragStartEvent = EventManager.RegisterRoutedEvent("Pin2DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin2DragEvent = EventManager.RegisterRoutedEvent("Pin2Drag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin2DragEndEvent = EventManager.RegisterRoutedEvent("Pin2DragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #region ClusterablePin2

        /// <summary>
        /// Clusterable Pin2 identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin2ClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterablePin2ClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin2ClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterablePin2ClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster click for Pin2.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin2ClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin2ClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin2ClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterablePin2ClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin2ClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterablePin2ClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin2MouseOverEvent = EventManager.RegisterRoutedEvent("ClusterablePin2MouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin2MouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterablePin2MouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Per-item click for clusterable Pin2.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin2MouseClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin2MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin2MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin2MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Drag start for clusterable Pin2.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin2DragStartEvent = EventManager.RegisterRoutedEvent("ClusterablePin2DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin2DragEvent = EventManager.RegisterRoutedEvent("ClusterablePin2Drag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Ends the Pin2 identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin2DragEndEvent = EventManager.RegisterRoutedEvent("ClusterablePin2DragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #endregion

        #endregion

        #region Pin3

        /// <summary>
        /// Pin3 group with the same nineteen-identifier layout.
        /// </summary>
        public static readonly RoutedEvent Pin3MouseOverEvent = EventManager.RegisterRoutedEvent("Pin3MouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin3MouseLeaveEvent = EventManager.RegisterRoutedEvent("Pin3MouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Click for Pin3.
        /// </summary>
        public static readonly RoutedEvent Pin3MouseClickEvent = EventManager.RegisterRoutedEvent("Pin3MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin3MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("Pin3MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the Pin3 drag trio.
        /// </summary>
        public static readonly RoutedEvent Pin3DragStartEvent = EventManager.RegisterRoutedEvent("Pin3DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin3DragEvent = EventManager.RegisterRoutedEvent("Pin3Drag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin3DragEndEvent = EventManager.RegisterRoutedEvent("Pin3DragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #region ClusterablePin3

        /// <summary>
        /// Clusterable Pin3 identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin3ClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterablePin3ClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin3ClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterablePin3ClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster click for Pin3.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin3ClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin3ClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin3ClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterablePin3ClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin3ClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterablePin3ClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin3MouseOverEvent = EventManager.RegisterRoutedEvent("ClusterablePin3MouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin3MouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterablePin3MouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Per-item click for clusterable Pin3.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin3MouseClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin3MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin3MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin3MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Drag start for clusterable Pin3.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin3DragStartEvent = EventManager.RegisterRoutedEvent("ClusterablePin3DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin3DragEvent = EventManager.RegisterRoutedEvent("ClusterablePin3Drag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Ends the Pin3 identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin3DragEndEvent = EventManager.RegisterRoutedEvent("ClusterablePin3DragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #endregion

        #endregion

        #region Pin4

        /// <summary>
        /// Pin4 group, the last pin set. Counting all eight pin kinds at nineteen each gives 152
        /// identifiers, and 199 for the whole class with the icon and shape groups.
        /// </summary>
        public static readonly RoutedEvent Pin4MouseOverEvent = EventManager.RegisterRoutedEvent("Pin4MouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin4MouseLeaveEvent = EventManager.RegisterRoutedEvent("Pin4MouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Click for Pin4.
        /// </summary>
        public static readonly RoutedEvent Pin4MouseClickEvent = EventManager.RegisterRoutedEvent("Pin4MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin4MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("Pin4MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Start of the Pin4 drag trio.
        /// </summary>
        public static readonly RoutedEvent Pin4DragStartEvent = EventManager.RegisterRoutedEvent("Pin4DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin4DragEvent = EventManager.RegisterRoutedEvent("Pin4Drag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent Pin4DragEndEvent = EventManager.RegisterRoutedEvent("Pin4DragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #region ClusterablePin4

        /// <summary>
        /// Clusterable Pin4 identifiers.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin4ClusteringBeginEvent = EventManager.RegisterRoutedEvent("ClusterablePin4ClusteringBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin4ClusteringEndEvent = EventManager.RegisterRoutedEvent("ClusterablePin4ClusteringEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Cluster click for Pin4.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin4ClusterMouseClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin4ClusterMouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin4ClusterMouseOverEvent = EventManager.RegisterRoutedEvent("ClusterablePin4ClusterMouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin4ClusterMouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterablePin4ClusterMouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin4MouseOverEvent = EventManager.RegisterRoutedEvent("ClusterablePin4MouseOver", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin4MouseLeaveEvent = EventManager.RegisterRoutedEvent("ClusterablePin4MouseLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Per-item click for clusterable Pin4.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin4MouseClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin4MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin4MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("ClusterablePin4MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Drag start for clusterable Pin4.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin4DragStartEvent = EventManager.RegisterRoutedEvent("ClusterablePin4DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        public static readonly RoutedEvent ClusterablePin4DragEvent = EventManager.RegisterRoutedEvent("ClusterablePin4Drag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));
        /// <summary>
        /// Final identifier registered by this class. Adding another requires a name not yet used
        /// for this owner type, or static initialization fails.
        /// </summary>
        public static readonly RoutedEvent ClusterablePin4DragEndEvent = EventManager.RegisterRoutedEvent("ClusterablePin4DragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FeatureLayerCollection));

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Every event accessor forwards to this element, so it owns all subscriptions made through
        /// the collection. Being readonly, it is fixed once the constructor finishes, and it must
        /// be non-null before the first add or remove.
        /// </summary>
        private readonly Map map;
        /// <summary>
        /// Holds the collection's layers keyed by string. The reference is readonly but the
        /// contents are not. With Dictionary semantics, Add with an existing key throws
        /// ArgumentException, a null key throws ArgumentNullException, and the indexer setter
        /// replaces an existing entry.
        /// </summary>
        private readonly Dictionary<string, IFeatureLayer> featureLayers;
    }
}
