#pragma warning disable 1591

using System.Windows;
using Calvobex.GoogleMap.Maps.Wpf;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.Wpf
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {

        /// <summary>
        /// The CLR runs this body exactly once per application domain, on the first access to a
        /// static member of FeatureLayerCollection or the first instance created, and holds other
        /// threads until it finishes. C# allows a single static constructor per class across all
        /// its partial declarations, so further static setup must go here. If any
        /// RegisterRoutedEvent call throws, the type stays unusable for the life of the domain, and
        /// each later use raises TypeInitializationException wrapping the first error.
        /// </summary>
        static FeatureLayerCollection()
        {



            // Icon events come first: seven for a plain icon (over, leave, click, double click,
            // drag start, drag, drag end), then twelve for the clusterable icon. Bubble routing
            // offers each event first to handlers on the element it is raised on, then to each
            // ancestor in turn. A handler added on the Map therefore catches it whenever it is
            // raised inside the Map's element tree.
            IconMouseOverEvent = EventManager.RegisterRoutedEvent("xxdf228f-IconMouseOver", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Leave is registered as a separate RoutedEvent, not as a variant of over. WPF matches
            // handlers by RoutedEvent instance, so a handler attached only to IconMouseOverEvent
            // is never called for a leave, and hover tracking has to subscribe to both members.
            IconMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx39db3f-IconMouseLeave", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The string becomes RoutedEvent.Name, and RegisterRoutedEvent rejects a name already
            // registered for the same owner type with ArgumentException. Editing this text, or
            // copying a line and leaving its name unchanged, can therefore collide with another
            // Map event and fail the whole static constructor.
            IconMouseClickEvent = EventManager.RegisterRoutedEvent("xx0aea5d-IconMouseClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Double click has its own identity with no link to the click event above. Whether a
            // click event also arrives for the presses that make up a double click is decided
            // wherever these events are raised, not by this registration.
            IconMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx28a1c1-IconMouseDoubleClick",
                                                                         RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Dragging is split into start, drag and end, three unrelated RoutedEvent objects. A
            // listener that needs the whole gesture must attach to all three, since attaching to
            // one says nothing about the other two.
            IconDragStartEvent = EventManager.RegisterRoutedEvent("xxdcdc2d-IconDragStart", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // RoutedEventHandler takes (object sender, RoutedEventArgs e), so a handler here
            // receives no typed position or offset. Any extra data has to come from sender,
            // e.Source or e.OriginalSource, or from casting e to a derived argument type if the
            // raiser passes one.
            IconDragEvent = EventManager.RegisterRoutedEvent("xx0a1e12-IconDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Drag end is the only signal in the trio that the gesture is over. Any state a
            // listener sets up on drag start can only be torn down on this event, because nothing
            // in these registrations pairs the three.
            IconDragEndEvent = EventManager.RegisterRoutedEvent("xxebc5d9-IconDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The clusterable icon set starts with a clustering begin and end pair. Then come
            // three events for a cluster as a whole (click, over, leave), then the same seven item
            // events as a plain icon under their own names, twelve in all. Begin and end are
            // independent registrations, so WPF enforces no ordering or pairing between them.
            ClusterableIconClusteringBeginEvent = EventManager.RegisterRoutedEvent("xx006348-ClusterableIconClusteringBegin",
                                                                                   RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // A handler on a common ancestor can watch both clustering events, since they share
            // owner, strategy and handler type. One method can even serve both and tell them apart
            // by comparing e.RoutedEvent with each static member.
            ClusterableIconClusteringEndEvent = EventManager.RegisterRoutedEvent("xx7fe6b8-ClusterableIconClusteringEnd",
                                                                                 RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Cluster mouse events are distinct from the item mouse events registered a few lines
            // below. A click on a cluster and a click on a single clusterable icon reach different
            // handler lists, even though both bubble the same way.
            ClusterableIconClusterMouseClickEvent = EventManager.RegisterRoutedEvent("xx7bee18-ClusterableIconClusterMouseClick",
                                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconClusterMouseOverEvent = EventManager.RegisterRoutedEvent("xxa41801-ClusterableIconClusterMouseOver",
                                                                                    RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xx85ff1b-ClusterableIconClusterMouseLeave", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            // These item events mirror IconMouseOverEvent and its siblings but are separate
            // objects. A handler for the plain icon event is not called for clusterable icons, and
            // the reverse, so code that wants both kinds attaches to each member.
            ClusterableIconMouseOverEvent = EventManager.RegisterRoutedEvent("xx6d804b-ClusterableIconMouseOver",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx058dec-ClusterableIconMouseLeave",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconMouseClickEvent = EventManager.RegisterRoutedEvent("xx069cf8-ClusterableIconMouseClick",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx20014d-ClusterableIconMouseDoubleClick",
                                                                                    RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconDragStartEvent = EventManager.RegisterRoutedEvent("xxbec975-ClusterableIconDragStart",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconDragEvent = EventManager.RegisterRoutedEvent("xx9fbd92-ClusterableIconDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // This ends the icon events. Registration order inside the constructor has no effect
            // on routing or on handler order. It matters only if a call throws, since the
            // registrations after it never run and their members keep their default value.
            ClusterableIconDragEndEvent = EventManager.RegisterRoutedEvent("xx60de24-ClusterableIconDragEnd",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));



            // Icon pins repeat the icon layout exactly: seven plain events, then twelve
            // clusterable ones in the same order. Each name includes IconPin, so none of them
            // clash with the Icon names above even where the rest of the text matches.
            IconPinMouseOverEvent = EventManager.RegisterRoutedEvent("xx6d8bfb-IconPinMouseOver",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            IconPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx136c40-IconPinMouseLeave",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Map, not FeatureLayerCollection, is the owner, although the member holding the event
            // lives on this class. RoutedEvent.OwnerType therefore reports Map, and
            // EventManager.GetRoutedEventsForOwner(typeof(Map)) lists this event together with
            // Map's other events.
            IconPinMouseClickEvent = EventManager.RegisterRoutedEvent("xx094cc8-IconPinMouseClick",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            IconPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx329257-IconPinMouseDoubleClick",
                                                                            RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Because the member is static, every Map and every FeatureLayerCollection in the
            // domain uses this one RoutedEvent instance. Which handlers run is decided only by the
            // element tree the event travels through.
            IconPinDragStartEvent = EventManager.RegisterRoutedEvent("xx679456-IconPinDragStart",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            IconPinDragEvent = EventManager.RegisterRoutedEvent("xx5cdec1-IconPinDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            IconPinDragEndEvent = EventManager.RegisterRoutedEvent("xx4ce4a9-IconPinDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Each RegisterRoutedEvent call adds a permanent entry to WPF's global routed event
            // table, and there is no way to unregister one. The single run of the static
            // constructor is what keeps each event registered exactly once.
            ClusterableIconPinClusteringBeginEvent =
                EventManager.RegisterRoutedEvent("xxa45ba3-ClusterableIconPinClusteringBegin", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableIconPinClusteringEndEvent =
                EventManager.RegisterRoutedEvent("xx2547ce-ClusterableIconPinClusteringEnd", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableIconPinClusterMouseClickEvent =
                EventManager.RegisterRoutedEvent("xx928f59-ClusterableIconPinClusterMouseClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableIconPinClusterMouseOverEvent =
                EventManager.RegisterRoutedEvent("xx87af9f-ClusterableIconPinClusterMouseOver", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableIconPinClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xx59677f-ClusterableIconPinClusterMouseLeave",
                    RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            // During bubbling, sender is the element whose handler list is currently running and
            // changes at each step up. e.OriginalSource stays the element the event was raised on,
            // so a handler attached high in the tree reads it to reach the raising element.
            ClusterableIconPinMouseOverEvent = EventManager.RegisterRoutedEvent("xx3f7b8d-ClusterableIconPinMouseOver",
                                                                                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("xxac85c1-ClusterableIconPinMouseLeave",
                                                                                 RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // On any single element, class handlers registered through
            // EventManager.RegisterClassHandler run before instance handlers added with
            // AddHandler. Instance handlers then run in the order they were added.
            ClusterableIconPinMouseClickEvent = EventManager.RegisterRoutedEvent("xx267102-ClusterableIconPinMouseClick",
                                                                                 RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconPinMouseDoubleClickEvent =
                EventManager.RegisterRoutedEvent("xx107c31-ClusterableIconPinMouseDoubleClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableIconPinDragStartEvent = EventManager.RegisterRoutedEvent("xxd50c92-ClusterableIconPinDragStart",
                                                                                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableIconPinDragEvent = EventManager.RegisterRoutedEvent("xx56ed34-ClusterableIconPinDrag",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // A handler that sets e.Handled to true here stops the remaining handlers, on the same
            // element and further up, from running. The exception is handlers added through
            // AddHandler with handledEventsToo set to true.
            ClusterableIconPinDragEndEvent = EventManager.RegisterRoutedEvent("xx150363-ClusterableIconPinDragEnd",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));


            // Dot pins get seven plain events, then twelve clusterable ones. Apart from names and
            // members, the block matches the icon pin block: strategy, handler type and owner are
            // identical, so dot pin and icon pin events travel the same way through the tree.
            DotPinMouseOverEvent = EventManager.RegisterRoutedEvent("xxc3c15f-DotPinMouseOver",
                                                                    RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            DotPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("xxb3657f-DotPinMouseLeave",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The text before the hyphen varies from one registration to the next in this file.
            // Uniqueness is checked on the whole string, so the part after the hyphen could repeat
            // elsewhere under Map without a clash, provided the full name differs.
            DotPinMouseClickEvent = EventManager.RegisterRoutedEvent("xx715e56-DotPinMouseClick",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            DotPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xxa142e0-DotPinMouseDoubleClick",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // No tunnelling Preview counterpart is registered for this or any other event here, so
            // ancestors cannot act before the source element. With Bubble they only see each event
            // after the handlers on the raising element have run.
            DotPinDragStartEvent = EventManager.RegisterRoutedEvent("xx2097ba-DotPinDragStart",
                                                                    RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            DotPinDragEvent = EventManager.RegisterRoutedEvent("xx6ffc6b-DotPinDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            DotPinDragEndEvent = EventManager.RegisterRoutedEvent("xxdb2ce4-DotPinDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));

            // typeof(RoutedEventHandler) becomes RoutedEvent.HandlerType, and AddHandler checks
            // each handler delegate against it. Attaching a delegate of another type fails with
            // ArgumentException rather than being called with a converted argument.
            ClusterableDotPinClusteringBeginEvent =
                EventManager.RegisterRoutedEvent("xx99b524-ClusterableDotPinClusteringBegin", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableDotPinClusteringEndEvent =
                EventManager.RegisterRoutedEvent("xxa161f1-ClusterableDotPinClusteringEnd", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableDotPinClusterMouseClickEvent =
                EventManager.RegisterRoutedEvent("xxaff569-ClusterableDotPinClusterMouseClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableDotPinClusterMouseOverEvent =
                EventManager.RegisterRoutedEvent("xx70ff88-ClusterableDotPinClusterMouseOver", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableDotPinClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xx4d73e0-ClusterableDotPinClusterMouseLeave", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            // Over and leave for a single clusterable dot pin are registered here, separately from
            // ClusterableDotPinClusterMouseOverEvent and ClusterableDotPinClusterMouseLeaveEvent
            // above. Hover logic that must cover both a lone pin and the cluster holding it
            // subscribes to both pairs.
            ClusterableDotPinMouseOverEvent = EventManager.RegisterRoutedEvent("xx9f5f4d-ClusterableDotPinMouseOver",
                                                                               RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableDotPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx9df0a7-ClusterableDotPinMouseLeave",
                                                                                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableDotPinMouseClickEvent = EventManager.RegisterRoutedEvent("xxfd929e-ClusterableDotPinMouseClick",
                                                                                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableDotPinMouseDoubleClickEvent =
                EventManager.RegisterRoutedEvent("xx90c5eb-ClusterableDotPinMouseDoubleClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            // This starts the clusterable dot pin drag trio. A raise on one of these members
            // reaches only handlers attached to that member and none of the plain DotPin drag
            // handlers.
            ClusterableDotPinDragStartEvent = EventManager.RegisterRoutedEvent("xx8ac737-ClusterableDotPinDragStart",
                                                                               RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableDotPinDragEvent = EventManager.RegisterRoutedEvent("xx1b1f69-ClusterableDotPinDrag",
                                                                          RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableDotPinDragEndEvent = EventManager.RegisterRoutedEvent("xxaadb22-ClusterableDotPinDragEnd",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));


            // CharPin
            CharPinMouseOverEvent = EventManager.RegisterRoutedEvent("xx3a0a82-CharPinMouseOver",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Char pin hover is a MouseOver and MouseLeave pair, as in the pin families above.
            // Unlike the shape groups further down, no MouseMove event is registered for any pin.
            CharPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx1eed75-CharPinMouseLeave",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CharPinMouseClickEvent = EventManager.RegisterRoutedEvent("xxbf81bb-CharPinMouseClick",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CharPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xxb3ac0d-CharPinMouseDoubleClick",
                                                                            RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CharPinDragStartEvent = EventManager.RegisterRoutedEvent("xxaa86d3-CharPinDragStart",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CharPinDragEvent = EventManager.RegisterRoutedEvent("xx09d43a-CharPinDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CharPinDragEndEvent = EventManager.RegisterRoutedEvent("xx66a75a-CharPinDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Clusterable char pins add the clustering pair first. Clustering begin and end bubble
            // like the mouse events, so an ancestor handler can learn about char pin clustering
            // without being attached to any individual pin.
            ClusterableCharPinClusteringBeginEvent =
                EventManager.RegisterRoutedEvent("xx640710-ClusterableCharPinClusteringBegin", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableCharPinClusteringEndEvent =
                EventManager.RegisterRoutedEvent("xx4bb7a4-ClusterableCharPinClusteringEnd", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableCharPinClusterMouseClickEvent =
                EventManager.RegisterRoutedEvent("xxb9ec9f-ClusterableCharPinClusterMouseClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableCharPinClusterMouseOverEvent =
                EventManager.RegisterRoutedEvent("xx28d566-ClusterableCharPinClusterMouseOver", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableCharPinClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xx2c6c5b-ClusterableCharPinClusterMouseLeave", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableCharPinMouseOverEvent = EventManager.RegisterRoutedEvent("xx6a6815-ClusterableCharPinMouseOver",
                                                                                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableCharPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("xxf608ca-ClusterableCharPinMouseLeave",
                                                                                 RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // This is the click for one clusterable char pin, as opposed to
            // ClusterableCharPinClusterMouseClickEvent for a cluster of them. The two are told
            // apart only by which member a handler was attached to, or by comparing e.RoutedEvent.
            ClusterableCharPinMouseClickEvent = EventManager.RegisterRoutedEvent("xx700c50-ClusterableCharPinMouseClick",
                                                                                 RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableCharPinMouseDoubleClickEvent =
                EventManager.RegisterRoutedEvent("xx2b0b49-ClusterableCharPinMouseDoubleClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableCharPinDragStartEvent = EventManager.RegisterRoutedEvent("xx05093a-ClusterableCharPinDragStart",
                                                                                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableCharPinDragEvent = EventManager.RegisterRoutedEvent("xx19bb57-ClusterableCharPinDrag",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableCharPinDragEndEvent = EventManager.RegisterRoutedEvent("xx67a6cf-ClusterableCharPinDragEnd",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));



            // Text pins follow with the same seven plain then twelve clusterable events. The blank
            // line before TextPinDragEvent is only layout and changes neither the block's order
            // nor its content.
            TextPinMouseOverEvent = EventManager.RegisterRoutedEvent("xxac8320-TextPinMouseOver",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            TextPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx0f35b0-TextPinMouseLeave",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            TextPinMouseClickEvent = EventManager.RegisterRoutedEvent("xx12b465-TextPinMouseClick",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            TextPinMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx03295d-TextPinMouseDoubleClick",
                                                                            RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            TextPinDragStartEvent = EventManager.RegisterRoutedEvent("xx9a8464-TextPinDragStart",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));

            TextPinDragEvent = EventManager.RegisterRoutedEvent("xx37fd13-TextPinDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            TextPinDragEndEvent = EventManager.RegisterRoutedEvent("xx87ffda-TextPinDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Clusterable text pin events begin here. As in every family, the clustering pair is
            // listed ahead of the cluster mouse events, but that listing order says nothing about
            // the order in which the events are raised.
            ClusterableTextPinClusteringBeginEvent =
                EventManager.RegisterRoutedEvent("xxc9e76e-ClusterableTextPinClusteringBegin", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableTextPinClusteringEndEvent =
                EventManager.RegisterRoutedEvent("xx8e80e0-ClusterableTextPinClusteringEnd", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableTextPinClusterMouseClickEvent =
                EventManager.RegisterRoutedEvent("xx8051bc-ClusterableTextPinClusterMouseClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableTextPinClusterMouseOverEvent =
                EventManager.RegisterRoutedEvent("xx3521ba-ClusterableTextPinClusterMouseOver", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableTextPinClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xxdc3de3-ClusterableTextPinClusterMouseLeave", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableTextPinMouseOverEvent = EventManager.RegisterRoutedEvent("xxc226bd-ClusterableTextPinMouseOver",
                                                                                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableTextPinMouseLeaveEvent = EventManager.RegisterRoutedEvent("xxbf8d94-ClusterableTextPinMouseLeave",
                                                                                 RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableTextPinMouseClickEvent = EventManager.RegisterRoutedEvent("xxbc1218-ClusterableTextPinMouseClick",
                                                                                 RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Double click for a clusterable text pin is kept apart from
            // TextPinMouseDoubleClickEvent. A handler must be attached to the member that matches
            // the kind of pin it expects.
            ClusterableTextPinMouseDoubleClickEvent =
                EventManager.RegisterRoutedEvent("xxc551cd-ClusterableTextPinMouseDoubleClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterableTextPinDragStartEvent = EventManager.RegisterRoutedEvent("xx5d06d3-ClusterableTextPinDragStart",
                                                                                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableTextPinDragEvent = EventManager.RegisterRoutedEvent("xx37a8f1-ClusterableTextPinDrag",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterableTextPinDragEndEvent = EventManager.RegisterRoutedEvent("xx46026a-ClusterableTextPinDragEnd",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));


            // Pin1Pin
            Pin1MouseOverEvent = EventManager.RegisterRoutedEvent("xxa71c49-Pin1MouseOver", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The numbered families Pin1 to Pin4 use names such as Pin1MouseLeave, with no further
            // Pin suffix. They still carry the same seven plain and twelve clusterable events as
            // the named pin families.
            Pin1MouseLeaveEvent = EventManager.RegisterRoutedEvent("xx5dba5a-Pin1MouseLeave", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin1MouseClickEvent = EventManager.RegisterRoutedEvent("xxaa726c-Pin1MouseClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin1MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx29ddcd-Pin1MouseDoubleClick",
                                                                         RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin1DragStartEvent = EventManager.RegisterRoutedEvent("xx0891a7-Pin1DragStart", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin1DragEvent = EventManager.RegisterRoutedEvent("xx2c2f74-Pin1Drag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin1DragEndEvent = EventManager.RegisterRoutedEvent("xxdab927-Pin1DragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Clusterable Pin1 events start here. Together with the seven above, this makes
            // nineteen Pin1 members, matching each other pin family one for one.
            ClusterablePin1ClusteringBeginEvent =
                EventManager.RegisterRoutedEvent("xxaab9e5-ClusterablePin1ClusteringBegin", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin1ClusteringEndEvent =
                EventManager.RegisterRoutedEvent("xx5a018f-ClusterablePin1ClusteringEnd", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin1ClusterMouseClickEvent =
                EventManager.RegisterRoutedEvent("xx94d4d6-ClusterablePin1ClusterMouseClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin1ClusterMouseOverEvent =
                EventManager.RegisterRoutedEvent("xx4a37e2-ClusterablePin1ClusterMouseOver", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin1ClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xx00b13d-ClusterablePin1ClusterMouseLeave", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin1MouseOverEvent = EventManager.RegisterRoutedEvent("xx5ae9f4-ClusterablePin1MouseOver",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin1MouseLeaveEvent = EventManager.RegisterRoutedEvent("xxf4a1a1-ClusterablePin1MouseLeave",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin1MouseClickEvent = EventManager.RegisterRoutedEvent("xxffd769-ClusterablePin1MouseClick",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin1MouseDoubleClickEvent =
                EventManager.RegisterRoutedEvent("xx4fb18d-ClusterablePin1MouseDoubleClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin1DragStartEvent = EventManager.RegisterRoutedEvent("xx14f617-ClusterablePin1DragStart",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin1DragEvent = EventManager.RegisterRoutedEvent("xx730f29-ClusterablePin1Drag",
                                                                        RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin1DragEndEvent = EventManager.RegisterRoutedEvent("xx361b50-ClusterablePin1DragEnd",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));


            // Pin2Pin
            Pin2MouseOverEvent = EventManager.RegisterRoutedEvent("xx83db93-Pin2MouseOver", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Pin2 repeats Pin1 with only the digit changed in each member and name. The name text
            // keeps these entries distinct from Pin1's, which matters because both families
            // register to the same Map owner.
            Pin2MouseLeaveEvent = EventManager.RegisterRoutedEvent("xxa35bd8-Pin2MouseLeave", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin2MouseClickEvent = EventManager.RegisterRoutedEvent("xxc04282-Pin2MouseClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin2MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx41e7fb-Pin2MouseDoubleClick",
                                                                         RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin2DragStartEvent = EventManager.RegisterRoutedEvent("xx7f3b0d-Pin2DragStart", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin2DragEvent = EventManager.RegisterRoutedEvent("xx6e25a9-Pin2Drag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin2DragEndEvent = EventManager.RegisterRoutedEvent("xxa539c0-Pin2DragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // This is the clusterable Pin2 set. Reusing a Pin1 name string here would make
            // RegisterRoutedEvent throw during type initialization rather than produce two events
            // with the same name.
            ClusterablePin2ClusteringBeginEvent =
                EventManager.RegisterRoutedEvent("xxb80280-ClusterablePin2ClusteringBegin", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin2ClusteringEndEvent =
                EventManager.RegisterRoutedEvent("xxb6787f-ClusterablePin2ClusteringEnd", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin2ClusterMouseClickEvent =
                EventManager.RegisterRoutedEvent("xxa6d7d3-ClusterablePin2ClusterMouseClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin2ClusterMouseOverEvent =
                EventManager.RegisterRoutedEvent("xx6b3f99-ClusterablePin2ClusterMouseOver", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin2ClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xxcfcc47-ClusterablePin2ClusterMouseLeave", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin2MouseOverEvent = EventManager.RegisterRoutedEvent("xx7de411-ClusterablePin2MouseOver",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin2MouseLeaveEvent = EventManager.RegisterRoutedEvent("xx5b670d-ClusterablePin2MouseLeave",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin2MouseClickEvent = EventManager.RegisterRoutedEvent("xxb395fb-ClusterablePin2MouseClick",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin2MouseDoubleClickEvent =
                EventManager.RegisterRoutedEvent("xx1bf1b3-ClusterablePin2MouseDoubleClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin2DragStartEvent = EventManager.RegisterRoutedEvent("xxacc77e-ClusterablePin2DragStart",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin2DragEvent = EventManager.RegisterRoutedEvent("xx73b8b6-ClusterablePin2Drag",
                                                                        RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin2DragEndEvent = EventManager.RegisterRoutedEvent("xxe54400-ClusterablePin2DragEnd",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));



            // Pin3Pin
            Pin3MouseOverEvent = EventManager.RegisterRoutedEvent("xx6ccce4-Pin3MouseOver", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Pin3 is the third numbered family, and its events are laid out like Pin1 and Pin2.
            // The leave, click and double click lines here correspond one to one with those
            // blocks.
            Pin3MouseLeaveEvent = EventManager.RegisterRoutedEvent("xx1a2caa-Pin3MouseLeave", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin3MouseClickEvent = EventManager.RegisterRoutedEvent("xx0c3d02-Pin3MouseClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin3MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx4875f9-Pin3MouseDoubleClick",
                                                                         RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin3DragStartEvent = EventManager.RegisterRoutedEvent("xxae567f-Pin3DragStart", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin3DragEvent = EventManager.RegisterRoutedEvent("xxbc18bf-Pin3Drag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin3DragEndEvent = EventManager.RegisterRoutedEvent("xx09164f-Pin3DragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Clusterable Pin3 events differ from the other clusterable families only in name text
            // and in the member assigned.
            ClusterablePin3ClusteringBeginEvent =
                EventManager.RegisterRoutedEvent("xx89b167-ClusterablePin3ClusteringBegin", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin3ClusteringEndEvent =
                EventManager.RegisterRoutedEvent("xx7ba918-ClusterablePin3ClusteringEnd", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin3ClusterMouseClickEvent =
                EventManager.RegisterRoutedEvent("xx3db1f8-ClusterablePin3ClusterMouseClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin3ClusterMouseOverEvent =
                EventManager.RegisterRoutedEvent("xx96b22b-ClusterablePin3ClusterMouseOver", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin3ClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xx957672-ClusterablePin3ClusterMouseLeave", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin3MouseOverEvent = EventManager.RegisterRoutedEvent("xx4e70ac-ClusterablePin3MouseOver",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin3MouseLeaveEvent = EventManager.RegisterRoutedEvent("xx63243b-ClusterablePin3MouseLeave",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin3MouseClickEvent = EventManager.RegisterRoutedEvent("xx82fd6c-ClusterablePin3MouseClick",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin3MouseDoubleClickEvent =
                EventManager.RegisterRoutedEvent("xxf7466c-ClusterablePin3MouseDoubleClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin3DragStartEvent = EventManager.RegisterRoutedEvent("xx085c45-ClusterablePin3DragStart",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin3DragEvent = EventManager.RegisterRoutedEvent("xxd5dc7d-ClusterablePin3Drag",
                                                                        RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin3DragEndEvent = EventManager.RegisterRoutedEvent("xxb2c859-ClusterablePin3DragEnd",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));



            // Pin4Pin
            Pin4MouseOverEvent = EventManager.RegisterRoutedEvent("xxfdf0cc-Pin4MouseOver", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Pin4 is the last pin family. After its clusterable set only shape events remain, and
            // none of those have clusterable variants.
            Pin4MouseLeaveEvent = EventManager.RegisterRoutedEvent("xx694bee-Pin4MouseLeave", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin4MouseClickEvent = EventManager.RegisterRoutedEvent("xx4274d8-Pin4MouseClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin4MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx797bf7-Pin4MouseDoubleClick",
                                                                         RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin4DragStartEvent = EventManager.RegisterRoutedEvent("xxf23443-Pin4DragStart", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin4DragEvent = EventManager.RegisterRoutedEvent("xxfe4c15-Pin4Drag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            Pin4DragEndEvent = EventManager.RegisterRoutedEvent("xx4a9cfc-Pin4DragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The clusterable Pin4 set has twelve events in the same order as every other
            // clusterable family.
            ClusterablePin4ClusteringBeginEvent =
                EventManager.RegisterRoutedEvent("xx461cb6-ClusterablePin4ClusteringBegin", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin4ClusteringEndEvent =
                EventManager.RegisterRoutedEvent("xx7b58e1-ClusterablePin4ClusteringEnd", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin4ClusterMouseClickEvent =
                EventManager.RegisterRoutedEvent("xx917430-ClusterablePin4ClusterMouseClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin4ClusterMouseOverEvent =
                EventManager.RegisterRoutedEvent("xx2c3f95-ClusterablePin4ClusterMouseOver", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin4ClusterMouseLeaveEvent =
                EventManager.RegisterRoutedEvent("xx00395b-ClusterablePin4ClusterMouseLeave", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin4MouseOverEvent = EventManager.RegisterRoutedEvent("xxb1a597-ClusterablePin4MouseOver",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin4MouseLeaveEvent = EventManager.RegisterRoutedEvent("xxf5013e-ClusterablePin4MouseLeave",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin4MouseClickEvent = EventManager.RegisterRoutedEvent("xx00afb9-ClusterablePin4MouseClick",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin4MouseDoubleClickEvent =
                EventManager.RegisterRoutedEvent("xxa08b3f-ClusterablePin4MouseDoubleClick", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(Map));
            ClusterablePin4DragStartEvent = EventManager.RegisterRoutedEvent("xx589ae2-ClusterablePin4DragStart",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            ClusterablePin4DragEvent = EventManager.RegisterRoutedEvent("xx52d03a-ClusterablePin4Drag",
                                                                        RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // This is the last pin-related registration in the constructor. The four shape groups
            // below each register seven events and no clustering events at all.
            ClusterablePin4DragEndEvent = EventManager.RegisterRoutedEvent("xx7b0d7e-ClusterablePin4DragEnd",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));

            // Polyline
            PolylineMouseMoveEvent = EventManager.RegisterRoutedEvent("xxeddb6b-PolylineMouseMove",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The polyline group, opened by PolylineMouseMoveEvent just above, uses MouseMove
            // where pins use MouseOver. Hover code written against a pin's MouseOver member has to
            // use the MouseMove member for shapes, since no PolylineMouseOverEvent is assigned in
            // this file. Leave remains the matching exit event.
            PolylineMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx95b317-PolylineMouseLeave",
                                                                       RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            PolylineMouseClickEvent = EventManager.RegisterRoutedEvent("xx3b9f80-PolylineMouseClick",
                                                                       RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Polyline double click is distinct from polyline click, as it is for pins. A double
            // click handler on the map sees only this member.
            PolylineMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xxfd4548-PolylineMouseDoubleClick",
                                                                             RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // Polylines get the full start, drag and end trio, registered exactly like the pin
            // drag events. A shape drag therefore bubbles to the same ancestors a pin drag would
            // when raised from the same place in the tree.
            PolylineDragStartEvent = EventManager.RegisterRoutedEvent("xx7e5644-PolylineDragStart",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            PolylineDragEvent = EventManager.RegisterRoutedEvent("xx9c69d9-PolylineDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            PolylineDragEndEvent = EventManager.RegisterRoutedEvent("xx42df14-PolylineDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));

            // Polygon
            PolygonMouseMoveEvent = EventManager.RegisterRoutedEvent("xx13ed1b-PolygonMouseMove",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The polygon group has the same seven events as polylines, with MouseMove in place of
            // MouseOver. Its names contain Polygon, which keeps them apart from the Polyline names
            // even though the rest of the text matches.
            PolygonMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx98291e-PolygonMouseLeave",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            PolygonMouseClickEvent = EventManager.RegisterRoutedEvent("xxeea6dd-PolygonMouseClick",
                                                                      RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            PolygonMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xx983b9a-PolygonMouseDoubleClick",
                                                                            RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            PolygonDragStartEvent = EventManager.RegisterRoutedEvent("xx3877e7-PolygonDragStart",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            PolygonDragEvent = EventManager.RegisterRoutedEvent("xxa46223-PolygonDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            PolygonDragEndEvent = EventManager.RegisterRoutedEvent("xxe7abd7-PolygonDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));

            // Circle
            CircleMouseMoveEvent = EventManager.RegisterRoutedEvent("xx4b771e-CircleMouseMove", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The circle group again has seven events with MouseMove first. Like the other shapes
            // it has no clusterable counterpart, so circles have no clustering begin or end event.
            CircleMouseLeaveEvent = EventManager.RegisterRoutedEvent("xxee130f-CircleMouseLeave",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CircleMouseClickEvent = EventManager.RegisterRoutedEvent("xx8c722d-CircleMouseClick",
                                                                     RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CircleMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xxc0dc81-CircleMouseDoubleClick",
                                                                           RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CircleDragStartEvent = EventManager.RegisterRoutedEvent("xxa90b6c-CircleDragStart",
                                                                    RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CircleDragEvent = EventManager.RegisterRoutedEvent("xx2bb2ce-CircleDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            CircleDragEndEvent = EventManager.RegisterRoutedEvent("xxd5ae39-CircleDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));

            // Rectangle
            RectangleMouseMoveEvent = EventManager.RegisterRoutedEvent("xx3a7ee6-RectangleMouseMove",
                                                                       RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // The rectangle group closes the constructor and is laid out like the other three
            // shapes.
            RectangleMouseLeaveEvent = EventManager.RegisterRoutedEvent("xx7d86f6-RectangleMouseLeave",
                                                                        RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            RectangleMouseClickEvent = EventManager.RegisterRoutedEvent("xxb8c220-RectangleMouseClick",
                                                                        RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            RectangleMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("xxd43502-RectangleMouseDoubleClick",
                                                                              RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            RectangleDragStartEvent = EventManager.RegisterRoutedEvent("xx953dd3-RectangleDragStart",
                                                                       RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            RectangleDragEvent = EventManager.RegisterRoutedEvent("xx3c7134-RectangleDrag", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
            // This is the last registration. A new event needs its own RegisterRoutedEvent call in
            // this body, because a RoutedEvent member left unassigned keeps its default null, and
            // passing null to AddHandler throws ArgumentNullException.
            RectangleDragEndEvent = EventManager.RegisterRoutedEvent("xx3f9228-RectangleDragEnd", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Map));
        }
    }
}
