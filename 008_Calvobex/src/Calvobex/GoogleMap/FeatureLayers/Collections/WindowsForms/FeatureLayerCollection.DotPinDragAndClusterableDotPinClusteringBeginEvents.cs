/*
 * Exposes five events on the partial layer collection: a double-click, three drag phases and a
 * clustering-begin notification for dot pins, each kept in its own delegate field. Every accessor
 * uses the same lock-free pattern. It reads the field, builds a new delegate with Delegate.Combine
 * or Delegate.Remove, and publishes it with Interlocked.CompareExchange, retrying if another
 * thread replaced the field in between. Each accessor touches only its own field, so subscriptions
 * to different events never contend. None of these accessors raise an event; they only maintain
 * the handler chains.
 */
using System;
using System.Collections.Generic;
using Calvobex.GoogleMap.Features.Markers;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Events

        #region DotPin events
        /// <summary>
        /// Custom accessors take the place of a field-like event so that every change to
        /// dotPinMouseDoubleClickHandler goes through a compare-and-swap loop rather than a lock.
        /// </summary>
        public event global::System.EventHandler<FeatureMouseDoubleClickEventArgs> DotPinMouseDoubleClick
        {
            add
            {
                // Holds the snapshot this pass of the loop is based on; the exchange succeeds only
                // if the field still equals it.
                global::System.EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                // Initial read of the field; later passes reuse the value CompareExchange returned
                // instead of reading the field again.
                global::System.EventHandler<FeatureMouseDoubleClickEventArgs> current = this.dotPinMouseDoubleClickHandler;
                do
                {
                    previous = current;
                    // Delegates are immutable, so Combine returns a new multicast delegate and
                    // leaves previous untouched. Combine(null, value) returns value itself, and a
                    // null value returns previous unchanged. Subscribing the same handler twice
                    // puts it in the chain twice.
                    global::System.EventHandler<FeatureMouseDoubleClickEventArgs> updated = (global::System.EventHandler<FeatureMouseDoubleClickEventArgs>)global::System.Delegate.Combine(previous, value);
                    // Stores updated only if the field still holds previous, and returns what the
                    // field held either way. For example, the field holds A and this thread builds
                    // A+B, while another thread stores A+C first. The call then returns A+C, which
                    // differs from previous, so the loop retries and builds A+C+B.
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureMouseDoubleClickEventArgs>>(ref this.dotPinMouseDoubleClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            // Mirrors add, but builds the chain without the given handler.
            remove
            {
                global::System.EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                global::System.EventHandler<FeatureMouseDoubleClickEventArgs> current = this.dotPinMouseDoubleClickHandler;
                do
                {
                    previous = current;
                    // Remove takes out the last occurrence of value, so one of two duplicate
                    // subscriptions survives a single unsubscribe. Removing a handler that is not
                    // in the chain returns previous unchanged, and the exchange then rewrites the
                    // same value. Removing the only handler yields null, which leaves the event
                    // with no subscribers.
                    global::System.EventHandler<FeatureMouseDoubleClickEventArgs> updated = (global::System.EventHandler<FeatureMouseDoubleClickEventArgs>)global::System.Delegate.Remove(previous, value);
                    // The loop ends only when the returned value equals the snapshot, meaning
                    // updated was actually written; any interleaved change forces another pass.
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureMouseDoubleClickEventArgs>>(ref this.dotPinMouseDoubleClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        #region DotPin Drag 3 events
        /// <summary>
        /// First of three drag events that share FeatureDragEventArgs but keep separate fields, so
        /// a handler sees only the drag phase it subscribed to.
        /// </summary>
        public event global::System.EventHandler<FeatureDragEventArgs> DotPinDragStart
        {
            add
            {
                global::System.EventHandler<FeatureDragEventArgs> previous;
                global::System.EventHandler<FeatureDragEventArgs> current = this.dotPinDragStartHandler;
                do
                {
                    previous = current;
                    // Same Combine step as the double-click event, applied to
                    // dotPinDragStartHandler.
                    global::System.EventHandler<FeatureDragEventArgs> updated = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Combine(previous, value);
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragStartHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                global::System.EventHandler<FeatureDragEventArgs> previous;
                global::System.EventHandler<FeatureDragEventArgs> current = this.dotPinDragStartHandler;
                do
                {
                    previous = current;
                    global::System.EventHandler<FeatureDragEventArgs> updated = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Remove(previous, value);
                    // A lost race here repeats the Remove against the newer chain, so a handler
                    // added concurrently by another thread is kept.
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragStartHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Covers the phase between start and end, with its own field, dotPinDragHandler.
        /// </summary>
        public event global::System.EventHandler<FeatureDragEventArgs> DotPinDrag
        {
            add
            {
                global::System.EventHandler<FeatureDragEventArgs> previous;
                global::System.EventHandler<FeatureDragEventArgs> current = this.dotPinDragHandler;
                do
                {
                    previous = current;
                    global::System.EventHandler<FeatureDragEventArgs> updated = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Combine(previous, value);
                    // Generic CompareExchange compares by reference, so a chain with equal
                    // contents but a different object still counts as a change and forces a retry.
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                global::System.EventHandler<FeatureDragEventArgs> previous;
                global::System.EventHandler<FeatureDragEventArgs> current = this.dotPinDragHandler;
                do
                {
                    previous = current;
                    global::System.EventHandler<FeatureDragEventArgs> updated = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Remove(previous, value);
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Last drag phase; its accessors are identical to those of DotPinDragStart and DotPinDrag
        /// apart from the field they update.
        /// </summary>
        public event global::System.EventHandler<FeatureDragEventArgs> DotPinDragEnd
        {
            add
            {
                global::System.EventHandler<FeatureDragEventArgs> previous;
                global::System.EventHandler<FeatureDragEventArgs> current = this.dotPinDragEndHandler;
                do
                {
                    previous = current;
                    global::System.EventHandler<FeatureDragEventArgs> updated = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Combine(previous, value);
                    // Publishing the finished delegate in one atomic write means no other thread
                    // ever reads a half-built chain from dotPinDragEndHandler.
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                global::System.EventHandler<FeatureDragEventArgs> previous;
                global::System.EventHandler<FeatureDragEventArgs> current = this.dotPinDragEndHandler;
                do
                {
                    previous = current;
                    global::System.EventHandler<FeatureDragEventArgs> updated = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Remove(previous, value);
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        #endregion


        #region DotPin clustering
        /// <summary>
        /// Uses FeatureClusteringEventArgs instead of the feature mouse or drag argument types, and
        /// keeps its handlers in clusterableDotPinClusteringBeginHandler.
        /// </summary>
        public event global::System.EventHandler<FeatureClusteringEventArgs> ClusterableDotPinClusteringBegin
        {
            add
            {
                global::System.EventHandler<FeatureClusteringEventArgs> previous;
                global::System.EventHandler<FeatureClusteringEventArgs> current = this.clusterableDotPinClusteringBeginHandler;
                do
                {
                    previous = current;
                    // A null value leaves updated equal to previous, so the exchange stores the
                    // same chain and the loop exits on its first pass.
                    global::System.EventHandler<FeatureClusteringEventArgs> updated = (global::System.EventHandler<FeatureClusteringEventArgs>)global::System.Delegate.Combine(previous, value);
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureClusteringEventArgs>>(ref this.clusterableDotPinClusteringBeginHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                global::System.EventHandler<FeatureClusteringEventArgs> previous;
                global::System.EventHandler<FeatureClusteringEventArgs> current = this.clusterableDotPinClusteringBeginHandler;
                do
                {
                    previous = current;
                    // Unsubscribing when no handler is attached passes null to Remove, which
                    // returns null, so the field stays null.
                    global::System.EventHandler<FeatureClusteringEventArgs> updated = (global::System.EventHandler<FeatureClusteringEventArgs>)global::System.Delegate.Remove(previous, value);
                    current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureClusteringEventArgs>>(ref this.clusterableDotPinClusteringBeginHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        #endregion

        #endregion

        #endregion

    }
}
