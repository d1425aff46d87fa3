/*
 * Keeps the host application's handlers for five events on the layer collection: three for icon
 * pin drags (start, move, end) and two for icon pin clustering (begin, end). Each event keeps its
 * handler list in its own delegate field of this partial class. The add and remove accessors never
 * change a handler list in place. Instead, each one builds a new delegate and swaps it into the
 * field with a compare-and-swap loop. This way, handlers added or removed from different threads
 * at the same moment are not lost, and code that reads a field always gets a complete list.
 */
#nullable disable
using Calvobex.GoogleMap.DataLayers.WindowsForms;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
    /// <summary>
    /// 要素レイヤを格納するコレクションです。<br/>
    /// [<see cref="GoogleMap"/> >> <see cref="FeatureLayerManager"/> >> <strong>[<see cref="FeatureLayerCollection"/>]</strong> >> <see cref="FeatureLayer"/> >> <see cref="Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections.Pin2Collection"/> >> <see cref="Calvobex.GoogleMap.Features.WindowsForms.MarkerFeatures.PinFeatures.Pin2Feature"/>]
    /// </summary>
    public sealed partial class FeatureLayerCollection : LayerCollection
    {
        #region アイコンピンドラッグイベント

        /// <summary>
        /// このレイヤ コレクションにあるアイコンピンのいずれかが<br/>
        /// ドラッグ開始時
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> IconPinDragStart
        {
            // Adds the handler without a lock. It reads the field, builds a combined delegate, and
            // stores it only if the field still holds the value that was read. Otherwise it tries
            // again.
            add
            {
                // Reads the field once before the loop. Later passes reuse the value that
                // CompareExchange returns, so the field is not read again.
                EventHandler<FeatureDragEventArgs> current = iconPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    // Delegates cannot be changed, so Combine returns a new delegate and leaves
                    // original as it was. If value is null, the result is original itself, and the
                    // loop stores the same list again.
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(original, value);
                    // CompareExchange returns what the field held before the call. For example,
                    // the field holds A, and another thread stores A+B after A was read. The swap
                    // of A+C then fails and returns A+B. A+B no longer equals A, so the loop runs
                    // again and stores A+B+C.
                    current = Interlocked.CompareExchange(ref iconPinDragStartHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Removes the handler with the same swap loop. If the handler was never added, Remove
            // returns original, and the loop writes it back and ends.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = iconPinDragStartHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    // If the handler was added twice, Remove takes out only its last occurrence,
                    // so it is still called once. Removing the only handler returns null.
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref iconPinDragStartHandler, removed, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// このレイヤ コレクションにあるアイコンピンのいずれかが<br/>
        /// ドラッグ中
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> IconPinDrag
        {
            // Uses the same add loop as IconPinDragStart, but with its own field. Drag-move
            // subscribers are kept apart from drag-start and drag-end subscribers.
            add
            {
                EventHandler<FeatureDragEventArgs> current = iconPinDragHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref iconPinDragHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Removes from the drag-move list only. The other events keep their handlers.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = iconPinDragHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref iconPinDragHandler, removed, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// このレイヤ コレクションにあるアイコンピンのいずれかが<br/>
        /// ドラッグ終了時
        /// </summary>
        public event EventHandler<FeatureDragEventArgs> IconPinDragEnd
        {
            // The drag-end handler list is kept in the field iconPinDragEndHandler. Adding follows the same read,
            // combine and compare-exchange steps as the other events.
            add
            {
                EventHandler<FeatureDragEventArgs> current = iconPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(original, value);
                    // A failed exchange loads the newer list into current, so the next pass
                    // combines with it instead of the stale copy.
                    current = Interlocked.CompareExchange(ref iconPinDragEndHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Removal from the drag-end list ends after one pass unless another thread changed iconPinDragEndHandler
            // in the meantime.
            remove
            {
                EventHandler<FeatureDragEventArgs> current = iconPinDragEndHandler;
                EventHandler<FeatureDragEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref iconPinDragEndHandler, removed, original);
                }
                while ((object)current != (object)original);
            }
        }

        #endregion アイコンピンドラッグイベント
        #region クラスタリング可能なアイコンピンクラスタリングイベント

        /// <summary>
        /// このレイヤ コレクションにあるアイコンピンのいずれかが<br/>
        /// クラスタリング開始時
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterableIconPinClusteringBegin
        {
            // The clustering events use FeatureClusteringEventArgs instead of
            // FeatureDragEventArgs. Otherwise, the accessor logic is the same as for the drag
            // events.
            add
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterableIconPinClusteringBeginHandler;
                EventHandler<FeatureClusteringEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureClusteringEventArgs> combined = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(original, value);
                    // Adding the same handler twice puts it in the list twice, so it runs twice
                    // when the event is raised.
                    current = Interlocked.CompareExchange(ref clusterableIconPinClusteringBeginHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Removing from the clustering-begin list does not touch the clustering-end list,
            // which has its own field.
            remove
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterableIconPinClusteringBeginHandler;
                EventHandler<FeatureClusteringEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureClusteringEventArgs> removed = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinClusteringBeginHandler, removed, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// このレイヤ コレクションにあるアイコンピンのいずれかが<br/>
        /// クラスタリング終了時
        /// </summary>
        public event EventHandler<FeatureClusteringEventArgs> ClusterableIconPinClusteringEnd
        {
            // Adds to the clustering-end list. Handlers for begin and end can be added in any
            // order.
            add
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterableIconPinClusteringEndHandler;
                EventHandler<FeatureClusteringEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureClusteringEventArgs> combined = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinClusteringEndHandler, combined, original);
                }
                while ((object)current != (object)original);
            }
            // Ends the same way as the other removers. The loop repeats only while another thread
            // keeps replacing clusterableIconPinClusteringEndHandler between the read and the
            // swap.
            remove
            {
                EventHandler<FeatureClusteringEventArgs> current = clusterableIconPinClusteringEndHandler;
                EventHandler<FeatureClusteringEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<FeatureClusteringEventArgs> removed = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref clusterableIconPinClusteringEndHandler, removed, original);
                }
                while ((object)current != (object)original);
            }
        }

        #endregion クラスタリング可能なアイコンピンクラスタリングイベント
    }
}
