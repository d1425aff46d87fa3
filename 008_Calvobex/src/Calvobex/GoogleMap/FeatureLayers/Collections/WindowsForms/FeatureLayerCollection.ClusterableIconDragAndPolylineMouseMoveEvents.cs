/*
 * Exposes five events on the feature layer collection: double-click, drag start, drag and drag end
 * on clusterable icons, and mouse move over polylines. Each event has explicit add and remove
 * accessors over its own backing delegate field. Rather than taking a lock, every accessor builds
 * a new delegate and publishes it with a compare-and-swap loop, retrying until no other thread has
 * changed the field in between. Because of this, concurrent subscribe and unsubscribe calls never
 * drop one another's handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        public event EventHandler<FeatureMouseDoubleClickEventArgs> ClusterableIconMouseDoubleClick
        {
            add
            {
                // The field is read once before the loop; later passes reuse the value that
                // CompareExchange returned instead of reading it again.
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterableIconMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegates are immutable, so Combine returns a new invocation list and leaves
                    // previous untouched. A null value gives back previous, and adding the same
                    // handler twice subscribes it twice.
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    // The combined delegate is stored only if the field still holds previous, and
                    // the field's prior value is returned either way. For example, thread A reads
                    // H1, then thread B swaps in H1+H2. A's exchange returns H1+H2, which differs
                    // from H1, so A loops again and stores H1+H2+H3.
                    current = Interlocked.CompareExchange(ref clusterableIconMouseDoubleClickHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            // Removal uses the same retry loop, so an unsubscribe racing with a subscribe on
            // another thread cannot undo it.
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterableIconMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Remove drops the last occurrence of value's invocation list. An unsubscribed
                    // handler leaves previous unchanged, so the exchange succeeds without effect.
                    // Removing the only handler sets the field to null.
                    EventHandler<FeatureMouseDoubleClickEventArgs> removed = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    // If the field changed since it was read, the removal is recomputed from the
                    // newer list rather than overwriting it.
                    current = Interlocked.CompareExchange(ref clusterableIconMouseDoubleClickHandler, removed, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Drag start follows the same lock-free pattern, storing its handlers in
        /// clusterableIconDragStartHandler.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableIconDragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // Drag start, drag and drag end each use their own field, so a handler
                    // attached to one of them is never called for the others, even though all
                    // three share one argument type.
                    current = Interlocked.CompareExchange(ref clusterableIconDragStartHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconDragStartHandler, removed, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// The in-progress drag event keeps its handlers in clusterableIconDragHandler.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableIconDrag
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconDragHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconDragHandler, removed, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// The drag end event keeps its handlers in clusterableIconDragEndHandler.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableIconDragEnd
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconDragEndHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconDragEndHandler, removed, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Polyline mouse move stores its handlers in polylineMouseMoveHandler, using the same
        /// compare-and-swap add and remove.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> PolylineMouseMove
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = polylineMouseMoveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref polylineMouseMoveHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = polylineMouseMoveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> removed = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // The loop ends only when the exchange reports the value this pass started
                    // from, which confirms that the write took effect.
                    current = Interlocked.CompareExchange(ref polylineMouseMoveHandler, removed, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }
    }
}
