/*
 * Declares five public events on the sealed partial FeatureLayerCollection: drag and drag end for
 * clusterable char pins, and mouse over, mouse leave and mouse click for dot pins. Each event has
 * its own add and remove accessors, and each accessor changes only that event's handler field. The
 * change is made with a lock-free compare-and-swap loop, so a subscription made at the same moment
 * on another thread is retried rather than overwritten. Subscribing and unsubscribing need no call
 * order and work while a field is still null.
 */
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// All five events share one accessor pattern, so a change to it has to be made in all ten
        /// accessors or they will differ in behaviour.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableCharPinDrag
        {
            add
            {
                // The first read may already be stale by the time the exchange runs; the loop
                // below catches that case rather than relying on this value.
                EventHandler<FeatureDragEventArgs> current = clusterableCharPinDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegates are immutable, so Combine builds a new invocation list and leaves
                    // the one in the field untouched. Adding a null value returns previous
                    // unchanged. Adding the same handler twice appends it twice, so it then runs
                    // twice per raise.
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // The combined list is stored only if the field still holds exactly previous,
                    // by reference. The call always returns what the field held. Example: the
                    // field holds A, and threads 1 and 2 add B and C at once. Thread 1 stores A+B.
                    // Thread 2 compares against A but gets A+B back, so it loops and stores A+B+C.
                    current = Interlocked.CompareExchange(ref clusterableCharPinDragHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal uses the same retry loop as add, so an unsubscribe racing with a
                // subscribe keeps both effects.
                EventHandler<FeatureDragEventArgs> current = clusterableCharPinDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Remove takes off only the last occurrence of value, so a handler added twice
                    // needs two removals. If value is not subscribed, the list comes back
                    // unchanged and the exchange simply stores the same reference. Removing the
                    // only handler yields null.
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinDragHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same accessor pattern as ClusterableCharPinDrag, but it writes the separate drag-end
        /// field, so handlers for the two drag events never mix.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableCharPinDragEnd
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterableCharPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinDragEndHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterableCharPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableCharPinDragEndHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// This is the first of the three dot pin events. Unlike the drag events, it carries
        /// FeatureMouseEventArgs.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> DotPinMouseOver
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = dotPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref dotPinMouseOverHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = dotPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> removed = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref dotPinMouseOverHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Keeps its own field, apart from DotPinMouseOver, so handlers for the pointer entering
        /// and leaving are added and removed independently.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> DotPinMouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = dotPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref dotPinMouseLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = dotPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> removed = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref dotPinMouseLeaveHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click handlers use FeatureMouseClickEventArgs, a different delegate type from mouse over
        /// and leave, so each cast here must name that type.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> DotPinMouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = dotPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref dotPinMouseClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = dotPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> removed = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    // The loop repeats while the returned value differs from previous, meaning
                    // another thread changed the field between the read and the exchange.
                    current = Interlocked.CompareExchange(ref dotPinMouseClickHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
