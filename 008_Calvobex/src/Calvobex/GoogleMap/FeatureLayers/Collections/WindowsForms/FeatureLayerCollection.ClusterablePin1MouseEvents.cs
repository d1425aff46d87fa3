/*
 * Exposes five public events for pointer activity on a clusterable pin: leaving a cluster,
 * hovering over the pin, leaving it, clicking it and double-clicking it. Each event has
 * hand-written add and remove accessors, and every accessor runs the same lock-free loop. It reads
 * the backing delegate field, builds a new combined or reduced invocation list, and publishes that
 * list with Interlocked.CompareExchange only if the field still holds what was read. Subscriptions
 * from several threads can then interleave without a lock and without a handler being lost. The
 * backing fields are the only state these accessors share, and each event touches only its own
 * field.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Handlers of this event receive FeatureClusterMouseEventArgs, unlike the pin events
        /// below.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterablePin1ClusterMouseLeave
        {
            add
            {
                // The field is read once, before the loop; after a failed exchange the loop takes
                // the value CompareExchange returned instead of reading the field again.
                EventHandler<FeatureClusterMouseEventArgs> current = clusterablePin1ClusterMouseLeaveDelegate;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegates are immutable, so Combine builds a new list and leaves previous
                    // untouched. On a null field it returns value itself, and a null value returns
                    // previous unchanged. Subscribing the same handler twice adds two entries.
                    EventHandler<FeatureClusterMouseEventArgs> combined = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value);
                    // Stores combined only if the field still equals previous, and always returns
                    // what the field held. Example: the field holds [A] and this thread adds B,
                    // but another thread has already stored [A, C]. The exchange returns [A, C],
                    // which differs from [A], so the loop retries and stores [A, C, B].
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusterMouseLeaveDelegate, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal uses the same retry loop, so a concurrent add is never overwritten by a
                // stale reduced list.
                EventHandler<FeatureClusterMouseEventArgs> current = clusterablePin1ClusterMouseLeaveDelegate;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Remove drops the last occurrence of value. If value is not subscribed, the
                    // list comes back unchanged. Removing the only handler yields null, which
                    // leaves the event with no subscribers.
                    EventHandler<FeatureClusterMouseEventArgs> reduced = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1ClusterMouseLeaveDelegate, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap pattern on its own field, so subscribing here never
        /// contends with the other events.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterablePin1MouseOver
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterablePin1MouseOverDelegate;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1MouseOverDelegate, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterablePin1MouseOverDelegate;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1MouseOverDelegate, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Shares FeatureMouseEventArgs with ClusterablePin1MouseOver but keeps a separate handler
        /// list.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterablePin1MouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterablePin1MouseLeaveDelegate;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1MouseLeaveDelegate, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterablePin1MouseLeaveDelegate;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1MouseLeaveDelegate, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Handlers of this event receive FeatureMouseClickEventArgs.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> ClusterablePin1MouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterablePin1MouseClickDelegate;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1MouseClickDelegate, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Unsubscribing a handler that was added twice needs two removals, because each Remove
            // takes out only one entry.
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterablePin1MouseClickDelegate;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> reduced = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1MouseClickDelegate, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Handlers of this event receive FeatureMouseDoubleClickEventArgs, and they are held apart
        /// from the single-click list.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> ClusterablePin1MouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterablePin1MouseDoubleClickDelegate;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin1MouseDoubleClickDelegate, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterablePin1MouseDoubleClickDelegate;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> reduced = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    // Under contention this may run several times, but each retry starts from the
                    // newest list. The loop exits once no other thread has changed the field
                    // between the read and the exchange.
                    current = Interlocked.CompareExchange(ref clusterablePin1MouseDoubleClickDelegate, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
