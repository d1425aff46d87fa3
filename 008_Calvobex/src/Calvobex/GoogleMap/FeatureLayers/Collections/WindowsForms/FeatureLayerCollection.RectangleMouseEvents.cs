/*
 * Exposes four rectangle mouse events: move, leave, click and double-click. Each event keeps its
 * subscribers in its own delegate field. Every add and remove accessor runs the same lock-free
 * retry loop: it reads the field, builds a new combined or reduced delegate, and publishes it with
 * Interlocked.CompareExchange only if the field still holds the value it read. Because delegates
 * are immutable, a reader of a field sees either the old list or the new one, never a half-updated
 * one.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Subscribers are stored in rectangleMouseMoveHandler. Adding the same handler twice stores it
        /// twice, so it runs twice each time the event is raised.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> RectangleMouseMove
        {
            add
            {
                // This is a snapshot of the current list. The loop starts from it and refreshes it
                // whenever another thread changed the field first.
                EventHandler<FeatureMouseEventArgs> current = this.rectangleMouseMoveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // CompareExchange writes Combine(snapshot, value) only if the field still
                    // equals previous, and it always returns the field's prior value. For
                    // example, if another thread added B after the snapshot {A}, it returns {A,B},
                    // so the loop retries and stores {A,B,value}. A null value leaves the list
                    // unchanged.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseEventArgs>>(ref this.rectangleMouseMoveHandler, (EventHandler<FeatureMouseEventArgs>)System.Delegate.Combine(previous, value), previous);
                }
                while ((object)current != (object)previous);
            }
            // Remove drops the last occurrence of value. If value is not subscribed, the same list
            // is written back unchanged. Removing the only handler leaves the field null.
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = this.rectangleMouseMoveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // This retries exactly like the add loop, so a concurrent add is not lost by
                    // this removal.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseEventArgs>>(ref this.rectangleMouseMoveHandler, (EventHandler<FeatureMouseEventArgs>)System.Delegate.Remove(previous, value), previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// Uses the same pattern over rectangleMouseLeaveHandler, separate from the move event's field.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> RectangleMouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = this.rectangleMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseEventArgs>>(ref this.rectangleMouseLeaveHandler, (EventHandler<FeatureMouseEventArgs>)System.Delegate.Combine(previous, value), previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = this.rectangleMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseEventArgs>>(ref this.rectangleMouseLeaveHandler, (EventHandler<FeatureMouseEventArgs>)System.Delegate.Remove(previous, value), previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// Click subscribers live in rectangleMouseClickHandler and receive
        /// FeatureMouseClickEventArgs rather than the plain mouse arguments.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> RectangleMouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = this.rectangleMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // The loop ends once the exchange returns the snapshot it was given, which
                    // means the write took effect.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseClickEventArgs>>(ref this.rectangleMouseClickHandler, (EventHandler<FeatureMouseClickEventArgs>)System.Delegate.Combine(previous, value), previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = this.rectangleMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseClickEventArgs>>(ref this.rectangleMouseClickHandler, (EventHandler<FeatureMouseClickEventArgs>)System.Delegate.Remove(previous, value), previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// Double-click uses rectangleMouseDoubleClickHandler with FeatureMouseDoubleClickEventArgs.
        /// Its accessors follow the same rules for duplicate, null and unsubscribed handlers.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> RectangleMouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = this.rectangleMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseDoubleClickEventArgs>>(ref this.rectangleMouseDoubleClickHandler, (EventHandler<FeatureMouseDoubleClickEventArgs>)System.Delegate.Combine(previous, value), previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = this.rectangleMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<FeatureMouseDoubleClickEventArgs>>(ref this.rectangleMouseDoubleClickHandler, (EventHandler<FeatureMouseDoubleClickEventArgs>)System.Delegate.Remove(previous, value), previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
