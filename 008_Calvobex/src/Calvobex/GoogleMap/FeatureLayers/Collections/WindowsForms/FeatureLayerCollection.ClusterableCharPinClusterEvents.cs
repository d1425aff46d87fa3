/*
 * Exposes five notifications for character-pin clusters (clustering begin and end, plus mouse
 * click, enter and leave) through explicit add and remove accessors. Each event keeps its
 * subscribers in its own private delegate field. Every accessor updates that field without a lock:
 * it reads the field, builds a new combined or reduced delegate, and publishes it with
 * Interlocked.CompareExchange, retrying if another thread changed the field in the meantime.
 * Because delegates are immutable, a reader of one of these fields always sees a complete list,
 * either old or new, never a half-built one.
 */
using System;

using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Public Events

        /// <summary>
        /// Occurs before clusering pins
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterableCharPinClusteringBegin
        {
            add
            {
                // The field is read only once, before the loop; each retry reuses the value that
                // CompareExchange returned instead of reading the field again.
                EventHandler<FeatureClusteringEventArgs> handler = null;
                EventHandler<FeatureClusteringEventArgs> oldHandler = this.clusterableCharPinClusteringBeginHandler;
                do
                {
                    handler = oldHandler;
                    // Delegate.Combine returns a new delegate and leaves the snapshot untouched,
                    // so a failed exchange discards nothing shared. With no subscribers the
                    // snapshot is null and Combine simply returns value; subscribing A and then B
                    // yields the invocation list [A, B].
                    EventHandler<FeatureClusteringEventArgs> newHandler = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(handler, value);
                    // CompareExchange stores newHandler only if the field still equals the
                    // snapshot, and it always returns what it found there. A different result
                    // means another thread subscribed or unsubscribed in between, so the loop
                    // retries on that newer list rather than overwriting it.
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterableCharPinClusteringBeginHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }

            remove
            {
                EventHandler<FeatureClusteringEventArgs> handler = null;
                EventHandler<FeatureClusteringEventArgs> oldHandler = this.clusterableCharPinClusteringBeginHandler;
                do
                {
                    handler = oldHandler;
                    // Delegate.Remove drops the last occurrence of value. Removing A from [A, B]
                    // leaves B, and removing the only subscriber leaves null.
                    EventHandler<FeatureClusteringEventArgs> newHandler = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(handler, value);
                    // The retry keeps a concurrent subscription from being lost. If this thread
                    // snapshots [A] to remove A while another thread adds B, the exchange fails
                    // and returns [A, B], and the second pass produces B.
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterableCharPinClusteringBeginHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }
        }

        /// <summary>
        /// Occurs when clustering pins end
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterableCharPinClusteringEnd
        {
            add
            {
                EventHandler<FeatureClusteringEventArgs> handler = null;
                EventHandler<FeatureClusteringEventArgs> oldHandler = this.clusterableCharPinClusteringEndHandler;
                do
                {
                    handler = oldHandler;
                    // Combine does not check for duplicates, so a handler added twice appears
                    // twice in the list and is called twice per invocation.
                    EventHandler<FeatureClusteringEventArgs> newHandler = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(handler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterableCharPinClusteringEndHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }

            remove
            {
                EventHandler<FeatureClusteringEventArgs> handler = null;
                EventHandler<FeatureClusteringEventArgs> oldHandler = this.clusterableCharPinClusteringEndHandler;
                do
                {
                    handler = oldHandler;
                    // Removing a handler that was never subscribed returns the snapshot unchanged,
                    // and the exchange writes back the same reference.
                    EventHandler<FeatureClusteringEventArgs> newHandler = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(handler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterableCharPinClusteringEndHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }
        }

        /// <summary>
        /// Occurs when a character pin cluster is clicked
        /// </summary>
        public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterableCharPinClusterMouseClick
        {
            add
            {
                EventHandler<FeatureClusterMouseClickEventArgs> handler = null;
                EventHandler<FeatureClusterMouseClickEventArgs> oldHandler = this.clusterableCharPinClusterMouseClickHandler;
                do
                {
                    handler = oldHandler;
                    EventHandler<FeatureClusterMouseClickEventArgs> newHandler = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine(handler, value);
                    // The loop ends only when the exchange succeeds; under contention each extra
                    // pass rebuilds the list from the latest snapshot.
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterableCharPinClusterMouseClickHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }

            remove
            {
                EventHandler<FeatureClusterMouseClickEventArgs> handler = null;
                EventHandler<FeatureClusterMouseClickEventArgs> oldHandler = this.clusterableCharPinClusterMouseClickHandler;
                do
                {
                    handler = oldHandler;
                    // With a duplicate subscription [A, A], one remove yields [A], so a handler
                    // added twice must be removed twice.
                    EventHandler<FeatureClusterMouseClickEventArgs> newHandler = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove(handler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterableCharPinClusterMouseClickHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }
        }

        /// <summary>
        /// Occurs when the mouse pointer enters a character pin cluster
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableCharPinClusterMouseOver
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> handler = null;
                EventHandler<FeatureClusterMouseEventArgs> oldHandler = this.clusterableCharPinClusterMouseOverHandler;
                do
                {
                    handler = oldHandler;
                    // Passing a null value makes Combine return the snapshot itself, so the list
                    // stays as it was.
                    EventHandler<FeatureClusterMouseEventArgs> newHandler = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(handler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterableCharPinClusterMouseOverHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }

            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> handler = null;
                EventHandler<FeatureClusterMouseEventArgs> oldHandler = this.clusterableCharPinClusterMouseOverHandler;
                do
                {
                    handler = oldHandler;
                    EventHandler<FeatureClusterMouseEventArgs> newHandler = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(handler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterableCharPinClusterMouseOverHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }
        }

        /// <summary>
        /// Occurs when the mouse pointer leaves a character pin cluster
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableCharPinClusterMouseLeave
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> handler = null;
                // Leave subscribers live in clusterMouseLeaveHandler, a separate field from the
                // mouse-over list, so the two events never share subscribers.
                EventHandler<FeatureClusterMouseEventArgs> oldHandler = this.clusterMouseLeaveHandler;
                do
                {
                    handler = oldHandler;
                    EventHandler<FeatureClusterMouseEventArgs> newHandler = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(handler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterMouseLeaveHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }

            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> handler = null;
                EventHandler<FeatureClusterMouseEventArgs> oldHandler = this.clusterMouseLeaveHandler;
                do
                {
                    handler = oldHandler;
                    // Removal matches by target and method, so value must refer to the same method
                    // on the same object that was added; otherwise nothing is removed.
                    EventHandler<FeatureClusterMouseEventArgs> newHandler = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(handler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref this.clusterMouseLeaveHandler, newHandler, handler);
                } while ((object)oldHandler != (object)handler);
            }
        }
        #endregion
    }
}
