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
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler1;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler2;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler1;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler1;
        private EventHandler<FeatureDragEventArgs> dragStartHandler;
        private EventHandler<FeatureDragEventArgs> featureDragHandler2;
        private EventHandler<FeatureDragEventArgs> featureDragHandler3;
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
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler3;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler4;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler2;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler2;
        private EventHandler<FeatureDragEventArgs> featureDragHandler4;
        private EventHandler<FeatureDragEventArgs> featureDragHandler5;
        private EventHandler<FeatureDragEventArgs> featureDragHandler6;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler5;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler6;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClick;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClick;
        private EventHandler<FeatureDragEventArgs> featureDragHandler7;
        private EventHandler<FeatureDragEventArgs> featureDragHandler8;
        private EventHandler<FeatureDragEventArgs> featureDragHandler9;
        /// <summary>
        /// These are plain delegate fields, not field-like events, so += and -= on them are
        /// ordinary read-modify-write steps with no locking, and two threads subscribing at once
        /// can lose one handler. Code that has to allow concurrent subscription must synchronize,
        /// for example with Interlocked.CompareExchange in a loop.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> featureMouseEnter;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler8;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseButtonClick;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseButtonDoubleClick;
        private EventHandler<FeatureDragEventArgs> featureDragHandler10;
        private EventHandler<FeatureDragEventArgs> featureDragHandler11;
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
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler11;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler12;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler6;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler6;
        private EventHandler<FeatureDragEventArgs> featureDragHandler16;
        private EventHandler<FeatureDragEventArgs> featureDragHandler17;
        private EventHandler<FeatureDragEventArgs> featureDragHandler18;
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
        private EventHandler<FeatureClusteringEventArgs> clusteringBeginHandler2;
        private EventHandler<FeatureClusteringEventArgs> clusteringEndHandler2;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterMouseClickHandler2;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseOverHandler2;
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
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterMouseClickHandler3;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseDragHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseHoverHandler;
        /// <summary>
        /// A stored delegate keeps its target object reachable, including anything a lambda
        /// captured, for as long as the field holds it. Unsubscribing or clearing the field is what
        /// lets those objects be collected.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler19;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler20;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler10;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler10;
        private EventHandler<FeatureDragEventArgs> dragStartHandler2;
        private EventHandler<FeatureDragEventArgs> dragHandler;
        private EventHandler<FeatureDragEventArgs> clusterableDotPinDragEndHandler;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler21;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler22;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler11;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler11;
        private EventHandler<FeatureDragEventArgs> featureDragHandler31;
        private EventHandler<FeatureDragEventArgs> featureDragHandler32;
        private EventHandler<FeatureDragEventArgs> featureDragHandler33;
        /// <summary>
        /// Both clustering slots carry FeatureClusteringEventArgs, so one method can be added to
        /// both the begin and the end slot. That method then gets no type-level hint of which one
        /// invoked it.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusterableIconPinClusteringBeginHandler;
        private EventHandler<FeatureClusteringEventArgs> clusterableIconPinClusteringEndHandler;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterMouseClickHandler4;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseOverHandler3;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseLeaveHandler2;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler23;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler24;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler12;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler12;
        private EventHandler<FeatureDragEventArgs> dragStartHandler3;
        private EventHandler<FeatureDragEventArgs> dragHandler2;
        private EventHandler<FeatureDragEventArgs> dragEndHandler;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler25;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler26;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler13;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler13;
        private EventHandler<FeatureDragEventArgs> featureDragHandler37;
        private EventHandler<FeatureDragEventArgs> featureDragHandler38;
        private EventHandler<FeatureDragEventArgs> featureDragHandler39;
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
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler29;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler30;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler15;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler15;
        private EventHandler<FeatureDragEventArgs> dragStartHandler4;
        private EventHandler<FeatureDragEventArgs> dragHandler3;
        private EventHandler<FeatureDragEventArgs> featureDragHandler45;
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
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler33;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler34;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler17;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler17;
        private EventHandler<FeatureDragEventArgs> dragStartHandler5;
        private EventHandler<FeatureDragEventArgs> dragHandler4;
        private EventHandler<FeatureDragEventArgs> dragEndHandler2;
        /// <summary>
        /// The class is sealed and the fields are private, so only code inside this class's own
        /// parts can reach them, and no derived type can add handlers to a slot.
        /// </summary>
        private EventHandler<FeatureClusteringEventArgs> clusteringBeginHandler3;
        private EventHandler<FeatureClusteringEventArgs> clusteringEndHandler3;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterMouseClickHandler5;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseOverHandler4;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseLeaveHandler3;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler35;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler36;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler18;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler18;
        private EventHandler<FeatureDragEventArgs> dragStartHandler6;
        private EventHandler<FeatureDragEventArgs> PinDragHandler;
        private EventHandler<FeatureDragEventArgs> PinDragEndHandler;
        private EventHandler<FeatureMouseEventArgs> Pin3MouseOverHandler;
        private EventHandler<FeatureMouseEventArgs> Pin3MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> Pin3MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler19;
        private EventHandler<FeatureDragEventArgs> dragStartHandler7;
        private EventHandler<FeatureDragEventArgs> dragHandler5;
        private EventHandler<FeatureDragEventArgs> dragEndHandler3;
        private EventHandler<FeatureClusteringEventArgs> clusteringBeginHandler4;
        private EventHandler<FeatureClusteringEventArgs> clusteringEndHandler4;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterMouseClickHandler6;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseDown;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseLeaveHandler4;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler39;
        private EventHandler<FeatureMouseEventArgs> clusterablePin3MouseLeaveHandler;
        private EventHandler<FeatureMouseClickEventArgs> clusterablePin3MouseClickHandler;
        private EventHandler<FeatureMouseDoubleClickEventArgs> clusterablePin3MouseDoubleClickHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin3DragStartHandler;
        private EventHandler<FeatureDragEventArgs> clusterablePin3DragHandler;
        private EventHandler<FeatureDragEventArgs> dragEndHandler4;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler41;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler42;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler21;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler21;
        private EventHandler<FeatureDragEventArgs> dragStartHandler8;
        private EventHandler<FeatureDragEventArgs> dragHandler6;
        private EventHandler<FeatureDragEventArgs> dragEndHandler5;
        private EventHandler<FeatureClusteringEventArgs> clusteringBeginHandler5;
        private EventHandler<FeatureClusteringEventArgs> clusteringEndHandler5;
        private EventHandler<FeatureClusterMouseClickEventArgs> clusterClickHandler;
        private EventHandler<FeatureClusterMouseEventArgs> clusterMouseEnter;
        private EventHandler<FeatureClusterMouseEventArgs> clusterLeaveHandler;
        /// <summary>
        /// Final seven-field group. Unlike the pairs before it, it has no cluster group after it.
        /// </summary>
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler43;
        private EventHandler<FeatureMouseEventArgs> featureMouseHandler44;
        private EventHandler<FeatureMouseClickEventArgs> featureMouseClickHandler22;
        private EventHandler<FeatureMouseDoubleClickEventArgs> featureMouseDoubleClickHandler22;
        private EventHandler<FeatureDragEventArgs> dragStartHandler9;
        private EventHandler<FeatureDragEventArgs> dragHandler7;
        private EventHandler<FeatureDragEventArgs> featureDragHandler66;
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
