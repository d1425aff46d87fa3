/*
 * Keeps five separate delegate lists, one for each text-pin event: drag, drag end, clustering
 * begin, clustering end and cluster-marker click. Each list is updated with a lock-free read,
 * combine and swap loop, so subscriptions made at the same moment from different threads cannot
 * overwrite each other. Each add and remove pair touches only its own field, and the events share
 * no state.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// A <see cref="FeatureLayer"/> instance container.
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Occurs while the text pin is dragged.
        /// </summary>
        [Category(Constants.EventColumnName)]
        [Description("Occurs while the text pin is dragged.")]
        public event EventHandler<FeatureDragEventArgs> TextPinDrag
        {
            // Adding uses an optimistic loop: read the current list, build a new list, and publish
            // it only if the field still holds the list that was read.
            add
            {
                // The field is read once before the loop. Later passes reuse the value that
                // CompareExchange returned, so no second read is needed.
                EventHandler<FeatureDragEventArgs> current = textPinDragHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    // Delegate.Combine never changes the existing list; it returns a new one with
                    // value appended. A null value leaves the list as it was, and a handler added
                    // twice appears twice and runs twice.
                    var combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(original, value);
                    // CompareExchange writes combined only if the field still equals original, and
                    // it always returns what the field held. Example: thread A reads [X], then
                    // thread B publishes [X, B]. A's exchange fails and returns [X, B], which
                    // differs from [X], so A loops and publishes [X, B, A] instead of dropping B.
                    current = Interlocked.CompareExchange(ref textPinDragHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Removal mirrors the add loop, so an add or remove racing on the same event is
            // retried rather than lost.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = textPinDragHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    // Delegate.Remove takes out only the last occurrence of value. Removing a
                    // handler that is not subscribed returns the list unchanged, and removing the
                    // only handler yields null, which leaves the event with no subscribers.
                    var reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref textPinDragHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when dragging the text pin ends.
        /// </summary>
        [Category(Constants.EventColumnName)]
        [Description("Occurs when dragging the text pin ends.")]
        public event EventHandler<FeatureDragEventArgs> TextPinDragEnd
        {
            // This is the same compare-and-swap add as TextPinDrag but on textPinDragEndHandler, so
            // drag-end subscribers are kept apart from drag subscribers even though both use
            // FeatureDragEventArgs.
            add
            {
                EventHandler<FeatureDragEventArgs> current = textPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    var combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref textPinDragEndHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Removing a drag-end handler never touches textPinDragHandler, so drag subscribers
            // are unaffected.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = textPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    var reduced = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref textPinDragEndHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs before the text pin is clustered.
        /// </summary>
        [Category(Constants.EventColumnName)]
        [Description("Occurs before the text pin is clustered.")]
        public event EventHandler<FeatureClusteringEventArgs> ClusterableTextPinClusteringBegin
        {
            // The loop ends after one pass when no other thread changed the field in between; it
            // repeats only when another update got there first.
            add
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterableTextPinClusteringBeginHandler;
                EventHandler<FeatureClusteringEventArgs> original;
                do
                {
                    original = current;
                    var combined = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusteringBeginHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Unsubscribing from clustering begin changes only
            // clusterableTextPinClusteringBeginHandler; a handler also attached to clustering end
            // stays attached there.
            remove
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterableTextPinClusteringBeginHandler;
                EventHandler<FeatureClusteringEventArgs> original;
                do
                {
                    original = current;
                    var reduced = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusteringBeginHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs after the text pin is clustered.
        /// </summary>
        [Category(Constants.EventColumnName)]
        [Description("Occurs after the text pin is clustered.")]
        public event EventHandler<FeatureClusteringEventArgs> ClusterableTextPinClusteringEnd
        {
            // Begin and end subscriptions live in separate fields, so subscribing to one never
            // changes the other's list.
            add
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterableTextPinClusteringEndHandler;
                EventHandler<FeatureClusteringEventArgs> original;
                do
                {
                    original = current;
                    var combined = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusteringEndHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Removal retries until the swap succeeds against the list it read, so a handler added
            // meanwhile by another thread survives the removal.
            remove
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterableTextPinClusteringEndHandler;
                EventHandler<FeatureClusteringEventArgs> original;
                do
                {
                    original = current;
                    var reduced = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusteringEndHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs after the cluster marker (inside text pin) is clicked.
        /// </summary>
        [Category(Constants.EventColumnName)]
        [Description("Occurs after the cluster marker (inside text pin) is clicked.")]
        public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterableTextPinClusterMouseClick
        {
            // The click event uses the same loop with FeatureClusterMouseClickEventArgs, and its
            // list is independent of the clustering events.
            add
            {
                EventHandler<FeatureClusterMouseClickEventArgs> current = clusterableTextPinClusterMouseClickHandler;
                EventHandler<FeatureClusterMouseClickEventArgs> original;
                do
                {
                    original = current;
                    var combined = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusterMouseClickHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                EventHandler<FeatureClusterMouseClickEventArgs> current = clusterableTextPinClusterMouseClickHandler;
                EventHandler<FeatureClusterMouseClickEventArgs> original;
                do
                {
                    original = current;
                    var reduced = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove(original, value);
                    // Example: with the list [H, H], removing H once publishes [H], so the handler
                    // stays subscribed until it is removed a second time.
                    current = Interlocked.CompareExchange(ref clusterableTextPinClusterMouseClickHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }
    }
}
