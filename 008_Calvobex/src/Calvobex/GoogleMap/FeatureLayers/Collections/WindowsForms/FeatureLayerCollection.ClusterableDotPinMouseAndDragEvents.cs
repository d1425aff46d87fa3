/*
 * Five events for clusterable dot pins: mouse leave, click, double-click, drag start and drag.
 * Each keeps its subscribers in its own delegate field, and its add and remove accessors update
 * that field without a lock. Each accessor builds a new combined or reduced delegate from a
 * snapshot of the field. It writes the new delegate back only if no other thread changed the field
 * in the meantime, and otherwise retries. The five events share no state.
 */
using System;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// Feature layer collection for WindowsForms
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Mouse-leave subscribers live in clusterableDotPinMouseLeaveHandler, which is null while nobody is
        /// subscribed.
        /// </summary>
        public event EventHandler<Events.WindowsFoms.FeatureMouseEventArgs>
            ClusterableDotPinMouseLeave
        {
            add
            {
                // Take a snapshot of the field. Each pass of the loop builds a new delegate from
                // this snapshot; the field itself is never changed in place.
                EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> current = clusterableDotPinMouseLeaveHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine returns a new delegate and leaves previous as it was. If
                    // previous is null the result is value itself, and if value is null the result
                    // is previous.
                    var combined = (EventHandler<Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange stores combined only if the field still holds previous, and
                    // it always returns what the field held before the call. For example, the
                    // field holds H1 and two threads add H2 and H3 at once. A swaps in H1+H2, so
                    // B's call finds H1+H2, writes nothing and returns it. B then loops and
                    // combines H1+H2 with H3, so neither handler is lost.
                    current = Interlocked.CompareExchange(ref clusterableDotPinMouseLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Removal uses the same compare-and-swap loop, so it cannot overwrite a concurrent
            // add.
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> current = clusterableDotPinMouseLeaveHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value. If value is not
                    // subscribed, it returns previous unchanged, so the swap succeeds on the first
                    // pass and nothing changes. Removing the only handler leaves the field null.
                    var reduced = (EventHandler<Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableDotPinMouseLeaveHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click subscribers live in clusterableDotPinMouseClickHandler and are updated with the same
        /// lock-free loop as mouse leave.
        /// </summary>
        public event EventHandler<Events.WindowsFoms.FeatureMouseClickEventArgs>
            ClusterableDotPinMouseClick
        {
            add
            {
                EventHandler<Events.WindowsFoms.FeatureMouseClickEventArgs> current = clusterableDotPinMouseClickHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<Events.WindowsFoms.FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    // The loop repeats until this swap sees the same delegate it combined from.
                    current = Interlocked.CompareExchange(ref clusterableDotPinMouseClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureMouseClickEventArgs> current = clusterableDotPinMouseClickHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<Events.WindowsFoms.FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableDotPinMouseClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Double-click subscribers live in clusterableDotPinMouseDoubleClickHandler, a field separate from
        /// the single-click one.
        /// </summary>
        public event EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>
            ClusterableDotPinMouseDoubleClick
        {
            add
            {
                EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> current = clusterableDotPinMouseDoubleClickHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableDotPinMouseDoubleClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> current = clusterableDotPinMouseDoubleClickHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableDotPinMouseDoubleClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Drag start and drag use the same argument type but separate fields. Subscribing to one
        /// never adds a handler to the other.
        /// </summary>
        public event EventHandler<Events.WindowsFoms.FeatureDragEventArgs>
            ClusterableDotPinDragStart
        {
            add
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = clusterableDotPinDragStartHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // The swap targets clusterableDotPinDragStartHandler only, which keeps the two drag events
                    // independent.
                    current = Interlocked.CompareExchange(ref clusterableDotPinDragStartHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = clusterableDotPinDragStartHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableDotPinDragStartHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Drag subscribers live in dragHandler and are updated with the same compare-and-swap loop
        /// as the other four events.
        /// </summary>
        public event EventHandler<Events.WindowsFoms.FeatureDragEventArgs>
            ClusterableDotPinDrag
        {
            add
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = dragHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref dragHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = dragHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // The result is null once the last drag handler has been removed.
                    var reduced = (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref dragHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
