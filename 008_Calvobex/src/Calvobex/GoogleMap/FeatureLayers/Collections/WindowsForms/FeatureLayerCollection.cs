/*
 * Declares the private state of a sealed, partial layer collection: a long run of generic
 * EventHandler delegate fields and one name-keyed dictionary of IFeatureLayer objects. Because the
 * class is partial, every other part of it can read and assign these private fields, so the
 * delegates are the shared store through which those parts add, remove and raise handlers. The
 * fields come in fixed-shape groups. A feature group has seven slots: two pointer, one click, one
 * double click and three drag. A cluster group has five slots: two clustering, one cluster click
 * and two cluster pointer. A null field means no handler is attached to that slot.
 */
using Calvobex.GoogleMap.Exceptions;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// Collection of Google Map layer.
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Fields

        /// <summary>
        /// Template for every seven-field group below: two FeatureMouseEventArgs slots, one
        /// FeatureMouseClickEventArgs, one FeatureMouseDoubleClickEventArgs, then three
        /// FeatureDragEventArgs slots. Each field holds one multicast delegate. Using += builds a
        /// new combined delegate and stores it back, and using -= on the last handler leaves null
        /// again, so code that raises through any of these fields has to test for null or use
        /// ?.Invoke.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> iconMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> iconMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> iconMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> iconMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> dragStartHandler;
        private EventHandler<FeatureDragEventArgs> iconDragHandler;
        private EventHandler<FeatureDragEventArgs> iconDragEndHandler;
        /// <summary>
        /// Template for every five-field cluster group: two FeatureClusteringEventArgs slots, whose
        /// names here mark a begin and an end of clustering, then one
        /// FeatureClusterMouseClickEventArgs slot and two FeatureClusterMouseEventArgs slots. The
        /// cluster argument types differ from the single-feature ones, so a handler written for a
        /// lone feature's pointer event does not fit a cluster pointer slot.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusteringEndHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterMouseClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseOverHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseAtHandler;
        /// <summary>
        /// Six seven-field groups follow in a row, ending with the charPin group, before the next
        /// cluster group. Each field is its own storage: a handler attached to one slot is never
        /// reached by raising another, even one with the same argument type.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> clusterableIconMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> clusterableIconMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterableIconMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterableIconMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterableIconDragStartHandler;
        private EventHandler<FeatureDragEventArgs> clusterableIconDragHandler;
        private EventHandler<FeatureDragEventArgs> clusterableIconDragEndHandler;
        private EventHandler<FeatureMouseEventArgs> polylineMouseMoveHandler;
        private EventHandler<FeatureMouseEventArgs> polylineMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClick;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClick;
        private EventHandler<FeatureDragEventArgs> polylineDragStartHandler;
        private EventHandler<FeatureDragEventArgs> polylineDragHandler;
        private EventHandler<FeatureDragEventArgs> polylineDragEndHandler;
        /// <summary>
        /// These are plain delegate fields, not field-like events, so += and -= on them are
        /// ordinary read-modify-write steps with no locking, and two threads subscribing at once
        /// can lose one handler. Code that has to allow concurrent subscription must synchronize,
        /// for example with Interlocked.CompareExchange in a loop.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> featureMouseEnter;
        private EventHandler<FeatureMouseEventArgs> polygonMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseButtonClick;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseButtonDoubleClick;
        private EventHandler<FeatureDragEventArgs> polygonDragStartHandler;
        private EventHandler<FeatureDragEventArgs> polygonDragHandler;
        private EventHandler<FeatureDragEventArgs> featureDragEnd;
        /// <summary>
        /// Here the names spell out every slot: mouse move, leave, click, double click, drag start,
        /// drag and drag end. The three drag slots share one argument type, so only position and
        /// name separate them, and reordering them within a group changes nothing the compiler
        /// checks.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> circleMouseMoveHandler;
        private EventHandler<FeatureMouseEventArgs> circleMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> circleMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> circleMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> circleDragStartHandler;
        private EventHandler<FeatureDragEventArgs> circleDragHandler;
        private EventHandler<FeatureDragEventArgs> circleDragEndHandler;
        private EventHandler<FeatureMouseEventArgs> rectangleMouseMoveHandler;
        private EventHandler<FeatureMouseEventArgs> rectangleMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> rectangleMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> rectangleMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> rectangleDragStartHandler;
        private EventHandler<FeatureDragEventArgs> rectangleDragHandler;
        private EventHandler<FeatureDragEventArgs> rectangleDragEndHandler;
        /// <summary>
        /// When raising, read the field into a local first and test that local. A delegate is
        /// immutable, so the copy stays valid even if another thread clears or replaces the field
        /// between the check and the call.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> charPinMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> charPinMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> charPinMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> charPinMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> charPinDragStartHandler;
        private EventHandler<FeatureDragEventArgs> charPinDragHandler;
        private EventHandler<FeatureDragEventArgs> charPinDragEndHandler;
        /// <summary>
        /// The last two slots both hold FeatureClusterMouseEventArgs, and their names mark mouse
        /// over and then leave. Since the types match, the compiler cannot catch the two being used
        /// the wrong way round.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusterableCharPinClusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterableCharPinClusteringEndHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterableCharPinClusterMouseClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterableCharPinClusterMouseOverHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseLeaveHandler;
        /// <summary>
        /// From here to the end the layout settles into a repeating run of two seven-field feature
        /// groups and one five-field cluster group. It finishes with a lone feature group just
        /// before the dictionary.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> clusterableCharPinMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> clusterableCharPinMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterableCharPinMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterableCharPinMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterableCharPinDragStartHandler;
        private EventHandler<FeatureDragEventArgs> clusterableCharPinDragHandler;
        private EventHandler<FeatureDragEventArgs> clusterableCharPinDragEndHandler;
        /// <summary>
        /// Handlers in a combined delegate run one after another in the order they were added. If
        /// one throws, the rest of that list is skipped and the exception reaches the code that
        /// raised it.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> dotPinMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> dotPinMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> dotPinMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> dotPinMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> dotPinDragStartHandler;
        private EventHandler<FeatureDragEventArgs> dotPinDragHandler;
        private EventHandler<FeatureDragEventArgs> dotPinDragEndHandler;
        /// <summary>
        /// Removing a handler with -= drops its last matching occurrence, so a handler added twice
        /// runs twice until it is removed twice. Removing one that was never added leaves the field
        /// unchanged.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusterableDotPinClusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusteringDotReloadHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterableDotPinClusterMouseClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseDragHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseHoverHandler;
        /// <summary>
        /// A stored delegate keeps its target object reachable, including anything a lambda
        /// captured, for as long as the field holds it. Unsubscribing or clearing the field is what
        /// lets those objects be collected.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> clusterableDotPinMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> clusterableDotPinMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterableDotPinMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterableDotPinMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterableDotPinDragStartHandler;
        private EventHandler<FeatureDragEventArgs> dragHandler;
        private EventHandler<FeatureDragEventArgs> clusterableDotPinDragEndHandler;
        private EventHandler<FeatureMouseEventArgs> iconPinMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> iconPinMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> iconPinMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> iconPinMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> iconPinDragStartHandler;
        private EventHandler<FeatureDragEventArgs> iconPinDragHandler;
        private EventHandler<FeatureDragEventArgs> iconPinDragEndHandler;
        /// <summary>
        /// Both clustering slots carry FeatureClusteringEventArgs, so one method can be added to
        /// both the begin and the end slot. That method then gets no type-level hint of which one
        /// invoked it.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusterableIconPinClusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterableIconPinClusteringEndHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterableIconPinClusterMouseClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterableIconPinClusterMouseOverHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterableIconPinClusterMouseLeaveHandler;
        private EventHandler<FeatureMouseEventArgs> clusterableIconPinMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> clusterableIconPinMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterableIconPinMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterableIconPinMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterableIconPinDragStartHandler;
        private EventHandler<FeatureDragEventArgs> clusterableIconPinDragHandler;
        private EventHandler<FeatureDragEventArgs> dragEndHandler;
        private EventHandler<FeatureMouseEventArgs> textPinMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> textPinMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> textPinMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> textPinMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> textPinDragStartHandler;
        private EventHandler<FeatureDragEventArgs> textPinDragHandler;
        private EventHandler<FeatureDragEventArgs> textPinDragEndHandler;
        /// <summary>
        /// Every slot uses EventHandler&lt;T&gt;, so each handler receives the typed arguments plus
        /// a sender typed only as object. A handler must cast the sender before using it as
        /// anything more specific.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusterableTextPinClusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterableTextPinClusteringEndHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterableTextPinClusterMouseClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterableTextPinClusterMouseOverHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterableTextPinClusterMouseLeaveHandler;
        private EventHandler<FeatureMouseEventArgs> clusterableTextPinMouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> clusterableTextPinMouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterableTextPinMouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterableTextPinMouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterableTextPinDragStartHandler;
        private EventHandler<FeatureDragEventArgs> clusterableTextPinDragHandler;
        private EventHandler<FeatureDragEventArgs> clusterableTextPinDragEndHandler;
        private EventHandler<FeatureMouseEventArgs> pin1MouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> pin1MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> pin1MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> pin1MouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> pin1DragStartHandler;
        private EventHandler<FeatureDragEventArgs> pin1DragHandler;
        private EventHandler<FeatureDragEventArgs> pin1DragEndHandler;
        /// <summary>
        /// Because the class is partial, any of its parts can assign these private fields directly.
        /// Assigning with = replaces every handler already stored instead of adding one.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusterablePin1ClusteringBegin;
        private EventHandler<FeatureClusteringEventArgs> clusterablePin1ClusteringEnd;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterablePin1ClusterMouseClick;
        private EventHandler<FeatureClusterMouseEventArgs> clusterablePin1ClusterMouseOver;
        private EventHandler<FeatureClusterMouseEventArgs> clusterablePin1ClusterMouseLeaveDelegate;
        private EventHandler<FeatureMouseEventArgs> clusterablePin1MouseOverDelegate;
        private EventHandler<FeatureMouseEventArgs> clusterablePin1MouseLeaveDelegate;
        private EventHandler<FeatureMouseClickEventArgs> clusterablePin1MouseClickDelegate;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterablePin1MouseDoubleClickDelegate;
        private EventHandler<FeatureDragEventArgs> clusterablePin1DragStartHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin1DragHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin1DragEndHandler;
        private EventHandler<FeatureMouseEventArgs> pin2MouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> pin2MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> pin2MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> pin2MouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> pin2DragStartHandler;
        private EventHandler<FeatureDragEventArgs> pin2DragHandler;
        private EventHandler<FeatureDragEventArgs> pin2DragEndHandler;
        /// <summary>
        /// The class is sealed and the fields are private, so only code inside this class's own
        /// parts can reach them, and no derived type can add handlers to a slot.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusterablePin2ClusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterablePin2ClusteringEndHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterablePin2ClusterMouseClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterablePin2ClusterMouseOverHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterablePin2ClusterMouseLeaveHandler;
        private EventHandler<FeatureMouseEventArgs> clusterablePin2MouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> clusterablePin2MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterablePin2MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterablePin2MouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin2DragStartHandler;
        private EventHandler<FeatureDragEventArgs> PinDragHandler;
        private EventHandler<FeatureDragEventArgs> PinDragEndHandler;
        private EventHandler<FeatureMouseEventArgs> Pin3MouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> Pin3MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> Pin3MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> pin3MouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> pin3DragStartHandler;
        private EventHandler<FeatureDragEventArgs> pin3DragHandler;
        private EventHandler<FeatureDragEventArgs> pin3DragEndHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterablePin3ClusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterablePin3ClusteringEndHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterablePin3ClusterMouseClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseDown;
        private EventHandler<FeatureClusterMouseEventArgs> clusterablePin3ClusterMouseLeaveHandler;
        private EventHandler<FeatureMouseEventArgs> clusterablePin3MouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> clusterablePin3MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterablePin3MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterablePin3MouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin3DragStartHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin3DragHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin3DragEndHandler;
        private EventHandler<FeatureMouseEventArgs> pin4MouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> pin4MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> pin4MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> pin4MouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> pin4DragStartHandler;
        private EventHandler<FeatureDragEventArgs> pin4DragHandler;
        private EventHandler<FeatureDragEventArgs> pin4DragEndHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterablePin4ClusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterablePin4ClusteringEndHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseEnter;
        private EventHandler<FeatureClusterMouseEventArgs> clusterLeaveHandler;
        /// <summary>
        /// Final seven-field group. Unlike the pairs before it, it has no cluster group after it.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> clusterablePin4MouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> clusterablePin4MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterablePin4MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterablePin4MouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin4DragStartHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin4DragHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin4DragEndHandler;
        /// <summary>
        /// Layers keyed by name. The field is readonly, so the dictionary object is fixed once the
        /// constructor ends, though its entries can still change. Keys are unique and never null.
        /// Add with an existing name throws ArgumentException, while the indexer setter replaces
        /// the entry. A null key throws ArgumentNullException. Reading a missing name through the
        /// indexer throws KeyNotFoundException, whereas TryGetValue returns false. The dictionary
        /// is not synchronized, and changing it while enumerating throws InvalidOperationException.
        /// </summary>
        private readonly Dictionary<string, IFeatureLayer> featureLayersByName;
        
        #endregion
    }
}
