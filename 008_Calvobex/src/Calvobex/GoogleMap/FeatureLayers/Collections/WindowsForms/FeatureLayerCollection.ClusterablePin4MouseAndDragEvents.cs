/*
 * Keeps the handler lists for the clusterable-pin notifications of the feature layer collection,
 * one private delegate field per event. Mouse leave updates its field without a lock, through a
 * compare-and-swap retry loop. Click, double-click, drag-start and drag all take one shared lock,
 * so their adds and removes run one at a time. Those locked events hold each handler at most once,
 * while mouse leave accepts the same handler repeatedly.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.Maps.WindowsForms;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// The lock shared by the click, double-click, drag-start and drag events below.
        /// </summary>
        private readonly object dvb = new object();

        public event EventHandler<FeatureMouseEventArgs> ClusterablePin4MouseLeave
        {
            add
            {
                // The loop starts from a snapshot of the field and builds the new list from it,
                // publishing only if no other thread replaced the field meanwhile.
                EventHandler<FeatureMouseEventArgs> current = this.clusterablePin4MouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(original, value);
                    // CompareExchange returns the field's prior value, and a mismatch with the
                    // snapshot means another thread won, so the loop retries on the newer list.
                    // Example: this thread reads H1, another publishes H1+H2, this exchange
                    // returns H1+H2, and the retry combines onto it so H2 survives.
                    current = Interlocked.CompareExchange(ref this.clusterablePin4MouseLeaveHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            remove
            {
                EventHandler<FeatureMouseEventArgs> current = this.clusterablePin4MouseLeaveHandler;
                EventHandler<FeatureMouseEventArgs> original;
                do
                {
                    original = current;
                    // Delegate.Remove drops the last occurrence of the handler and returns the
                    // list unchanged when the handler is absent, so an unknown handler finishes in
                    // one pass; removing the only handler leaves the field null.
                    EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.clusterablePin4MouseLeaveHandler, reduced, original);
                }
                while ((object)current != (object)original);
            }
        }
        public event EventHandler<FeatureMouseClickEventArgs> ClusterablePin4MouseClick
        {
            add
            {
                // The same lock guards all four locked events, so a change to one waits on changes
                // to any other.
                lock (this.dvb)
                {
                    // Delegate equality compares target and method, so adding the same method on
                    // the same instance again is ignored and it runs once per raise.
                    if (this.clusterablePin4MouseClickHandler == null || !this.clusterablePin4MouseClickHandler.GetInvocationList().Contains(value))
                    {
                        this.clusterablePin4MouseClickHandler += value;
                    }
                }
            }
            remove
            {
                lock (this.dvb)
                {
                    // A null, missing or already-removed handler leaves the list as it is.
                    if (value != null && this.clusterablePin4MouseClickHandler != null && this.clusterablePin4MouseClickHandler.GetInvocationList().Contains(value))
                    {
                        this.clusterablePin4MouseClickHandler -= value;
                    }
                }
            }
        }
        public event EventHandler<FeatureMouseDoubleClickEventArgs> ClusterablePin4MouseDoubleClick
        {
            add
            {
                lock (this.dvb)
                {
                    if (this.clusterablePin4MouseDoubleClickHandler == null || !this.clusterablePin4MouseDoubleClickHandler.GetInvocationList().Contains(value))
                    {
                        this.clusterablePin4MouseDoubleClickHandler += value;
                    }
                }
            }
            remove
            {
                lock (this.dvb)
                {
                    if (value != null && this.clusterablePin4MouseDoubleClickHandler != null && this.clusterablePin4MouseDoubleClickHandler.GetInvocationList().Contains(value))
                    {
                        this.clusterablePin4MouseDoubleClickHandler -= value;
                    }
                }
            }
        }
        public event EventHandler<FeatureDragEventArgs> ClusterablePin4DragStart
        {
            add
            {
                lock (this.dvb)
                {
                    if (this.clusterablePin4DragStartHandler == null || !this.clusterablePin4DragStartHandler.GetInvocationList().Contains(value))
                    {
                        this.clusterablePin4DragStartHandler += value;
                    }
                }
            }
            remove
            {
                lock (this.dvb)
                {
                    if (value != null && this.clusterablePin4DragStartHandler != null && this.clusterablePin4DragStartHandler.GetInvocationList().Contains(value))
                    {
                        this.clusterablePin4DragStartHandler -= value;
                    }
                }
            }
        }
        /// <summary>
        /// Drag-start and drag share the argument type but keep separate handler fields, so a
        /// handler added to one is not called for the other.
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterablePin4Drag
        {
            add
            {
                lock (this.dvb)
                {
                    if (this.clusterablePin4DragHandler == null || !this.clusterablePin4DragHandler.GetInvocationList().Contains(value))
                    {
                        this.clusterablePin4DragHandler += value;
                    }
                }
            }
            remove
            {
                lock (this.dvb)
                {
                    if (value != null && this.clusterablePin4DragHandler != null && this.clusterablePin4DragHandler.GetInvocationList().Contains(value))
                    {
                        this.clusterablePin4DragHandler -= value;
                    }
                }
            }
        }
    }
}
