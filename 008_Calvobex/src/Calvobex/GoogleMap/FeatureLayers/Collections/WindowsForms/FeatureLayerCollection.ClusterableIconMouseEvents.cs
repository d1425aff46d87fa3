/*
 * Keeps five mouse events on clustered map icons, two for clusters and three for single icons,
 * each in its own multicast delegate field. Every add and remove accessor uses the same lock-free
 * steps: read the field, build a new delegate with the handler added or removed, and publish it
 * with Interlocked.CompareExchange only if the field still holds the value that was read.
 * Delegates are immutable, so code already holding an older invocation list is not affected by a
 * later change, and no lock is taken.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.Features;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region Xxxx Events
        /// <summary>
        /// Handlers for the cluster hover event build up in clusterMouseOverHandler.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableIconClusterMouseOver
        {
            add
            {
                // The field is read only once, before the loop; each retry instead uses the value
                // CompareExchange returned, which is what the field held at the moment of the
                // exchange.
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseOverHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Combine does not change previous; it returns a new list with value
                    // appended. If previous is null the result is value itself, and if value is
                    // null the result is previous, so subscribing null leaves the list as it was.
                    EventHandler<FeatureClusterMouseEventArgs> combined = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value);
                    // The field is replaced only if it still equals previous. Example: threads
                    // adding A and B both read null. A's exchange succeeds and returns null, so
                    // its loop ends. B's exchange returns A, so B loops, combines A with B and
                    // stores the list of two handlers.
                    current = Interlocked.CompareExchange(ref clusterMouseOverHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseOverHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last occurrence of value, so a handler added twice
                    // needs two removals. Removing the only handler gives null. Removing a handler
                    // that is not in the list returns previous unchanged, and the loop still ends
                    // after one exchange.
                    EventHandler<FeatureClusterMouseEventArgs> reduced = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterMouseOverHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// The same retry loop runs over clusterMouseAtHandler, so subscriptions to the cluster
        /// leave event stay apart from those of the cluster hover event.
        /// </summary>
        public event EventHandler<FeatureClusterMouseEventArgs> ClusterableIconClusterMouseLeave
        {
            add
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseAtHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseEventArgs> combined = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value);
                    // If another thread changed the field in the meantime, the exchange writes
                    // nothing. The retry then combines with the newer list, so no subscription
                    // made at the same time is lost.
                    current = Interlocked.CompareExchange(ref clusterMouseAtHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseAtHandler;
                EventHandler<FeatureClusterMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureClusterMouseEventArgs> reduced = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterMouseAtHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Hover handlers for a single icon take FeatureMouseEventArgs and are held in clusterableIconMouseOverHandler, updated
        /// by the same loop.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableIconMouseOver
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableIconMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // ReferenceEquals compares delegate identity, not the contents of the
                    // invocation lists, so any replacement of the field forces another pass, even
                    // one with an equal list.
                    current = Interlocked.CompareExchange(ref clusterableIconMouseOverHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableIconMouseOverHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Removing from a field that is already null makes Remove return null, so the
                    // exchange stores null again and the loop exits at once.
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconMouseOverHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Leave handlers for a single icon are kept in clusterableIconMouseLeaveHandler, separate from the
        /// hover handlers in clusterableIconMouseOverHandler.
        /// </summary>
        public event EventHandler<FeatureMouseEventArgs> ClusterableIconMouseLeave
        {
            add
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableIconMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconMouseLeaveHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = clusterableIconMouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconMouseLeaveHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Click subscriptions carry FeatureMouseClickEventArgs and are held in
        /// clusterableIconMouseClickHandler.
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> ClusterableIconMouseClick
        {
            add
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterableIconMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    // Each retry starts from the latest value of the field, so the final list
                    // reflects every add and remove that has finished on any thread.
                    current = Interlocked.CompareExchange(ref clusterableIconMouseClickHandler, combined, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterableIconMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseClickEventArgs> reduced = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconMouseClickHandler, reduced, previous);
                }
                while (!ReferenceEquals(current, previous));
            }
        }
        #endregion Xxxx Events
    }
}
