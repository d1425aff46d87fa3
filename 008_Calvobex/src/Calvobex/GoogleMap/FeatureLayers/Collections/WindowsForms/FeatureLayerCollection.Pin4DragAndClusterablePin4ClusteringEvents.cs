/*
 * Exposes five public events, three for pin dragging and two for clustering, and stores each
 * subscriber list in its own delegate field through custom add and remove accessors. Every
 * accessor runs the same lock-free loop: it reads the field, builds a new combined or reduced
 * delegate, and publishes it with a compare-and-swap that is retried whenever another thread
 * changed the field in between. Subscribing and unsubscribing can therefore run on any thread
 * without a lock, and no concurrent change is lost.
 */
using System;
using System.Threading;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Subscribers are kept in pin4DragStartHandler; with no subscribers the field is null.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin4DragStart
        {
            add
            {
                // This snapshot is the value the first compare-and-swap expects to still find in
                // the field.
                EventHandler<FeatureDragEventArgs> current = pin4DragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegates are immutable, so Combine returns a new invocation list and leaves
                    // previous untouched; Combine(null, value) returns value itself, so the first
                    // subscriber needs no special case, and adding the same handler twice lists it
                    // twice.
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // The swap happens only if the field still equals previous, and the return
                    // value is whatever the field held. Example: threads A and B both read null; A
                    // swaps in its handler and gets null back, so it exits; B gets A's delegate
                    // back, which is not null, so B loops, combines onto A's delegate and swaps in
                    // A+B.
                    current = Interlocked.CompareExchange(ref pin4DragStartHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal uses the same retry loop as add, so a removal racing with a subscription
                // cannot undo it.
                EventHandler<FeatureDragEventArgs> current = pin4DragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Remove drops the last occurrence of value from the list; if value is not
                    // subscribed the original delegate comes back unchanged, and removing the only
                    // handler yields null.
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin4DragStartHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same lock-free add and remove pattern as Pin4DragStart, backed by pin4DragHandler.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin4Drag
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = pin4DragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref pin4DragHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = pin4DragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin4DragHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern, backed by pin4DragEndHandler.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin4DragEnd
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = pin4DragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref pin4DragEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = pin4DragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin4DragEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern for the clustering-begin subscribers, backed by clusterablePin4ClusteringBeginHandler and
        /// typed with FeatureClusteringEventArgs.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterablePin4ClusteringBegin
        {
            add
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterablePin4ClusteringBeginHandler;
                EventHandler<FeatureClusteringEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusteringEventArgs> updated = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin4ClusteringBeginHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            // The field ends up null once every handler has been removed, so code that raises the
            // event must check for null.
            remove
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterablePin4ClusteringBeginHandler;
                EventHandler<FeatureClusteringEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusteringEventArgs> updated = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin4ClusteringBeginHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern for the clustering-end subscribers, backed by clusterablePin4ClusteringEndHandler.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterablePin4ClusteringEnd
        {
            add
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterablePin4ClusteringEndHandler;
                EventHandler<FeatureClusteringEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusteringEventArgs> updated = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin4ClusteringEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterablePin4ClusteringEndHandler;
                EventHandler<FeatureClusteringEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusteringEventArgs> updated = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(previous, value);
                    // When this returns previous the new list is in place; any other value means a
                    // concurrent change, and the loop retries from that value.
                    current = Interlocked.CompareExchange(ref clusterablePin4ClusteringEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
