/*
 * Publishes five events from the layer collection: clustering begin and end, and mouse click,
 * hover and leave on a cluster. Each event keeps its subscribers in its own delegate field and
 * replaces the default accessors with a compare-and-swap loop, so concurrent subscribe and
 * unsubscribe calls on different threads cannot overwrite each other's changes. Begin and end
 * share FeatureClusteringEventArgs, hover and leave share FeatureClusterMouseEventArgs, and click
 * uses FeatureClusterMouseClickEventArgs. The accessors take no lock and need no particular call
 * order.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    #region << FeatureLayerCollection >>
    /// <summary>
    /// A collection of <see cref="FeatureLayer"/> objects.
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Subscribers are held in clusterablePin2ClusteringBeginHandler, and a null field means nobody is
        /// subscribed, since removing the only handler stores null.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterablePin2ClusteringBegin
        {
            add
            {
                // Both locals are reassigned on every pass of the loop, so their null starting
                // values are never used.
                EventHandler<FeatureClusteringEventArgs> handler = null;
                EventHandler<FeatureClusteringEventArgs> comparand = null;
                do
                {
                    // Takes a snapshot of the current subscriber list; delegates are immutable, so
                    // the snapshot stays the same even if another thread replaces the field.
                    comparand = clusterablePin2ClusteringBeginHandler;
                    // Combine builds a new delegate instead of editing the snapshot, and with a
                    // null snapshot it returns value itself. Example: the field holds A and B is
                    // added, giving A+B; if another thread stored A+C meanwhile, CompareExchange
                    // returns A+C, which is not A, so the loop runs again and stores A+C+B.
                    handler = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusteringBeginHandler, handler, comparand) != (object)comparand);
            }
            remove
            {
                EventHandler<FeatureClusteringEventArgs> handler = null;
                EventHandler<FeatureClusteringEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusteringBeginHandler;
                    // Remove drops the last occurrence of value from the list and returns the
                    // snapshot unchanged if value is absent; removing the only subscriber yields
                    // null. The swap retries as in add, so a remove never discards a concurrent
                    // add.
                    handler = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusteringBeginHandler, handler, comparand) != (object)comparand);
            }
        }

        /// <summary>
        /// Uses the same lock-free pattern as ClusterablePin2ClusteringBegin, backed by
        /// clusterablePin2ClusteringEndHandler, with the same event-args type.
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterablePin2ClusteringEnd
        {
            add
            {
                EventHandler<FeatureClusteringEventArgs> handler = null;
                EventHandler<FeatureClusteringEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusteringEndHandler;
                    handler = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusteringEndHandler, handler, comparand) != (object)comparand);
            }
            remove
            {
                EventHandler<FeatureClusteringEventArgs> handler = null;
                EventHandler<FeatureClusteringEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusteringEndHandler;
                    handler = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusteringEndHandler, handler, comparand) != (object)comparand);
            }
        }

        /// <summary>
        /// Click subscribers live in clusterablePin2ClusterMouseClickHandler; the accessors repeat the retry loop
        /// used for the clustering events.
        /// </summary>
        public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterablePin2ClusterMouseClick
        {
            add
            {
                EventHandler<FeatureClusterMouseClickEventArgs> handler = null;
                EventHandler<FeatureClusterMouseClickEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusterMouseClickHandler;
                    handler = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusterMouseClickHandler, handler, comparand) != (object)comparand);
            }
            remove
            {
                EventHandler<FeatureClusterMouseClickEventArgs> handler = null;
                EventHandler<FeatureClusterMouseClickEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusterMouseClickHandler;
                    handler = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusterMouseClickHandler, handler, comparand) != (object)comparand);
            }
        }

        /// <summary>
        /// Hover subscribers live in clusterablePin2ClusterMouseOverHandler, typed with
        /// FeatureClusterMouseEventArgs like the leave event below.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterablePin2ClusterMouseOver
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> handler = null;
                EventHandler<FeatureClusterMouseEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusterMouseOverHandler;
                    handler = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusterMouseOverHandler, handler, comparand) != (object)comparand);
            }
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> handler = null;
                EventHandler<FeatureClusterMouseEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusterMouseOverHandler;
                    handler = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusterMouseOverHandler, handler, comparand) != (object)comparand);
            }
        }

        /// <summary>
        /// Leave subscribers live in clusterablePin2ClusterMouseLeaveHandler.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterablePin2ClusterMouseLeave
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> handler = null;
                EventHandler<FeatureClusterMouseEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusterMouseLeaveHandler;
                    handler = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusterMouseLeaveHandler, handler, comparand) != (object)comparand);
            }
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> handler = null;
                EventHandler<FeatureClusterMouseEventArgs> comparand = null;
                do
                {
                    comparand = clusterablePin2ClusterMouseLeaveHandler;
                    // If value was never added, Remove hands back the snapshot itself, so an
                    // uncontended pass writes the same delegate back and the loop ends at once.
                    handler = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(comparand, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref clusterablePin2ClusterMouseLeaveHandler, handler, comparand) != (object)comparand);
            }
        }
    }
    #endregion
}
