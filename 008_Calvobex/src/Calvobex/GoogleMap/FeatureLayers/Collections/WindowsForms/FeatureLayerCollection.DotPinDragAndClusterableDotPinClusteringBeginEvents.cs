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
                global::System.EventHandler<FeatureMouseDoubleClickEventArgs> handler2;
                // Initial read of the field; later passes reuse the value CompareExchange returned
                // instead of reading the field again.
                global::System.EventHandler<FeatureMouseDoubleClickEventArgs> _dotPinMouseDoubleClick = this.dotPinMouseDoubleClickHandler;
                do
                {
                    handler2 = _dotPinMouseDoubleClick;
                    // Delegates are immutable, so Combine returns a new multicast delegate and
                    // leaves handler2 untouched. Combine(null, value) returns value itself, and a
                    // null value returns handler2 unchanged. Subscribing the same handler twice
                    // puts it in the chain twice.
                    global::System.EventHandler<FeatureMouseDoubleClickEventArgs> handler3 = (global::System.EventHandler<FeatureMouseDoubleClickEventArgs>)global::System.Delegate.Combine(handler2, value);
                    // Stores handler3 only if the field still holds handler2, and returns what the
                    // field held either way. For example, the field holds A and this thread builds
                    // A+B, while another thread stores A+C first. The call then returns A+C, which
                    // differs from handler2, so the loop retries and builds A+C+B.
                    _dotPinMouseDoubleClick = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureMouseDoubleClickEventArgs>>(ref this.dotPinMouseDoubleClickHandler, handler3, handler2);
                }
                while ((object)_dotPinMouseDoubleClick != (object)handler2);
            }
            // Mirrors add, but builds the chain without the given handler.
            remove
            {
                global::System.EventHandler<FeatureMouseDoubleClickEventArgs> handler2;
                global::System.EventHandler<FeatureMouseDoubleClickEventArgs> _dotPinMouseDoubleClick = this.dotPinMouseDoubleClickHandler;
                do
                {
                    handler2 = _dotPinMouseDoubleClick;
                    // Remove takes out the last occurrence of value, so one of two duplicate
                    // subscriptions survives a single unsubscribe. Removing a handler that is not
                    // in the chain returns handler2 unchanged, and the exchange then rewrites the
                    // same value. Removing the only handler yields null, which leaves the event
                    // with no subscribers.
                    global::System.EventHandler<FeatureMouseDoubleClickEventArgs> handler3 = (global::System.EventHandler<FeatureMouseDoubleClickEventArgs>)global::System.Delegate.Remove(handler2, value);
                    // The loop ends only when the returned value equals the snapshot, meaning
                    // handler3 was actually written; any interleaved change forces another pass.
                    _dotPinMouseDoubleClick = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureMouseDoubleClickEventArgs>>(ref this.dotPinMouseDoubleClickHandler, handler3, handler2);
                }
                while ((object)_dotPinMouseDoubleClick != (object)handler2);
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
                global::System.EventHandler<FeatureDragEventArgs> handler2;
                global::System.EventHandler<FeatureDragEventArgs> _dotPinDragStart = this.dotPinDragStartHandler;
                do
                {
                    handler2 = _dotPinDragStart;
                    // Same Combine step as the double-click event, applied to
                    // dotPinDragStartHandler.
                    global::System.EventHandler<FeatureDragEventArgs> handler3 = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Combine(handler2, value);
                    _dotPinDragStart = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragStartHandler, handler3, handler2);
                }
                while ((object)_dotPinDragStart != (object)handler2);
            }
            remove
            {
                global::System.EventHandler<FeatureDragEventArgs> handler2;
                global::System.EventHandler<FeatureDragEventArgs> _dotPinDragStart = this.dotPinDragStartHandler;
                do
                {
                    handler2 = _dotPinDragStart;
                    global::System.EventHandler<FeatureDragEventArgs> handler3 = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Remove(handler2, value);
                    // A lost race here repeats the Remove against the newer chain, so a handler
                    // added concurrently by another thread is kept.
                    _dotPinDragStart = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragStartHandler, handler3, handler2);
                }
                while ((object)_dotPinDragStart != (object)handler2);
            }
        }

        /// <summary>
        /// Covers the phase between start and end, with its own field, dotPinDragHandler.
        /// </summary>
        public event global::System.EventHandler<FeatureDragEventArgs> DotPinDrag
        {
            add
            {
                global::System.EventHandler<FeatureDragEventArgs> handler2;
                global::System.EventHandler<FeatureDragEventArgs> _dotPinDrag = this.dotPinDragHandler;
                do
                {
                    handler2 = _dotPinDrag;
                    global::System.EventHandler<FeatureDragEventArgs> handler3 = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Combine(handler2, value);
                    // Generic CompareExchange compares by reference, so a chain with equal
                    // contents but a different object still counts as a change and forces a retry.
                    _dotPinDrag = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragHandler, handler3, handler2);
                }
                while ((object)_dotPinDrag != (object)handler2);
            }
            remove
            {
                global::System.EventHandler<FeatureDragEventArgs> handler2;
                global::System.EventHandler<FeatureDragEventArgs> _dotPinDrag = this.dotPinDragHandler;
                do
                {
                    handler2 = _dotPinDrag;
                    global::System.EventHandler<FeatureDragEventArgs> handler3 = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Remove(handler2, value);
                    _dotPinDrag = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragHandler, handler3, handler2);
                }
                while ((object)_dotPinDrag != (object)handler2);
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
                global::System.EventHandler<FeatureDragEventArgs> handler2;
                global::System.EventHandler<FeatureDragEventArgs> _dotPinDragEnd = this.dotPinDragEndHandler;
                do
                {
                    handler2 = _dotPinDragEnd;
                    global::System.EventHandler<FeatureDragEventArgs> handler3 = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Combine(handler2, value);
                    // Publishing the finished delegate in one atomic write means no other thread
                    // ever reads a half-built chain from dotPinDragEndHandler.
                    _dotPinDragEnd = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragEndHandler, handler3, handler2);
                }
                while ((object)_dotPinDragEnd != (object)handler2);
            }
            remove
            {
                global::System.EventHandler<FeatureDragEventArgs> handler2;
                global::System.EventHandler<FeatureDragEventArgs> _dotPinDragEnd = this.dotPinDragEndHandler;
                do
                {
                    handler2 = _dotPinDragEnd;
                    global::System.EventHandler<FeatureDragEventArgs> handler3 = (global::System.EventHandler<FeatureDragEventArgs>)global::System.Delegate.Remove(handler2, value);
                    _dotPinDragEnd = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureDragEventArgs>>(ref this.dotPinDragEndHandler, handler3, handler2);
                }
                while ((object)_dotPinDragEnd != (object)handler2);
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
                global::System.EventHandler<FeatureClusteringEventArgs> handler2;
                global::System.EventHandler<FeatureClusteringEventArgs> _clusterableDotPinClusteringBegin = this.clusterableDotPinClusteringBeginHandler;
                do
                {
                    handler2 = _clusterableDotPinClusteringBegin;
                    // A null value leaves handler3 equal to handler2, so the exchange stores the
                    // same chain and the loop exits on its first pass.
                    global::System.EventHandler<FeatureClusteringEventArgs> handler3 = (global::System.EventHandler<FeatureClusteringEventArgs>)global::System.Delegate.Combine(handler2, value);
                    _clusterableDotPinClusteringBegin = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureClusteringEventArgs>>(ref this.clusterableDotPinClusteringBeginHandler, handler3, handler2);
                }
                while ((object)_clusterableDotPinClusteringBegin != (object)handler2);
            }
            remove
            {
                global::System.EventHandler<FeatureClusteringEventArgs> handler2;
                global::System.EventHandler<FeatureClusteringEventArgs> _clusterableDotPinClusteringBegin = this.clusterableDotPinClusteringBeginHandler;
                do
                {
                    handler2 = _clusterableDotPinClusteringBegin;
                    // Unsubscribing when no handler is attached passes null to Remove, which
                    // returns null, so the field stays null.
                    global::System.EventHandler<FeatureClusteringEventArgs> handler3 = (global::System.EventHandler<FeatureClusteringEventArgs>)global::System.Delegate.Remove(handler2, value);
                    _clusterableDotPinClusteringBegin = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler<FeatureClusteringEventArgs>>(ref this.clusterableDotPinClusteringBeginHandler, handler3, handler2);
                }
                while ((object)_clusterableDotPinClusteringBegin != (object)handler2);
            }
        }

        #endregion

        #endregion

        #endregion

    }
}
