/*
 * Declares the pin-interaction events of the layer collection: a drag end, the cursor entering or
 * leaving an icon pin, and single and double clicks. Each event keeps its subscribers in one
 * private delegate field. Every add or remove accessor updates that field with the same lock-free
 * loop: read the field, build a new combined or reduced delegate, and store it with
 * Interlocked.CompareExchange only if the field still holds the value that was read. Delegates are
 * immutable, so any copy of the field is always a complete invocation list, and no lock is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.DataLayers.WindowsForms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// This event will be raised when a dot/icon pin dragging  ends  
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableDotPinDragEnd
        {
            add
            {
                // Snapshot of the subscriber list. It is null while nobody is subscribed;
                // Delegate.Combine treats null as empty, so the first add just stores value.
                EventHandler<FeatureDragEventArgs> current = clusterableDotPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Builds a new delegate and leaves previous untouched. Adding the same handler
                    // twice puts it in the list twice, so it runs twice per event.
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // Stores combined only if the field still equals previous, and returns what
                    // the field held. Example: this thread reads null, then another thread adds h2
                    // first. The exchange fails and returns h2, so the loop retries and stores h2
                    // followed by value, and h2 is not lost.
                    current = Interlocked.CompareExchange(ref clusterableDotPinDragEndHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal uses the same read, build and exchange loop as add.
                EventHandler<FeatureDragEventArgs> current = clusterableDotPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value. If value is not
                    // subscribed, previous comes back unchanged. Removing the only handler yields
                    // null.
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // A failed exchange means another thread changed the list, so the loop retries
                    // against the newer list and keeps that thread's change.
                    current = Interlocked.CompareExchange(ref clusterableDotPinDragEndHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// This event will be raised when the cursor lies over the Icon pin which was created from a layer
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> IconPinMouseOver
        {
            add
            {
                // The hover event's subscribers are kept in their own field with the same
                // compare-and-swap loop, so hover handlers never mix with leave or click handlers.
                EventHandler<FeatureMouseEventArgs> current = iconPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // The loop repeats until no other thread has changed this field between the
                    // read and the write.
                    current = Interlocked.CompareExchange(ref iconPinMouseOverHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = iconPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // A handler that was never added leaves the list as it is, so removing it
                    // again does nothing.
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref iconPinMouseOverHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// This event will be raised when the cursor leaves the previously hovered Icon pin which was created 
        /// from a layer
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> IconPinMouseLeave
        {
            add
            {
                // The leave event uses a field separate from hover, so a handler must be added to
                // each event to see both entering and leaving a pin.
                EventHandler<FeatureMouseEventArgs> current = iconPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // The exchange only succeeds against the value read in this pass of the loop.
                    current = Interlocked.CompareExchange(ref iconPinMouseLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = iconPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // A null result here means no leave handlers remain.
                    current = Interlocked.CompareExchange(ref iconPinMouseLeaveHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// This event will be raised when a dot/icon pin has been clicked
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> IconPinMouseClick
        {
            add
            {
                // The click subscribers have their own field and are separate from the
                // double-click list below.
                EventHandler<FeatureMouseClickEventArgs> current = iconPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    // A concurrent add or remove on this field makes the exchange fail and the
                    // loop retry.
                    current = Interlocked.CompareExchange(ref iconPinMouseClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = iconPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> reduced = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    // This clears only the click subscription; the same handler added to another
                    // event stays there.
                    current = Interlocked.CompareExchange(ref iconPinMouseClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// This event will be raised when a dot/icon pin has been double clicked
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> IconPinMouseDoubleClick
        {
            add
            {
                // The double-click subscribers use the same compare-and-swap pattern on their own
                // field.
                EventHandler<FeatureMouseDoubleClickEventArgs> current = iconPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    // Retries until the combined list is published over the value read in this
                    // pass.
                    current = Interlocked.CompareExchange(ref iconPinMouseDoubleClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = iconPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> reduced = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    // A removal racing with an add is retried, so both changes end up in the final
                    // list.
                    current = Interlocked.CompareExchange(ref iconPinMouseDoubleClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
