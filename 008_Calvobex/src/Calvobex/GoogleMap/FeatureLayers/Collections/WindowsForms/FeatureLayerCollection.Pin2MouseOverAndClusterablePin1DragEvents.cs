/*
 * Adds five public events to the collection: mouse-over and mouse-leave for pins, and drag start,
 * drag and drag end for clusterable pins. Each event keeps its subscribers in its own delegate
 * field of the class, so the five lists never mix. All add and remove accessors use the same
 * lock-free loop: take a snapshot of the field, build a new delegate from it, and swap it in with
 * Interlocked.CompareExchange. The swap only lands if no other thread changed the field in
 * between, so subscribing or unsubscribing at the same time never loses a handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection:LayerCollection
    {
        // Declare the event using EventHandler<T>
        public event EventHandler<FeatureMouseEventArgs> Pin2MouseOver
        {
            // If two threads add B and C while the field holds A, one swap fails, that thread
            // retries from A+B, and the field ends as A+B+C.
            add
            {
                // The field is read once here; each retry uses the value that CompareExchange
                // returns instead of reading again.
                EventHandler<FeatureMouseEventArgs> current = pin2MouseOverHandler;
                EventHandler<FeatureMouseEventArgs> original;
                do
                {
                    original = current;
                    // Delegates are immutable, so Combine returns a new delegate. If original is
                    // null it returns value itself, and a null value leaves original as it is.
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(original, value);
                    // The field is replaced only if it still holds the original reference. The
                    // value found there is returned either way, and the loop compares it with the
                    // snapshot to decide whether to retry.
                    current = Interlocked.CompareExchange(ref pin2MouseOverHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Uses the same retry loop as add, but it shrinks the list rather than growing it.
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = pin2MouseOverHandler;
                EventHandler<FeatureMouseEventArgs> original;
                do
                {
                    original = current;
                    // Remove drops the last matching entry from the list. If value is not
                    // subscribed, original comes back unchanged and the loop still ends after one
                    // swap. Removing the only handler sets the field to null.
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref pin2MouseOverHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Kept in its own field, so leave subscribers are never called on a mouse-over and the
        /// other way round.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> Pin2MouseLeave
        {
            add
            {
                // Same snapshot-then-swap pattern as Pin2MouseOver, applied to this event's field.
                EventHandler<FeatureMouseEventArgs> current = pin2MouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref pin2MouseLeaveHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = pin2MouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref pin2MouseLeaveHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Backed by the field clusterablePin1DragStartHandler, which serves only this drag-start event.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterablePin1DragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterablePin1DragStartHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(original, value);
                    // A failed swap here returns the newer list from another thread, and the loop
                    // retries combining with it.
                    current = Interlocked.CompareExchange(ref clusterablePin1DragStartHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterablePin1DragStartHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(original, value);
                    // Removing a handler that was never added leaves clusterablePin1DragStartHandler unchanged.
                    current = Interlocked.CompareExchange(ref clusterablePin1DragStartHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Backed by a field separate from drag start and drag end, so each drag phase has its own
        /// subscriber list.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterablePin1Drag
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterablePin1DragHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(original, value);
                    // Writes the combined list only if the field still holds the snapshot, and
                    // otherwise retries.
                    current = Interlocked.CompareExchange(ref clusterablePin1DragHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterablePin1DragHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(original, value);
                    // When the last handler is removed the field becomes null.
                    current = Interlocked.CompareExchange(ref clusterablePin1DragHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Drag end follows the same pattern with its own field.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterablePin1DragEnd
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterablePin1DragEndHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(original, value);
                    // Retries until the snapshot matches the field at the moment of the swap.
                    current = Interlocked.CompareExchange(ref clusterablePin1DragEndHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterablePin1DragEndHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(original, value);
                    // Removal follows the same retry rule as the other events.
                    current = Interlocked.CompareExchange(ref clusterablePin1DragEndHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }
    }
}
