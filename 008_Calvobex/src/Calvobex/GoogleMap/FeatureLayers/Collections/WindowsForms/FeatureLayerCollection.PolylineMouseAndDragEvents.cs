/*
 * Exposes five polyline mouse and drag events on the layer collection, each with custom add and
 * remove accessors over its own delegate field. Every accessor runs the same lock-free loop. It
 * snapshots the field, builds a new delegate with Delegate.Combine or Delegate.Remove, and
 * publishes it with Interlocked.CompareExchange. It retries until no other thread has changed the
 * field in between. Concurrent subscribers are therefore never lost, and no lock is held.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Newtonsoft.Json;

using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// The polyline events.
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {   
        /// <summary>
        /// Handlers for this event live in polylineMouseLeaveHandler; the other four events follow the
        /// identical pattern with their own fields.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> PolylineMouseLeave
        {
            add
            {
                // This snapshot seeds the loop; a stale read is harmless because the exchange
                // below detects it and retries.
                EventHandler<FeatureMouseEventArgs> current = polylineMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Combine never alters previous but returns a new invocation list, so code
                    // holding the old delegate is unaffected. If previous is null the result is
                    // just value, and if value is null it is previous. Adding the same handler
                    // twice lists it twice.
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // The field is replaced only if it still equals previous, and the call returns
                    // what the field held before. For example, another thread adds B between the
                    // read and this line, so current is B rather than null. The loop then repeats
                    // and combines value with B instead of discarding it.
                    current = Interlocked.CompareExchange(ref polylineMouseLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = polylineMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Remove drops the last occurrence of value and returns a new delegate. When
                    // value is absent the list comes back unchanged, and removing the only handler
                    // yields null. For example, A+B+A minus A gives A+B.
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // Same compare-and-retry as in add, so a concurrent add is kept rather than
                    // overwritten by the shorter list.
                    current = Interlocked.CompareExchange(ref polylineMouseLeaveHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click handlers use featureMouseClick and the same combine-and-exchange loop.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> PolylineMouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = featureMouseClick;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref featureMouseClick, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = featureMouseClick;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> reduced = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref featureMouseClick, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Double-click handlers are stored in featureMouseDoubleClick, apart from single-click
        /// ones.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> PolylineMouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = featureMouseDoubleClick;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref featureMouseDoubleClick, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = featureMouseDoubleClick;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> reduced = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref featureMouseDoubleClick, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Drag start and drag share the FeatureDragEventArgs type but keep separate fields,
        /// polylineDragStartHandler and polylineDragHandler, so a handler added to one is not in the
        /// other's list.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> PolylineDragStart
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = polylineDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref polylineDragStartHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = polylineDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref polylineDragStartHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Subscribing to both drag events needs two add calls; removing from one leaves the other
        /// untouched.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> PolylineDrag
        {
            add
            {
                EventHandler<FeatureDragEventArgs> current = polylineDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref polylineDragHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureDragEventArgs> current = polylineDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref polylineDragHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
