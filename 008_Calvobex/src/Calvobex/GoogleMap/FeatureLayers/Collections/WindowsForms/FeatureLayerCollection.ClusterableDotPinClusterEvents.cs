/*
 * Public events let the host subscribe to the end of dot-pin clustering, to clicks, hovering over
 * and leaving a cluster, and to hovering over a single dot pin. Each event stores its subscribers
 * as one delegate invocation list in a field of this partial class. The add and remove accessors
 * update that field with a lock-free compare-and-swap loop instead of a lock. Because of this,
 * subscribing and unsubscribing can run on any thread, in any order, without losing a concurrent
 * change.
 */
using System;
using System.Threading;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
   public sealed partial class FeatureLayerCollection : LayerCollection
   {
        /// <summary>
        /// Subscribers to the end of clustering are kept in clusteringDotReloadHandler, which can
        /// be null when nobody is subscribed.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterableDotPinClusteringEnd
        {
            add
            {
                // The field is read once, and that snapshot is the value the swap expects to find
                // still in place.
                EventHandler<FeatureClusteringEventArgs> current = clusteringDotReloadHandler;
                EventHandler<FeatureClusteringEventArgs> previous;
                do
                {
                    // Each pass keeps the snapshot it is about to build from, so the loop can
                    // later tell whether the swap took.
                    previous = current;
                    // CompareExchange writes the combined list only if the field still holds the
                    // snapshot, and it always returns what it found. For example, thread A reads
                    // null while thread B stores handler B. A's swap then finds B, returns B, and
                    // A retries with B to store B+A. Combining with a null value leaves the list
                    // unchanged.
                    current = Interlocked.CompareExchange(ref clusteringDotReloadHandler, (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
            // Removal uses the same retry loop, so an unsubscribe running at the same time as an
            // add cannot undo it.
            remove
            {
                EventHandler<FeatureClusteringEventArgs> current = clusteringDotReloadHandler;
                EventHandler<FeatureClusteringEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove takes out the last matching occurrence and returns the list
                    // unchanged if the handler is absent. Removing the only handler leaves null.
                    current = Interlocked.CompareExchange(ref clusteringDotReloadHandler, (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
        }
        /// <summary>
        /// Click subscribers for a cluster live in clusterableDotPinClusterMouseClickHandler and follow the same
        /// lock-free pattern.
        /// </summary>
        public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterableDotPinClusterMouseClick
        {
            add
            {
                EventHandler<FeatureClusterMouseClickEventArgs> current = clusterableDotPinClusterMouseClickHandler;
                EventHandler<FeatureClusterMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // The loop exits once the returned field value is the same reference as the
                    // snapshot, meaning the write landed.
                    current = Interlocked.CompareExchange(ref clusterableDotPinClusterMouseClickHandler, (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
            remove
            {
                EventHandler<FeatureClusterMouseClickEventArgs> current = clusterableDotPinClusterMouseClickHandler;
                EventHandler<FeatureClusterMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref clusterableDotPinClusterMouseClickHandler, (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
        }
        /// <summary>
        /// Hover-over subscribers for a cluster are stored in clusterMouseDragHandler.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableDotPinClusterMouseOver
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseDragHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // A new delegate is built on every attempt because the list it extends may
                    // have changed since the previous pass.
                    current = Interlocked.CompareExchange(ref clusterMouseDragHandler, (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseDragHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref clusterMouseDragHandler, (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
        }
        /// <summary>
        /// Leave subscribers for a cluster are stored in clusterMouseHoverHandler.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableDotPinClusterMouseLeave
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseHoverHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // The reference comparison in the while test is intentional: a list that
                    // merely compares equal but is a different object must not end the loop.
                    current = Interlocked.CompareExchange(ref clusterMouseHoverHandler, (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseHoverHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref clusterMouseHoverHandler, (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
        }
        /// <summary>
        /// Hover subscribers for a single dot pin, rather than a cluster, are held in
        /// clusterableDotPinMouseOverHandler and use FeatureMouseEventArgs.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableDotPinMouseOver
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableDotPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref clusterableDotPinMouseOverHandler, (EventHandler<FeatureMouseEventArgs>)Delegate.Combine((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableDotPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // If two threads remove the same handler at once, the loser retries against
                    // the updated list, so each call removes at most one occurrence.
                    current = Interlocked.CompareExchange(ref clusterableDotPinMouseOverHandler, (EventHandler<FeatureMouseEventArgs>)Delegate.Remove((Delegate)previous, (Delegate)value), current);
                }
                while ((object)current != previous);
            }
        }
   }
}
