/*
 * Exposes five pin events (mouse over, mouse leave, click, double click and drag start), each
 * backed by its own delegate field that the accessors update without taking a lock. Every add and
 * remove reads the field, builds a new combined or reduced delegate, and publishes it with
 * Interlocked.CompareExchange. If another thread swapped the field in between, it retries.
 * Delegates are immutable, so the field always holds a complete invocation list, never a
 * half-built one. All five accessor pairs repeat one pattern and differ only in argument type and
 * backing field.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Calvobex.GoogleMap.Events.WindowsForms;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.FeatureLayers.Collections;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.DataLayers;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        // ClusterablePin2
        public event EventHandler<FeatureMouseEventArgs> ClusterablePin2MouseOver
        {
            add
            {
                // The value read here is only a first guess. Whenever another thread has already
                // changed the field, the loop takes the newer value returned by CompareExchange.
                EventHandler<FeatureMouseEventArgs> current = clusterablePin2MouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine returns a new delegate and leaves previous untouched. With
                    // a null previous the result is value alone, and with a null value the result
                    // is previous, so subscribing null changes nothing.
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange stores combined only if the field still holds previous, and
                    // it always returns what the field held. For example, this thread reads null
                    // and builds H1, but another thread has meanwhile stored H2. The call returns
                    // H2, which differs from previous, so the loop repeats and stores Combine(H2,
                    // H1).
                    current = Interlocked.CompareExchange(ref clusterablePin2MouseOverHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                // Removal uses the same read, rebuild and compare-and-swap loop as add, so adds
                // and removes on different threads interleave without losing an update.
                EventHandler<FeatureMouseEventArgs> current = clusterablePin2MouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops only the last matching occurrence, so a handler
                    // subscribed twice must be removed twice. Removing the sole handler yields
                    // null. Removing a handler that is not present returns previous itself, so the
                    // swap succeeds without changing the field.
                    EventHandler<FeatureMouseEventArgs> remaining = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // The comparison is by reference, so a different but equal-valued delegate
                    // stored by another thread still counts as a change and forces a retry.
                    current = Interlocked.CompareExchange(ref clusterablePin2MouseOverHandler, remaining, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Mouse-leave handlers use the same accessor pattern but their own field, so they never
        /// mix with mouse-over handlers.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterablePin2MouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterablePin2MouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // After a failed swap, current already holds the newer list, so the next pass
                    // combines onto it without a separate read of the field.
                    current = Interlocked.CompareExchange(ref clusterablePin2MouseLeaveHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterablePin2MouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> remaining = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // If two threads remove different handlers at once, the one that loses the
                    // swap recomputes from the other's result, so both removals take effect.
                    current = Interlocked.CompareExchange(ref clusterablePin2MouseLeaveHandler, remaining, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Click handlers take FeatureMouseClickEventArgs, so this event needs its own field of
        /// that delegate type.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> ClusterablePin2MouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterablePin2MouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    // Subscribing the same handler twice yields a two-entry list, and both entries
                    // stay until each is removed.
                    current = Interlocked.CompareExchange(ref clusterablePin2MouseClickHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterablePin2MouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> remaining = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    // Only a swap that sees the exact delegate this pass started from is accepted,
                    // which keeps concurrent click subscriptions from overwriting each other.
                    current = Interlocked.CompareExchange(ref clusterablePin2MouseClickHandler, remaining, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Double-click handlers follow the same lock-free pattern, keyed to
        /// FeatureMouseDoubleClickEventArgs.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> ClusterablePin2MouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterablePin2MouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    // Retries happen only while other threads keep changing this field, and each
                    // retry rebuilds from their latest list.
                    current = Interlocked.CompareExchange(ref clusterablePin2MouseDoubleClickHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterablePin2MouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> remaining = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    // Removing a handler from a field that is already null yields null, so the
                    // swap succeeds and the field stays empty.
                    current = Interlocked.CompareExchange(ref clusterablePin2MouseDoubleClickHandler, remaining, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Drag-start handlers receive FeatureDragEventArgs and are kept in a field separate from
        /// all the mouse events above.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterablePin2DragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterablePin2DragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // The new list is published in a single atomic store, so other threads see
                    // either the old list or the new one, nothing in between.
                    current = Interlocked.CompareExchange(ref clusterablePin2DragStartHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterablePin2DragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> remaining = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // When the last handler is removed, the field returns to null, the same state
                    // as before any subscription.
                    current = Interlocked.CompareExchange(ref clusterablePin2DragStartHandler, remaining, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }
    }
}
