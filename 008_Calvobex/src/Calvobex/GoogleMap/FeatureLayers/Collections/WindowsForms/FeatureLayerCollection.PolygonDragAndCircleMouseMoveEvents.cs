/*
 * Lets callers subscribe to and unsubscribe from the polygon drag and circle mouse events of the
 * layer collection, with each event keeping its handlers in its own delegate field. Every add and
 * remove accessor runs the same lock-free loop: it reads the field, builds a new combined or
 * reduced delegate, and publishes it with Interlocked.CompareExchange only if the field still
 * holds the value it read. Delegates are immutable, so the field always holds a complete
 * invocation list. No lock object is shared between events.
 */
using System;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    using GoogleMap.FeatureLayers.Events.WindowsFoms;

    /// <summary>
    /// Вспомогательная коллекция слоёв элементов векторной графики Windows Forms.
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Пользовательские события векторных элементов Windows Forms

        #region Полигон

        /// <summary>
        /// Событие, возникающее при перетаскивании кнопкой мыши полигона.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> PolygonDrag
        {
            // Subscribing to PolygonDrag updates polygonDragHandler. The accessor never blocks;
            // it retries whenever another thread changes the field between the read and the
            // exchange.
            add
            {
                // The field is read once before the loop, and later iterations use the newer value
                // returned by CompareExchange instead of reading it again.
                EventHandler<FeatureDragEventArgs> current = polygonDragHandler, previous;
                do
                {
                    previous = current;
                    // Delegate.Combine returns the other operand when one is null, so the first
                    // subscriber becomes the whole list, and adding a null handler leaves the list
                    // unchanged.
                    var combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // Example: threads adding A and B both read null. The first exchange stores A
                    // and returns null, which ends that loop. The second returns A, which differs
                    // from its null, so it retries and stores A followed by B.
                    current = Interlocked.CompareExchange(ref polygonDragHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = polygonDragHandler, previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of the handler and returns the
                    // list unchanged when the handler is absent. It yields null once the final
                    // handler is removed.
                    var reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref polygonDragHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// Событие, возникающее в начале перетаскивания кнопкой мыши полигона.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> PolygonDragStart
        {
            // PolygonDragStart keeps its handlers in polygonDragStartHandler and uses the same retry
            // loop as PolygonDrag.
            add
            {
                EventHandler<FeatureDragEventArgs> current = polygonDragStartHandler, previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref polygonDragStartHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = polygonDragStartHandler, previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref polygonDragStartHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// Событие, возникающее после перетаскивания кнопкой мыши полигона.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> PolygonDragEnd
        {
            // PolygonDragEnd keeps its handlers in featureDragEnd.
            add
            {
                EventHandler<FeatureDragEventArgs> current = featureDragEnd, previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref featureDragEnd, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = featureDragEnd, previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref featureDragEnd, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        #endregion

        #region Круг

        /// <summary>
        /// Handlers for the circle mouse-leave event live in circleMouseLeaveHandler, apart from
        /// the move handlers, so a change to one event never makes the other retry.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> CircleMouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = circleMouseLeaveHandler, previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref circleMouseLeaveHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = circleMouseLeaveHandler, previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref circleMouseLeaveHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// CircleMouseMove stores its handlers in circleMouseMoveHandler under the same
        /// compare-and-swap rule.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> CircleMouseMove
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = circleMouseMoveHandler, previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref circleMouseMoveHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = circleMouseMoveHandler, previous;
                do
                {
                    previous = current;
                    // If a concurrent add lands first, this exchange fails and the removal is
                    // recomputed from the newer list, so that add is not lost.
                    var reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref circleMouseMoveHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        #endregion

        #endregion
    }
}
