/*
 * Lets host code subscribe to and unsubscribe from five character-pin events: click, double-click,
 * drag start, drag and drag end. Each event has custom add and remove accessors that update that
 * event's own handler field without a lock. They use a compare-and-swap retry loop, so
 * subscriptions made from several threads at once are not lost. The accessors share no state with
 * one another, and no call order is required between them. Subscribing the same handler twice adds
 * it twice, and each removal takes out one copy.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Click subscribers receive FeatureMouseClickEventArgs; both accessors below read and
        /// replace charPinMouseClickHandler.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> CharPinMouseClick
        {
            add
            {
                // Snapshot of the current list. Delegates are immutable, so this snapshot cannot
                // change; only the field itself can be replaced by another thread.
                EventHandler<FeatureMouseClickEventArgs> current = charPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine builds a new delegate with value appended. When previous is
                    // null the result is value itself, and when value is null the result is
                    // previous.
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange stores combined only if the field still holds previous, and
                    // it always returns what it found. For example, thread one reads A and builds
                    // A+B while thread two stores A+C. The exchange then finds A+C and stores
                    // nothing, so the loop repeats and the next pass combines A+C with B to give
                    // A+C+B.
                    current = Interlocked.CompareExchange(ref charPinMouseClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Mirrors the add accessor, building a reduced list instead of a combined one.
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = charPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value's invocation list. If
                    // value was never subscribed, previous comes back unchanged and the exchange
                    // writes the same list back. Removing the only handler leaves the field null.
                    EventHandler<FeatureMouseClickEventArgs> reduced = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref charPinMouseClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Uses the same retry loop as the click event, but on charPinMouseDoubleClickHandler with
        /// FeatureMouseDoubleClickEventArgs.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> CharPinMouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = charPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref charPinMouseDoubleClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = charPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> reduced = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref charPinMouseDoubleClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// The three drag events share FeatureDragEventArgs but keep separate fields. A handler
        /// added here goes only into charPinDragStartHandler, not the drag or drag-end lists.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> CharPinDragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = charPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref charPinDragStartHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = charPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref charPinDragStartHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Subscriptions here update only charPinDragHandler, independently of the start and end
        /// events.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> CharPinDrag
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = charPinDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref charPinDragHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = charPinDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref charPinDragHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Subscriptions here update only charPinDragEndHandler; its accessors follow the same add
        /// and remove pattern.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> CharPinDragEnd
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = charPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref charPinDragEndHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = charPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // As in every accessor, a failed exchange returns the newer list, which
                    // becomes the snapshot for the next attempt.
                    current = Interlocked.CompareExchange(ref charPinDragEndHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
