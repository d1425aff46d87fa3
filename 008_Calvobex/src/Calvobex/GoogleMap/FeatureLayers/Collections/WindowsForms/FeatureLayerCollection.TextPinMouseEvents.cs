/*
 * Exposes five text pin events (hover, leave, click, double-click and drag start), each backed by
 * its own delegate field. Every add and remove accessor runs the same lock-free loop. It reads the
 * field, builds a new combined or reduced delegate from that snapshot, and publishes it with
 * Interlocked.CompareExchange only if the field still holds the snapshot. If another thread
 * changed the field in between, the loop retries from the value it found, so a concurrent
 * subscription is never overwritten. Because delegates are immutable, a handler list already read
 * from a field is never altered by later adds or removes.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Hover subscriptions are stored in textPinMouseOverHandler, which is kept apart from the
        /// leave event's field even though both events use FeatureMouseEventArgs.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> TextPinMouseOver
        {
            add
            {
                // The field is read once before the loop. Later passes reuse the value
                // CompareExchange returned instead of rereading the field.
                EventHandler<FeatureMouseEventArgs> current = textPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine builds a new invocation list. When the field is null it
                    // returns value alone, and adding the same handler twice puts it in the list
                    // twice.
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // The combined list is written only if the field still equals previous, and
                    // the call returns whatever the field held. For example, if another thread
                    // added handler B after our snapshot, current holds the list with B and
                    // differs from previous, so the loop combines again from it.
                    current = Interlocked.CompareExchange(ref textPinMouseOverHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal repeats the add loop's snapshot-and-retry steps, with Delegate.Remove in
                // place of Combine.
                EventHandler<FeatureMouseEventArgs> current = textPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value. If value was never
                    // subscribed, the result equals previous, and removing the only handler yields
                    // null.
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref textPinMouseOverHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Leave subscriptions use the same pattern against textPinMouseLeaveHandler.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> TextPinMouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = textPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref textPinMouseLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = textPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref textPinMouseLeaveHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click subscriptions live in textPinMouseClickHandler and carry
        /// FeatureMouseClickEventArgs.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> TextPinMouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = textPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref textPinMouseClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = textPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> reduced = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref textPinMouseClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Double-click subscriptions live in textPinMouseDoubleClickHandler, a different field
        /// from the click event despite the matching suffix.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> TextPinMouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = textPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref textPinMouseDoubleClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = textPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> reduced = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref textPinMouseDoubleClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Drag-start subscriptions live in textPinDragStartHandler and carry FeatureDragEventArgs.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> TextPinDragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = textPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // The loop ends only when the exchange succeeds, that is, when the returned
                    // value is the same snapshot that combined was built from.
                    current = Interlocked.CompareExchange(ref textPinDragStartHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = textPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // A failed exchange here means another add or remove ran first. The next pass
                    // removes value from that newer list, so the other change is kept.
                    current = Interlocked.CompareExchange(ref textPinDragStartHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
