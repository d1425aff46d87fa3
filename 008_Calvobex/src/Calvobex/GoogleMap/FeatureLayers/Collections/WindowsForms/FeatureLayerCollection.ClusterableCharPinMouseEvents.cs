/*
 * Exposes five map events for clusterable char pins, each keeping its subscribers in its own
 * handler field. Every add and remove builds a new delegate from a snapshot of that field, then
 * installs it with a compare-and-swap that only succeeds if the field still holds the snapshot,
 * retrying otherwise. Subscribers on different threads can therefore attach and detach at once
 * without either change being lost. The five accessor pairs differ only in field and event-args
 * type, so a change to one should be mirrored in all.
 */
using System;
using System.Threading;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections;
using Calvobex.GoogleMap.Maps;
using Newtonsoft.Json;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// a collection to manage layers on google maps
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// occurs when a marker is mouseovered
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableCharPinMouseOver
        {
            // Subscribing never blocks; if two threads add at once, the loser of the swap
            // recombines onto the winner's delegate, so both handlers end up in the list.
            add
            {
                // After a failed swap, current already holds the field's newer value, so the loop
                // does not reread the field.
                EventHandler<FeatureMouseEventArgs> current = clusterableCharPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine returns a new list and leaves previous untouched, so a
                    // retry can start over cleanly; with no subscribers previous is null and
                    // combined is just value. For example, with A subscribed, adding B gives A
                    // then B, invoked in that order, and adding A again gives A, B, A because
                    // duplicates are kept.
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange writes combined only if the field still equals previous and
                    // always returns what it found, so a result other than previous means another
                    // thread got in first and the loop retries.
                    current = Interlocked.CompareExchange(ref clusterableCharPinMouseOverHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            // Removal uses the same retry loop, so a concurrent add and remove cannot overwrite
            // each other.
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableCharPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last matching occurrence, so removing A from A, B,
                    // A leaves A, B; an unknown handler leaves the list unchanged, and removing
                    // the only handler yields null.
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // When value was not subscribed, reduced is previous itself, so the swap just
                    // writes back the same list.
                    current = Interlocked.CompareExchange(ref clusterableCharPinMouseOverHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// occurs when a marker lost the mouse
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableCharPinMouseLeave
        {
            // Mouse-leave handlers live in their own field, so subscribing here never changes the
            // mouse-over list.
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableCharPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinMouseLeaveHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            // Removal follows the mouse-over rules: last match removed, unknown handlers ignored,
            // empty list becomes null.
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableCharPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinMouseLeaveHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// occurs when a marker is clicked
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> ClusterableCharPinMouseClick
        {
            // Click subscribers are stored in a field typed for FeatureMouseClickEventArgs, using
            // the same loop.
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterableCharPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinMouseClickHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            // Detaching a click handler swaps only the click field, leaving double-click handlers
            // untouched.
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterableCharPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> reduced = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinMouseClickHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// occurs when a marker is double clicked
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> ClusterableCharPinMouseDoubleClick
        {
            // Double-click handlers have a separate field from single-click ones, so adding here
            // never alters the click list.
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterableCharPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinMouseDoubleClickHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            // A handler added twice must be removed twice before it leaves the list.
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterableCharPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> reduced = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinMouseDoubleClickHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// occurs when a marker starts to drag
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableCharPinDragStart
        {
            // Drag-start handlers take FeatureDragEventArgs and use the same lock-free add.
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterableCharPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinDragStartHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            // Removing the last drag-start handler swaps null into the field; a racing subscriber
            // then retries against null and becomes the only handler.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterableCharPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinDragStartHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }
    }
}
