/*
 * Exposes five events for clustered pins: cluster mouse click, cluster mouse leave, cluster mouse
 * over, single-pin mouse over, and clustering end. Each event has explicit add and remove
 * accessors that keep its subscribers in a backing delegate field. Every accessor runs the same
 * lock-free loop: it reads the field, builds a new combined or reduced delegate, and publishes it
 * with Interlocked.CompareExchange. It retries whenever another thread changed the field in
 * between. Because delegates are immutable, a reader of the field always sees a complete old or
 * new invocation list.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using System;
using System.Threading;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
	public sealed partial class FeatureLayerCollection : LayerCollection
	{
		public event EventHandler<FeatureClusterMouseClickEventArgs> ClusterablePin3ClusterMouseClick
		{
			add
			{
				// This is a snapshot of the field. Each later pass of the loop starts from the
				// value the last CompareExchange actually found.
				EventHandler<FeatureClusterMouseClickEventArgs> current = clusterablePin3ClusterMouseClickHandler;
				EventHandler<FeatureClusterMouseClickEventArgs> previous;
				do
				{
					previous = current;
					// Delegate.Combine returns value itself when previous is null and appends
					// otherwise, so subscribing the same handler twice makes it run twice.
					EventHandler<FeatureClusterMouseClickEventArgs> combined = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Combine(previous, value);
					// CompareExchange stores combined only if the field still holds previous, and
					// it returns what the field held. Example: one thread reads A and builds A+B
					// while another publishes A+C. The exchange returns A+C, which differs from
					// previous, so the loop reruns and yields A+C+B.
					current = Interlocked.CompareExchange(ref clusterablePin3ClusterMouseClickHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			remove
			{
				EventHandler<FeatureClusterMouseClickEventArgs> current = clusterablePin3ClusterMouseClickHandler;
				EventHandler<FeatureClusterMouseClickEventArgs> previous;
				do
				{
					previous = current;
					// Delegate.Remove drops only the last occurrence of value. A handler that was
					// never added leaves previous unchanged, and removing the sole handler yields
					// null.
					EventHandler<FeatureClusterMouseClickEventArgs> reduced = (EventHandler<FeatureClusterMouseClickEventArgs>)Delegate.Remove(previous, value);
					// As in add, a lost race reruns the removal against the newer list, so no
					// concurrent subscription is overwritten.
					current = Interlocked.CompareExchange(ref clusterablePin3ClusterMouseClickHandler, reduced, previous);
				}
				while ((object)current != (object)previous);
			}
		}

		/// <summary>
		/// This uses the same loop, with subscribers kept in clusterablePin3ClusterMouseLeaveHandler.
		/// </summary>
		public event EventHandler<FeatureClusterMouseEventArgs> ClusterablePin3ClusterMouseLeave
		{
			add
			{
				EventHandler<FeatureClusterMouseEventArgs> current = clusterablePin3ClusterMouseLeaveHandler;
				EventHandler<FeatureClusterMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureClusterMouseEventArgs> combined = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref clusterablePin3ClusterMouseLeaveHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			remove
			{
				EventHandler<FeatureClusterMouseEventArgs> current = clusterablePin3ClusterMouseLeaveHandler;
				EventHandler<FeatureClusterMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureClusterMouseEventArgs> reduced = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref clusterablePin3ClusterMouseLeaveHandler, reduced, previous);
				}
				while ((object)current != (object)previous);
			}
		}

		/// <summary>
		/// Handlers added to this event live only in the field clusterMouseDown, so renaming that
		/// field or sharing it with another event changes who receives it.
		/// </summary>
		public event EventHandler<FeatureClusterMouseEventArgs> ClusterablePin3ClusterMouseOver
		{
			add
			{
				EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseDown;
				EventHandler<FeatureClusterMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureClusterMouseEventArgs> combined = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref clusterMouseDown, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			remove
			{
				EventHandler<FeatureClusterMouseEventArgs> current = clusterMouseDown;
				EventHandler<FeatureClusterMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureClusterMouseEventArgs> reduced = (EventHandler<FeatureClusterMouseEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref clusterMouseDown, reduced, previous);
				}
				while ((object)current != (object)previous);
			}
		}

		/// <summary>
		/// This event carries FeatureMouseEventArgs for a single pin rather than a cluster argument
		/// type. Its subscribers are kept in clusterablePin3MouseOverHandler.
		/// </summary>
		public event EventHandler<FeatureMouseEventArgs> ClusterablePin3MouseOver
		{
			add
			{
				EventHandler<FeatureMouseEventArgs> current = clusterablePin3MouseOverHandler;
				EventHandler<FeatureMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref clusterablePin3MouseOverHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			remove
			{
				EventHandler<FeatureMouseEventArgs> current = clusterablePin3MouseOverHandler;
				EventHandler<FeatureMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureMouseEventArgs> reduced = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref clusterablePin3MouseOverHandler, reduced, previous);
				}
				while ((object)current != (object)previous);
			}
		}

		/// <summary>
		/// Subscribers to the clustering-end notification are kept in clusterablePin3ClusteringEndHandler, under
		/// the same retry rules.
		/// </summary>
		public event EventHandler<FeatureClusteringEventArgs> ClusterablePin3ClusteringEnd
		{
			add
			{
				EventHandler<FeatureClusteringEventArgs> current = clusterablePin3ClusteringEndHandler;
				EventHandler<FeatureClusteringEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureClusteringEventArgs> combined = (EventHandler<FeatureClusteringEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref clusterablePin3ClusteringEndHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			// Unsubscribing while another thread subscribes is safe to repeat, because each pass
			// recomputes the removal from the latest list.
			remove
			{
				EventHandler<FeatureClusteringEventArgs> current = clusterablePin3ClusteringEndHandler;
				EventHandler<FeatureClusteringEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureClusteringEventArgs> reduced = (EventHandler<FeatureClusteringEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref clusterablePin3ClusteringEndHandler, reduced, previous);
				}
				while ((object)current != (object)previous);
			}
		}
	}
}
