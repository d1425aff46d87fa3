/*
 * Lets host code subscribe to and unsubscribe from click, double-click, drag-start, drag and
 * drag-end notifications on this layer collection, each kept in its own delegate field. Every
 * accessor uses the same lock-free loop: it reads the field, builds a new delegate with
 * Delegate.Combine or Delegate.Remove, and installs it with Interlocked.CompareExchange only if
 * the field still holds the value that was read. If another thread changed the field first, the
 * loop retries with the newer value, so no concurrent subscription is lost. The three drag events
 * share FeatureDragEventArgs but each has its own field, so a handler on one never receives
 * another's notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections;
using Calvobex.GoogleMap.Properties;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// 特征数据图层集合
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        /// <summary>
        /// 点击事件
        /// </summary>
        public event EventHandler<FeatureMouseClickEventArgs> ClusterableIconPinMouseClick
        {
            // Subscribing the same handler twice adds two entries, so it is invoked twice per
            // notification; adding null leaves the list unchanged because Delegate.Combine returns
            // the other operand.
            add
            {
                // This snapshot starts the loop; later passes reuse the value CompareExchange
                // returns instead of reading the field again.
                EventHandler<FeatureMouseClickEventArgs> current = clusterableIconPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegates are immutable, so Combine builds a new invocation list and leaves
                    // the snapshot untouched; a thread already invoking the old list is not
                    // disturbed.
                    EventHandler<FeatureMouseClickEventArgs> combined = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange writes combined only when the field still equals previous,
                    // and always returns what it found. Example: threads adding A and B both read
                    // null; the first installs A and gets null back, so it stops; the second gets
                    // A back, which differs from null, so it retries and installs A+B.
                    current = Interlocked.CompareExchange(ref clusterableIconPinMouseClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Removing a handler that was never added leaves the list as it was, and removing the
            // last handler sets the field to null.
            remove
            {
                EventHandler<FeatureMouseClickEventArgs> current = clusterableIconPinMouseClickHandler;
                EventHandler<FeatureMouseClickEventArgs> previous;
                do
                {
                    previous = current;
                    // Delegate.Remove takes out only the last matching occurrence, so a handler
                    // subscribed twice stays once after one removal.
                    EventHandler<FeatureMouseClickEventArgs> removed = (EventHandler<FeatureMouseClickEventArgs>)Delegate.Remove(previous, value);
                    // A mismatch here means another thread subscribed or unsubscribed in between;
                    // the retry removes from that newer list so its change is kept.
                    current = Interlocked.CompareExchange(ref clusterableIconPinMouseClickHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// 双击事件
        /// </summary>
        public event EventHandler<FeatureMouseDoubleClickEventArgs> ClusterableIconPinMouseDoubleClick
        {
            // Same compare-and-swap loop as the click event, applied to
            // clusterableIconPinMouseDoubleClickHandler.
            add
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterableIconPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> combined = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinMouseDoubleClickHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Unsubscribes from the double-click list with the same retry-until-unchanged loop.
            remove
            {
                EventHandler<FeatureMouseDoubleClickEventArgs> current = clusterableIconPinMouseDoubleClickHandler;
                EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureMouseDoubleClickEventArgs> removed = (EventHandler<FeatureMouseDoubleClickEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinMouseDoubleClickHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// 拖动开始事件
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableIconPinDragStart
        {
            // Adds to clusterableIconPinDragStartHandler, the first of the three drag fields; the loop retries
            // until no other thread has changed the field since it was read.
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinDragStartHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Removes from clusterableIconPinDragStartHandler only; a handler also attached to the drag or drag-end
            // events stays attached there.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinDragStartHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// 拖动事件
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableIconPinDrag
        {
            // Adds to clusterableIconPinDragHandler; because the event takes the same argument type as drag start
            // and end, one method can be attached to all three.
            add
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconPinDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinDragHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Removes from clusterableIconPinDragHandler with the same loop, leaving the field null once its last
            // handler is gone.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = clusterableIconPinDragHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinDragHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// 拖动结束事件
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> ClusterableIconPinDragEnd
        {
            // Adds to dragEndHandler, the last of the three drag fields, using the same
            // compare-and-swap loop.
            add
            {
                EventHandler<FeatureDragEventArgs> current = dragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref dragEndHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Removes from dragEndHandler; the loop exits only after its own CompareExchange has
            // succeeded.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = dragEndHandler;
                EventHandler<FeatureDragEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref dragEndHandler, removed, previous);
                }
                while ((object)current != (object)previous);
            }
        }
    }
}
