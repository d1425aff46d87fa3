/*
 * Declares the pointer-over, pointer-leave and click events for clusterable text pins, with
 * separate over and leave events for pin clusters. Each add and remove accessor updates its
 * delegate field in a compare-and-swap retry loop instead of taking a lock. A handler added or
 * removed on one thread is therefore never overwritten by a concurrent change on another thread.
 * All five events use the same loop and differ only in the field and the event-args type.
 */
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Threading;
using Newtonsoft.Json;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.DataLayers.WindowsForms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {

        #region Events


        /// <summary>
        /// Raised for pointer-over on a pin cluster, not a single pin, so handlers receive cluster
        /// event args.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableTextPinClusterMouseOver
        {
            add
            {
                // Read the field once before looping; each failed swap then refreshes this
                // snapshot from the value CompareExchange returns.
                EventHandler<FeatureClusterMouseEventArgs> current = clusterableTextPinClusterMouseOverHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegates are immutable, so combining builds a new invocation list and
                    // leaves the stored one untouched. Combining with a null value gives back
                    // previous unchanged.
                    EventHandler<FeatureClusterMouseEventArgs> updated = previous + value;
                    // The swap happens only if the field still holds previous. Example: the field
                    // holds H and two threads add A and B at once. The first thread stores H+A.
                    // The second thread's swap sees H+A instead of H, gets H+A back, and retries
                    // to store H+A+B.
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusterMouseOverHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal uses the same snapshot-and-retry pattern as add, so a concurrent add is
                // never lost.
                EventHandler<FeatureClusterMouseEventArgs> current = clusterableTextPinClusterMouseOverHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Subtraction removes the last occurrence of value. If the handler is absent,
                    // previous comes back unchanged. Removing the only handler leaves null, so
                    // whoever raises the event must check for null.
                    EventHandler<FeatureClusterMouseEventArgs> updated = previous - value;
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusterMouseOverHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Cluster counterpart of the pointer-leave event, with the same cluster event args as the
        /// cluster pointer-over event.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableTextPinClusterMouseLeave
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterableTextPinClusterMouseLeaveHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseEventArgs> updated = previous + value;
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusterMouseLeaveHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterableTextPinClusterMouseLeaveHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseEventArgs> updated = previous - value;
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusterMouseLeaveHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Pointer-over for a single clusterable text pin, using per-feature mouse args rather than
        /// cluster args.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableTextPinMouseOver
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableTextPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Adding the same handler twice registers it twice, and it then runs twice per
                    // raise until it is removed twice.
                    EventHandler<FeatureMouseEventArgs> updated = previous + value;
                    current = Interlocked.CompareExchange(ref clusterableTextPinMouseOverHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableTextPinMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> updated = previous - value;
                    current = Interlocked.CompareExchange(ref clusterableTextPinMouseOverHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Single-pin pointer-leave, guarded by the same lock-free loop.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableTextPinMouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableTextPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> updated = previous + value;
                    current = Interlocked.CompareExchange(ref clusterableTextPinMouseLeaveHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableTextPinMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> updated = previous - value;
                    current = Interlocked.CompareExchange(ref clusterableTextPinMouseLeaveHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click events carry their own click args type, separate from the hover events.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> ClusterableTextPinMouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterableTextPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> updated = previous + value;
                    // If another thread changed the field since the snapshot, the returned value
                    // differs from previous and the loop recomputes from it.
                    current = Interlocked.CompareExchange(ref clusterableTextPinMouseClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
            // Unsubscribing runs the same retry loop, so it can be called from any thread while
            // other threads subscribe.
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterableTextPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // A failed swap discards updated; it is rebuilt from the fresh snapshot on the
                    // next pass.
                    EventHandler<FeatureMouseClickEventArgs> updated = previous - value;
                    current = Interlocked.CompareExchange(ref clusterableTextPinMouseClickHandler, updated, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        #endregion
    }
}
