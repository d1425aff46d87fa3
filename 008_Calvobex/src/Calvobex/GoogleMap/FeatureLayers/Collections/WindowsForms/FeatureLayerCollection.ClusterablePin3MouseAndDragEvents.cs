/*
 * Keeps five independent handler lists for pin events, each in its own backing field, and lets
 * subscribers be added or removed without taking a lock. Every add and remove accessor follows one
 * pattern: take a snapshot of the field, build a new delegate list from it with Delegate.Combine
 * or Delegate.Remove, and store that list with Interlocked.CompareExchange only if the field still
 * holds the snapshot, retrying otherwise. No accessor touches another event's field, so the events
 * share no state and need no call order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// Custom accessors make each change to clusterablePin3MouseLeaveHandler a single atomic
        /// swap of a whole immutable delegate list, so a thread reading the field during a
        /// subscription sees either the old list or the new one, never a half-built one.
        /// </summary>
        public event System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> ClusterablePin3MouseLeave
        {
            add
            {
                // This snapshot is only a first guess; if another thread changes the field before
                // the swap, the loop takes that newer value and tries again.
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> current = clusterablePin3MouseLeaveHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Combine leaves previous untouched and returns a new list with value
                    // appended; a null previous yields value itself, a null value yields previous
                    // unchanged, and a handler already present is appended again, so it will run
                    // twice.
                    var combined = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange writes combined only if the field still holds previous, and
                    // returns what the field held beforehand. Example: thread one snapshots [A]
                    // and builds [A, B]; thread two swaps in [A, C] first; thread one's exchange
                    // returns [A, C], the loop condition holds, and it retries to produce [A, C,
                    // B], so neither subscription is lost.
                    current = Interlocked.CompareExchange(ref clusterablePin3MouseLeaveHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Mirrors add, so a removal racing with an add on another thread cannot overwrite it
            // and both changes end up in the field.
            remove
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> current = clusterablePin3MouseLeaveHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs> previous;
                do
                {
                    previous = current;
                    // Remove drops only the last occurrence of value: [A, B, A] minus A gives [A,
                    // B]. Removing the only handler gives null, and removing one that is absent,
                    // or null, returns previous itself, so the exchange stores the same list and
                    // the loop ends on its first pass.
                    var reduced = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3MouseLeaveHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same pattern as the mouse-leave event, but over clusterablePin3MouseClickHandler, so
        /// click subscribers stay apart from every other list.
        /// </summary>
        public event System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> ClusterablePin3MouseClick
        {
            add
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> current = clusterablePin3MouseClickHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3MouseClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> current = clusterablePin3MouseClickHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3MouseClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Double-click handlers get their own field; subscribing here does not add the handler to
        /// the click list above, so a host that wants both must subscribe to both.
        /// </summary>
        public event System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> ClusterablePin3MouseDoubleClick
        {
            add
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> current = clusterablePin3MouseDoubleClickHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3MouseDoubleClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> current = clusterablePin3MouseDoubleClickHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3MouseDoubleClickHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Shares its argument type with ClusterablePin3Drag yet writes only
        /// clusterablePin3DragStartHandler, so one handler method can be attached to both events
        /// and then sits in two independent lists, each removed from separately.
        /// </summary>
        public event System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> ClusterablePin3DragStart
        {
            add
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> current = clusterablePin3DragStartHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3DragStartHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> current = clusterablePin3DragStartHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3DragStartHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Works on clusterablePin3DragHandler; as with every event here, an add and a remove of
        /// the same handler racing on different threads take effect in whichever order their
        /// exchanges succeed.
        /// </summary>
        public event System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> ClusterablePin3Drag
        {
            add
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> current = clusterablePin3DragHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    var combined = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3DragHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> current = clusterablePin3DragHandler;
                System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    var reduced = (System.EventHandler<Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms.FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterablePin3DragHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
