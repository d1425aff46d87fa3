/*
 * Lets callers subscribe to and unsubscribe from five events: a line drag ending, and mouse move,
 * leave, click and double-click over area shapes. Each event is backed by its own delegate field,
 * which every accessor below reads and writes. Each add or remove accessor takes a snapshot of the
 * field and builds a new delegate from it. It then publishes that delegate with
 * Interlocked.CompareExchange only if the field still holds the snapshot. Otherwise it retries
 * with the newer value, so concurrent subscribers never lock and never lose each other's handlers.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;

#endregion

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Public Events

        /// <summary>
        /// Handlers for the end of a line drag live in polylineDragEndHandler, and both accessors
        /// update only that field.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> PolylineDragEnd
        {
            add
            {
                // Snapshot of the current invocation list; it is null while nobody is subscribed.
                EventHandler<FeatureDragEventArgs> current = polylineDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegates are immutable, so Combine builds a new list rather than changing
                    // the shared one. With a null previous it simply returns value.
                    var combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange returns what the field held before the call. That equals
                    // previous only when our combined delegate was stored. For example, if another
                    // thread stored handler B after we read A, we get B back and loop to combine
                    // onto B.
                    current = Interlocked.CompareExchange(ref polylineDragEndHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Removal starts from a fresh snapshot for the same reason as adding.
                EventHandler<FeatureDragEventArgs> current = polylineDragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    // Remove drops the last occurrence of value. If value was never added, it
                    // returns previous unchanged, so the exchange succeeds and nothing changes.
                    // Removing the only handler yields null.
                    var reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    // A failed exchange means the list changed underneath us, so the removal is
                    // redone against the value now stored.
                    current = Interlocked.CompareExchange(ref polylineDragEndHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// PolygonMouseMove subscribers are kept in the field featureMouseEnter. Any code raising
        /// this event must read that field.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> PolygonMouseMove
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = featureMouseEnter;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // Same retry rule as above: the loop ends only once the field held previous at
                    // the moment of the swap.
                    current = Interlocked.CompareExchange(ref featureMouseEnter, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = featureMouseEnter;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref featureMouseEnter, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// PolygonMouseLeave subscribers are kept in polygonMouseLeaveHandler.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> PolygonMouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = polygonMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref polygonMouseLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = polygonMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    // A handler added twice stays once after a single removal, because Remove
                    // takes out just one occurrence.
                    current = Interlocked.CompareExchange(ref polygonMouseLeaveHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Click subscribers use the click-specific argument type and are stored in
        /// featureMouseButtonClick.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> PolygonMouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = featureMouseButtonClick;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref featureMouseButtonClick, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = featureMouseButtonClick;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    // Loops until the reduced list is stored over an unchanged snapshot.
                    current = Interlocked.CompareExchange(ref featureMouseButtonClick, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Double-click subscribers are stored in featureMouseButtonDoubleClick, separate from the
        /// single-click list. A double-click therefore reaches only handlers registered here.
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> PolygonMouseDoubleClick
        {
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = featureMouseButtonDoubleClick;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref featureMouseButtonDoubleClick, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = featureMouseButtonDoubleClick;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    // Same compare-and-swap removal; a null result means no double-click handlers
                    // remain.
                    current = Interlocked.CompareExchange(ref featureMouseButtonDoubleClick, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        #endregion
    }
}
