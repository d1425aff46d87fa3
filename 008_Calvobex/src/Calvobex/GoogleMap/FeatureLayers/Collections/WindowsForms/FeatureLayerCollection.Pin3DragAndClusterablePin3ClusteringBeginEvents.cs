/*
 * Exposes five pin events (clustering begin, double-click, drag start, drag and drag end), each
 * with hand-written add and remove accessors over its own delegate field. Every accessor runs the
 * same lock-free loop. It reads the field, builds a new combined or reduced delegate from that
 * snapshot, and publishes it with Interlocked.CompareExchange, retrying when another thread
 * changed the field in between. Because delegates are immutable, code reading a field sees either
 * the old list or the new one, never a half-built list.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {

        #region ClusterablePin3ClusteringBegin
        /// <summary>
        /// Subscribers are held in clusterablePin3ClusteringBeginHandler. No lock is taken, so several threads
        /// may subscribe or unsubscribe at the same time.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterablePin3ClusteringBegin
        {
            // Duplicates are kept: adding the same handler twice appends it twice, so it runs
            // twice each time the delegate is invoked.
            add
            {
                EventHandler<FeatureClusteringEventArgs> handler;
                // The field is read once before the loop. On each retry the snapshot is replaced
                // by the value CompareExchange found, not by a fresh read.
                EventHandler<FeatureClusteringEventArgs> current = this.clusterablePin3ClusteringBeginHandler;
                do
                {
                    handler = current;
                    // Delegate.Combine returns a new delegate and leaves the snapshot untouched. A
                    // null snapshot yields value alone, and a null value leaves the list as it
                    // was.
                    EventHandler<FeatureClusteringEventArgs> newEvent = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(handler, value);
                    // CompareExchange stores newEvent only if the field still holds the snapshot
                    // reference, and it returns what the field held. Example: the field holds A
                    // and this thread reads A, but another thread publishes A+B first. The
                    // exchange then returns A+B, the loop repeats, and A+B+C is stored, so neither
                    // subscription is lost.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureClusteringEventArgs>>(ref this.clusterablePin3ClusteringBeginHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }

            // Unsubscribing uses the same retry loop, with Delegate.Remove in place of Combine.
            remove
            {
                EventHandler<FeatureClusteringEventArgs> handler;
                EventHandler<FeatureClusteringEventArgs> current = this.clusterablePin3ClusteringBeginHandler;
                do
                {
                    handler = current;
                    // Delegate.Remove drops the last occurrence of value. If value was never
                    // added, or the field is null, the snapshot comes back unchanged. Example:
                    // A+B+A minus A gives A+B.
                    EventHandler<FeatureClusteringEventArgs> newEvent = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(handler, value);
                    // Removing the only subscriber publishes null, which returns the field to its
                    // empty state.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureClusteringEventArgs>>(ref this.clusterablePin3ClusteringBeginHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }
        }
        #endregion


        #region Pin3MouseDoubleClick
        /// <summary>
        /// The same lock-free pattern applies here, over pin3MouseDoubleClickHandler.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> Pin3MouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> handler;
                EventHandler<FeatureMouseDoubleClickEventArgs> current = this.pin3MouseDoubleClickHandler;
                do
                {
                    handler = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> newEvent = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(handler, value);
                    // A failed exchange means another thread changed the list first. The loop
                    // rebuilds from the delegate that was returned, so concurrent double-click
                    // subscriptions all survive.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseDoubleClickEventArgs>>(ref this.pin3MouseDoubleClickHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }

            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> handler;
                EventHandler<FeatureMouseDoubleClickEventArgs> current = this.pin3MouseDoubleClickHandler;
                do
                {
                    handler = current;
                    // Removing a handler that is not subscribed leaves the list as it was, so the
                    // exchange stores the same reference it found.
                    EventHandler<FeatureMouseDoubleClickEventArgs> newEvent = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(handler, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseDoubleClickEventArgs>>(ref this.pin3MouseDoubleClickHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }
        }
        #endregion


        #region Pin3DragStart
        /// <summary>
        /// The three drag events share FeatureDragEventArgs but use separate fields. A handler
        /// added to one is never placed in the others' lists.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin3DragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> current = this.pin3DragStartHandler;
                do
                {
                    handler = current;
                    EventHandler<FeatureDragEventArgs> newEvent = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(handler, value);
                    // Publishes into pin3DragStartHandler only after confirming that no other thread
                    // replaced it since the snapshot.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureDragEventArgs>>(ref this.pin3DragStartHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }

            remove
            {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> current = this.pin3DragStartHandler;
                do
                {
                    handler = current;
                    EventHandler<FeatureDragEventArgs> newEvent = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(handler, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureDragEventArgs>>(ref this.pin3DragStartHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }
        }
        #endregion


        #region Pin3Drag
        /// <summary>
        /// Pin3Drag keeps its subscribers in pin3DragHandler, independent of pin3DragStartHandler and
        /// pin3DragEndHandler.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin3Drag
        {
            add
            {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> current = this.pin3DragHandler;
                do
                {
                    handler = current;
                    EventHandler<FeatureDragEventArgs> newEvent = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(handler, value);
                    // When two threads subscribe at once, one exchange succeeds and the other
                    // retries against the list that already contains the first handler.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureDragEventArgs>>(ref this.pin3DragHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }

            remove
            {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> current = this.pin3DragHandler;
                do
                {
                    handler = current;
                    // Removal leaves other subscribers in order. Example: A+B+C minus B gives A+C.
                    EventHandler<FeatureDragEventArgs> newEvent = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(handler, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureDragEventArgs>>(ref this.pin3DragHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }
        }
        #endregion


        #region Pin3DragEnd
        /// <summary>
        /// Pin3DragEnd keeps its subscribers in pin3DragEndHandler.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin3DragEnd
        {
            add
            {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> current = this.pin3DragEndHandler;
                do
                {
                    handler = current;
                    EventHandler<FeatureDragEventArgs> newEvent = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(handler, value);
                    // The exchange is retried until it is made against the current list, so no add
                    // is overwritten by a stale snapshot.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureDragEventArgs>>(ref this.pin3DragEndHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }

            remove
            {
                EventHandler<FeatureDragEventArgs> handler;
                EventHandler<FeatureDragEventArgs> current = this.pin3DragEndHandler;
                do
                {
                    handler = current;
                    EventHandler<FeatureDragEventArgs> newEvent = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(handler, value);
                    // Unsubscribing from drag end does not touch the drag start or drag lists, so
                    // a handler attached to several drag events must be removed from each.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureDragEventArgs>>(ref this.pin3DragEndHandler, newEvent, handler);
                } while ((object)current != (object)handler);
            }
        }
        #endregion



    }
}
