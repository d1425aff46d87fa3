/*
 * Declares four public events for mouse activity on clustered pins: hovering over a cluster,
 * clicking a cluster, leaving a cluster, and hovering over a single pin. Each event keeps its
 * handlers in a private delegate field. The add and remove accessors replace that field with a
 * lock-free compare-and-swap loop, so threads can subscribe and unsubscribe at once without a lock
 * and without losing a change. All eight accessors follow one pattern and differ only in the field
 * and argument type they touch.
 */
using System;
using System.Threading;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection
    {

        #region WinForm Define Feature Event
        //Clusterable Pin Event
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterablePin4ClusterMouseOver
        {
            // Reads the field once and builds a new combined delegate from that snapshot. It
            // stores the result only if the field still holds the snapshot. CompareExchange
            // returns the value it found, so a mismatch means another thread changed the field,
            // and the loop retries from that newer value.
            add
            {
                // This hover event stores its handlers in the clusterMouseEnter field.
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseEnter;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseEventArgs> combined = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value);
                    // Example: threads A and B both read null, and B stores its handler first. A's
                    // exchange then returns B's handler, which is not null, so A rebuilds from B's
                    // handler and both stay subscribed.
                    current = Interlocked.CompareExchange(ref clusterMouseEnter, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Delegate.Remove drops the last occurrence of value from the snapshot. If value was
            // never added, the same list comes back and the exchange stores it unchanged. Removing
            // the only handler leaves the field null.
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseEnter;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseEventArgs> reduced = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterMouseEnter, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap pattern on clusterClickHandler, with the click argument
        /// type.
        /// </summary>
        public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterablePin4ClusterMouseClick
        {
            add
            {
                EventHandler<FeatureClusterMouseClickEventArgs> current = clusterClickHandler;
                EventHandler<FeatureClusterMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseClickEventArgs> combined = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureClusterMouseClickEventArgs> current = clusterClickHandler;
                EventHandler<FeatureClusterMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseClickEventArgs> reduced = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Shares the hover event's argument type but keeps its own list in clusterLeaveHandler,
        /// separate from clusterMouseEnter.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterablePin4ClusterMouseLeave
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterLeaveHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseEventArgs> combined = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterLeaveHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseEventArgs> reduced = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterLeaveHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Unlike the three cluster events, this one takes FeatureMouseEventArgs and writes
        /// clusterablePin4MouseOverHandler.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterablePin4MouseOver
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterablePin4MouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin4MouseOverHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterablePin4MouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // The loop ends only when the exchange found exactly the snapshot it started
                    // from, which means this removal is the write that landed.
                    current = Interlocked.CompareExchange(ref clusterablePin4MouseOverHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        #endregion
    }
}
