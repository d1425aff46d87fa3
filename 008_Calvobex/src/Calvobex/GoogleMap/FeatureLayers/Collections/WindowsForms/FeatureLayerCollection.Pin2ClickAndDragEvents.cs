/*
 * Exposes five pin events (click, double-click, drag start, drag and drag end) whose add and
 * remove accessors keep their handlers in delegate fields through two lock-free helpers. Each
 * accessor passes its own field by reference to CombineHandler or RemoveHandler, and these retry a
 * compare-and-swap until no other thread changed the field between the read and the write.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Newtonsoft.Json.Linq;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.FeatureLayers.Events;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        public event EventHandler<Events.WindowsFoms.FeatureMouseClickEventArgs> Pin2MouseClick
        {
            // Each event must pass its own field, because two events given the same field would
            // share one handler list.
            add { CombineHandler(ref pin2MouseClickHandler, value); }
            remove { RemoveHandler(ref pin2MouseClickHandler, value); }
        }

        public event EventHandler<Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> Pin2MouseDoubleClick
        {
            add { CombineHandler(ref pin2MouseDoubleClickHandler, value); }
            remove { RemoveHandler(ref pin2MouseDoubleClickHandler, value); }
        }

        public event EventHandler<Events.WindowsFoms.FeatureDragEventArgs> Pin2DragStart
        {
            add { CombineHandler(ref pin2DragStartHandler, value); }
            remove { RemoveHandler(ref pin2DragStartHandler, value); }
        }

        public event EventHandler<Events.WindowsFoms.FeatureDragEventArgs> Pin2Drag
        {
            add { CombineHandler(ref pin2DragHandler, value); }
            remove { RemoveHandler(ref pin2DragHandler, value); }
        }

        public event EventHandler<Events.WindowsFoms.FeatureDragEventArgs> Pin2DragEnd
        {
            add { CombineHandler(ref pin2DragEndHandler, value); }
            remove { RemoveHandler(ref pin2DragEndHandler, value); }
        }

        private static void CombineHandler<T>(ref T field, T value) where T : class
        {
            T current = field;
            T previous;
            do
            {
                previous = current;
                // T is constrained only to class, so the value goes through object to reach
                // Delegate. Combine returns value alone when previous is null.
                T combined = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
                // The field is written only if it still holds previous. The call returns the value
                // found there, so a concurrent change makes the loop retry from that newer list.
                current = Interlocked.CompareExchange(ref field, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        private static void RemoveHandler<T>(ref T field, T value) where T : class
        {
            T current = field;
            T previous;
            do
            {
                previous = current;
                // Removing a handler that is not registered returns previous unchanged, and
                // removing the only handler leaves null.
                T remaining = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
                current = Interlocked.CompareExchange(ref field, remaining, previous);
            }
            while ((object)current != (object)previous);
        }
    }
}
