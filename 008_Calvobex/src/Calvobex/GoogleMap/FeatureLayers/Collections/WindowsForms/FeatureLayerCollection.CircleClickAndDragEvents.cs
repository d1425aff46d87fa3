/*
 * Lets the application subscribe to clicks, double clicks and the start, progress and end of
 * dragging on circles. Each event keeps its subscribers in its own delegate field and updates that
 * field with a lock-free compare-and-swap loop. This keeps subscriptions made at the same moment
 * on different threads from overwriting each other. Delegates are immutable, so every add or
 * remove builds a new delegate. The new delegate is stored only if the field still holds the one
 * that was read. Handlers can be added or removed at any time, in any order.
 */
namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Raised for a single mouse click on a circle. Its handler list lives in
        /// circleMouseClickHandler, and the other four events follow the same pattern with their
        /// own fields.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> CircleMouseClick
        {
            add
            {
                // Takes a snapshot of the field. A null snapshot means no subscribers yet, and
                // Delegate.Combine then returns just the new handler.
                EventHandler<FeatureMouseClickEventArgs> current = circleMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Combining never changes previous; it returns a new invocation list. Adding
                    // the same handler twice makes it run twice per raise.
                    EventHandler<FeatureMouseClickEventArgs> updated = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    // Stores updated only if the field still equals previous, and returns what the
                    // field actually held. Example: thread A reads null and builds h1. Meanwhile
                    // thread B stores h2. A's exchange then returns h2 instead of null, so A loops
                    // and stores h2 plus h1, and neither handler is lost.
                    current = Interlocked.CompareExchange(ref circleMouseClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal uses the same retry loop, so it cannot undo an add that another thread
                // made at the same moment.
                EventHandler<FeatureMouseClickEventArgs> current = circleMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last matching occurrence of value. It returns
                    // previous unchanged if value is not subscribed, and null once the last
                    // handler is gone.
                    EventHandler<FeatureMouseClickEventArgs> updated = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref circleMouseClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Raised for a double click on a circle. Its handlers are kept in
        /// circleMouseDoubleClickHandler.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> CircleMouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = circleMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> updated = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref circleMouseDoubleClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = circleMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> updated = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref circleMouseDoubleClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Raised when dragging of a circle begins. It shares FeatureDragEventArgs with CircleDrag
        /// and CircleDragEnd, but each of the three keeps its own field.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> CircleDragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = circleDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref circleDragStartHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = circleDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref circleDragStartHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Raised while a circle is being dragged. Its handlers are kept in circleDragHandler,
        /// separate from the start and end lists.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> CircleDrag
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = circleDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref circleDragHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = circleDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref circleDragHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Raised when dragging of a circle ends. Its handlers are kept in circleDragEndHandler.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> CircleDragEnd
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = circleDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref circleDragEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = circleDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> updated = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // If the exchange fails, the loop repeats with the value it returned. It
                    // retries only while other threads keep changing the field at the same time.
                    current = Interlocked.CompareExchange(ref circleDragEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
