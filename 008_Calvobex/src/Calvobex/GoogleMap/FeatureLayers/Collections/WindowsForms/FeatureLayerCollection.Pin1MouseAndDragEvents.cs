/*
 * Exposes five pin events (mouse leave, click, double-click, drag start and drag) on the layer
 * collection, and each event stores its combined handler list in its own delegate field. Every add
 * and remove accessor uses the same lock-free pattern: it reads the field, builds a new combined
 * or reduced delegate, and publishes it with Interlocked.CompareExchange, retrying until no other
 * thread changed the field in between. Delegates are immutable, so anyone reading a field gets a
 * complete list and never a half-updated one.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Threading;

using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Subscriptions are stored in pin1MouseLeaveHandler, and both accessors below update it
        /// with a compare-and-swap loop instead of a lock.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> Pin1MouseLeave
        {
            add
            {
                // This snapshot is only a first guess, and each failed exchange replaces it with
                // the value another thread wrote.
                EventHandler<FeatureMouseEventArgs> current = pin1MouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine builds a new delegate and leaves previous untouched. With
                    // no subscribers, previous is null and the result is just value. Adding the
                    // same handler twice appends it again, so it then runs twice.
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange writes combined only if the field still holds previous, and
                    // it always returns what it found. Example: thread A reads [X], thread B
                    // stores [X,Y] first, so A gets back [X,Y], which differs from [X]; A loops,
                    // builds [X,Y,Z] and retries. The loop test casts to object so that reference
                    // identity, not delegate equality by invocation list, decides whether the swap
                    // happened.
                    current = Interlocked.CompareExchange(ref pin1MouseLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal retries the same way as add, so an add from another thread is never
                // overwritten by a stale removed list.
                EventHandler<FeatureMouseEventArgs> current = pin1MouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value's invocation list. If
                    // value is not subscribed, the same list comes back unchanged. Removing the
                    // only handler yields null, which leaves the event with no subscribers.
                    EventHandler<FeatureMouseEventArgs> removed = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin1MouseLeaveHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click handlers live in pin1MouseClickHandler and use the identical retry loop, so
        /// any change to the pattern has to be repeated in all five events.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> Pin1MouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = pin1MouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref pin1MouseClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = pin1MouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> removed = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin1MouseClickHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Double-click handlers are kept in pin1MouseDoubleClickHandler, a list separate from
        /// the single-click one.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> Pin1MouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = pin1MouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref pin1MouseDoubleClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = pin1MouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> removed = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin1MouseDoubleClickHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Drag-start handlers go to pin1DragStartHandler, and Pin1Drag handlers go to pin1DragHandler.
        /// Both events use FeatureDragEventArgs but keep independent lists.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin1DragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = pin1DragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref pin1DragStartHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = pin1DragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin1DragStartHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern as Pin1DragStart, but the accessors target pin1DragHandler, so subscribing
        /// here leaves the drag-start list unchanged.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> Pin1Drag
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = pin1DragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref pin1DragHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = pin1DragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // If the exchange finds a different list because another thread added or
                    // removed a handler, the loop repeats the removal against that newer list.
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref pin1DragHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
