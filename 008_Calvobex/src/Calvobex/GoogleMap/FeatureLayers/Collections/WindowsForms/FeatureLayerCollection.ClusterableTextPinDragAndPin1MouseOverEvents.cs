/*
 * Exposes five map interaction events on the layer collection: clustered text pin double-click,
 * drag start, drag, drag end, and pin mouse-over. Each event keeps its subscribers in its own
 * delegate field of the class. Every add and remove accessor runs the same lock-free loop. It
 * reads the field, builds a new delegate with Delegate.Combine or Delegate.Remove, and stores it
 * with Interlocked.CompareExchange only if the field still holds what was read. Delegates are
 * immutable, so any read of a field sees either the whole old list or the whole new one, never a
 * partial update.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Events

        public event EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> ClusterableTextPinMouseDoubleClick
        {
            add
            {
                // Snapshot of clusterableTextPinMouseDoubleClickHandler. The loop keeps working from this value until no other thread
                // has changed the field between the read and the exchange.
                EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> current = clusterableTextPinMouseDoubleClickHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Combine builds a new delegate with value appended at the end. With a null
                    // field it returns value alone, and with a null value it returns previous.
                    // Adding the same handler twice lists it twice.
                    EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> combined =
                        (EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange stores combined only if clusterableTextPinMouseDoubleClickHandler still equals previous, and it
                    // returns whatever clusterableTextPinMouseDoubleClickHandler held. If another thread subscribed in the meantime,
                    // current differs from previous and the loop retries from that newer list, so
                    // neither subscription is lost.
                    current = Interlocked.CompareExchange(ref clusterableTextPinMouseDoubleClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Remove starts from the same kind of snapshot as add, so a concurrent add and
                // remove are serialized by the retry loop rather than by a lock.
                EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> current = clusterableTextPinMouseDoubleClickHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Remove drops the last occurrence of value. For example, with A, B, A
                    // subscribed, removing A leaves A, B. An unknown handler leaves previous
                    // unchanged, and removing the only handler yields null, which means no
                    // subscribers.
                    EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> remaining =
                        (EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    // Same retry rule as add: if clusterableTextPinMouseDoubleClickHandler changed after it was read, the removal is
                    // recomputed against the newer list.
                    current = Interlocked.CompareExchange(ref clusterableTextPinMouseDoubleClickHandler, remaining, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// The three drag events share one argument type, but each keeps its own field, so
        /// subscribing to one leaves the other two lists untouched.
        /// </summary>
        public event EventHandler<Events.WindowsFoms.FeatureDragEventArgs> ClusterableTextPinDragStart
        {
            add
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = clusterableTextPinDragStartHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<Events.WindowsFoms.FeatureDragEventArgs> combined =
                        (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // Publishes combined into clusterableTextPinDragStartHandler only if no other
                    // thread replaced it since the read; otherwise it retries.
                    current = Interlocked.CompareExchange(ref clusterableTextPinDragStartHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = clusterableTextPinDragStartHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<Events.WindowsFoms.FeatureDragEventArgs> remaining =
                        (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // A failed exchange returns the newer list, which becomes the next previous.
                    current = Interlocked.CompareExchange(ref clusterableTextPinDragStartHandler, remaining, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event EventHandler<Events.WindowsFoms.FeatureDragEventArgs> ClusterableTextPinDrag
        {
            add
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = clusterableTextPinDragHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<Events.WindowsFoms.FeatureDragEventArgs> combined =
                        (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // Same compare-and-swap publish, against clusterableTextPinDragHandler.
                    current = Interlocked.CompareExchange(ref clusterableTextPinDragHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = clusterableTextPinDragHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<Events.WindowsFoms.FeatureDragEventArgs> remaining =
                        (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // Retries until the removal is applied to the list that is actually stored.
                    current = Interlocked.CompareExchange(ref clusterableTextPinDragHandler, remaining, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event EventHandler<Events.WindowsFoms.FeatureDragEventArgs> ClusterableTextPinDragEnd
        {
            add
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = clusterableTextPinDragEndHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<Events.WindowsFoms.FeatureDragEventArgs> combined =
                        (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // Same compare-and-swap publish, against clusterableTextPinDragEndHandler.
                    current = Interlocked.CompareExchange(ref clusterableTextPinDragEndHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> current = clusterableTextPinDragEndHandler;
                EventHandler<Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<Events.WindowsFoms.FeatureDragEventArgs> remaining =
                        (EventHandler<Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // Retries until the removal is applied to the list that is actually stored.
                    current = Interlocked.CompareExchange(ref clusterableTextPinDragEndHandler, remaining, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Pin1MouseOver keeps its subscribers in pin1MouseOverHandler and uses the same lock-free
        /// add and remove loop as the events above.
        /// </summary>
        public event EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> Pin1MouseOver
        {
            add
            {
                EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> current = pin1MouseOverHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> combined =
                        (EventHandler<Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // Stores combined only if pin1MouseOverHandler still equals previous; a
                    // concurrent change makes the loop rebuild from the returned value.
                    current = Interlocked.CompareExchange(ref pin1MouseOverHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> current = pin1MouseOverHandler;
                EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<Events.WindowsFoms.FeatureMouseEventArgs> remaining =
                        (EventHandler<Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // Removing a handler that was never added leaves the stored list as it was.
                    current = Interlocked.CompareExchange(ref pin1MouseOverHandler, remaining, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        #endregion Events
    }
}
