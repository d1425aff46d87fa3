/*
 * Exposes five pointer events for map pins (drag end, hover, leave, click and double-click), each
 * backed by its own delegate field in the partial class that holds the combined handler list.
 * Every add and remove accessor updates its field with the same lock-free retry loop. It takes a
 * snapshot, builds a new delegate from it, and publishes that delegate with
 * Interlocked.CompareExchange only if the field still holds the snapshot. Because delegates are
 * immutable, anyone reading the field gets either the old list or the new one, never a half-built
 * one. No lock is taken, so accessors never wait on each other; they can only retry.
 */
namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    using System;

    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Subscribers to this event are stored in clusterablePin3DragEndHandler, and both accessors below change
        /// only that field.
        /// </summary>
        public event System.EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> ClusterablePin3DragEnd
        {
            // Suppose A is already subscribed and one thread adds B while another adds C. One
            // CompareExchange fails, and that thread loops again with the newer list. The field
            // ends as A+B+C or A+C+B, and no handler is lost.
            add
            {
                // Holds the candidate delegate built on each pass; its initial null is never
                // published.
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> updated = null;
                // The first snapshot of the field. After a failed exchange it is replaced by the
                // value CompareExchange found there, so the retry starts from the latest list
                // without another read.
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> current = this.clusterablePin3DragEndHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    // previous is the value the exchange expects to find, and the new delegate is
                    // computed from it, so the write is valid only if nothing changed the field in
                    // between.
                    previous = current;
                    // Delegate.Combine returns a new delegate and leaves previous untouched. With
                    // an empty field the result is value itself, and a null value returns previous
                    // unchanged. Adding the same handler twice puts it in the list twice, so it
                    // runs twice per event.
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // Writes updated only if the field still equals previous, and returns
                    // what the field held before the call. The loop condition casts to object so
                    // that it compares references, just as CompareExchange does. The delegate ==
                    // operator compares invocation lists by content, so it could end the loop
                    // after a failed exchange if another thread had stored an equal but different
                    // list.
                    current = System.Threading.Interlocked.CompareExchange(ref this.clusterablePin3DragEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            // Unsubscribing uses the same loop with Delegate.Remove, so a concurrent add or remove
            // on this event is never overwritten.
            remove
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> current = this.clusterablePin3DragEndHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value, so a handler added twice
                    // must be removed twice. Removing a handler that is not subscribed returns
                    // previous itself. Removing the only handler gives null, which leaves the event
                    // with no subscribers.
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // When the handler was absent, this exchange writes back the same reference,
                    // succeeds at once and ends the loop.
                    current = System.Threading.Interlocked.CompareExchange(ref this.clusterablePin3DragEndHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Hover handlers are kept in pin4MouseOverHandler, and these accessors repeat the
        /// drag-end pattern for this field and argument type.
        /// </summary>
        public event System.EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> Pin4MouseOver
        {
            add
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> current = this.pin4MouseOverHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.pin4MouseOverHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> current = this.pin4MouseOverHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.pin4MouseOverHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Leave handlers use pin4MouseLeaveHandler, a different field from the hover one.
        /// Subscribing to one of these two events therefore never affects the other, even though
        /// both carry FeatureMouseEventArgs.
        /// </summary>
        public event System.EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> Pin4MouseLeave
        {
            add
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> current = this.pin4MouseLeaveHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.pin4MouseLeaveHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> current = this.pin4MouseLeaveHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.pin4MouseLeaveHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click handlers are held in pin4MouseClickHandler and receive
        /// FeatureMouseClickEventArgs, using the same retry loop as above.
        /// </summary>
        public event System.EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> Pin4MouseClick
        {
            add
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> current = this.pin4MouseClickHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.pin4MouseClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> current = this.pin4MouseClickHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.pin4MouseClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Double-click handlers use pin4MouseDoubleClickHandler, separate from the click
        /// field, so a client may subscribe to either event alone.
        /// </summary>
        public event System.EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> Pin4MouseDoubleClick
        {
            add
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> current = this.pin4MouseDoubleClickHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.pin4MouseDoubleClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            // As in every remove accessor here, a null value leaves the list as it is, and removal
            // does not throw when the handler is missing.
            remove
            {
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> updated = null;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> current = this.pin4MouseDoubleClickHandler;
                EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    updated = (EventHandler<global::Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.pin4MouseDoubleClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
