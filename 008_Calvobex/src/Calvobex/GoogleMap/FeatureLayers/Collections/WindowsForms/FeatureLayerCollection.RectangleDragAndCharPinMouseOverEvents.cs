/*
 * Holds subscriptions for three rectangle-drag events and two pin mouse events, each backed by its
 * own delegate field. Every add and remove accessor updates its field with a compare-and-swap
 * retry loop instead of a lock. The loop reads the field, builds a new delegate, and stores it
 * only if the field still holds what was read; otherwise it retries with the newer value. As a
 * result, concurrent subscribers on different threads do not overwrite each other's handlers. The
 * five accessor pairs share no state, and no call order is required between them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Threading;
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.DataLayers.WindowsForms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms
{
	/// <summary>
	/// Class FeatureLayerCollection.
	/// Implements the <see cref="Calvobex.GoogleMap.Layers.Collections.WindowsForms.LayerCollection" />
	/// </summary>
	/// <seealso cref="Calvobex.GoogleMap.Layers.Collections.WindowsForms.LayerCollection" />
	public sealed partial class FeatureLayerCollection : LayerCollection
	{
		/// <summary>
		/// Occurs when [rectangle drag start].
		/// </summary>
		public event EventHandler<FeatureDragEventArgs> RectangleDragStart
		{
			// Appends the handler to the current invocation list without a lock. Delegate.Combine
			// with a null field returns the handler itself, and a null handler leaves the list as
			// it was. Adding the same handler twice keeps both entries, so it is invoked twice.
			add
			{
				// Reads the field once before the loop; each retry then works from the value that
				// CompareExchange returned, not from a fresh read.
				EventHandler<FeatureDragEventArgs> current = rectangleDragStartHandler;
				EventHandler<FeatureDragEventArgs> previous;
				do
				{
					previous = current;
					// Delegates are immutable, so Combine builds a new list and leaves previous
					// untouched; a failed swap simply discards the new list.
					EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
					// CompareExchange writes combined only if the field still equals previous, and
					// it always returns the value it found. Example: the field holds A and this
					// thread builds A+B, but another thread stores A+C first. The call returns
					// A+C, which differs from A, so the loop repeats from A+C and stores A+C+B.
					current = Interlocked.CompareExchange(ref rectangleDragStartHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			// Removes the handler with the same retry loop as add. If the handler is not in the
			// list, Remove returns the list unchanged and the swap stores the same value. If the
			// handler was the only entry, the field becomes null.
			remove
			{
				EventHandler<FeatureDragEventArgs> current = rectangleDragStartHandler;
				EventHandler<FeatureDragEventArgs> previous;
				do
				{
					previous = current;
					// Delegate.Remove drops only the last occurrence of the handler, so a handler
					// subscribed twice needs two removals.
					EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref rectangleDragStartHandler, removed, previous);
				}
				while ((object)current != (object)previous);
			}
		}
		/// <summary>
		/// Occurs when [rectangle drag].
		/// </summary>
		public event EventHandler<FeatureDragEventArgs> RectangleDrag
		{
			// Same lock-free combine loop as RectangleDragStart, but on rectangleDragHandler, so
			// contention here never retries the other events.
			add
			{
				EventHandler<FeatureDragEventArgs> current = rectangleDragHandler;
				EventHandler<FeatureDragEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref rectangleDragHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			remove
			{
				EventHandler<FeatureDragEventArgs> current = rectangleDragHandler;
				EventHandler<FeatureDragEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref rectangleDragHandler, removed, previous);
				}
				while ((object)current != (object)previous);
			}
		}
		/// <summary>
		/// Occurs when [rectangle drag end].
		/// </summary>
		public event EventHandler<FeatureDragEventArgs> RectangleDragEnd
		{
			// Same add loop, targeting rectangleDragEndHandler.
			add
			{
				EventHandler<FeatureDragEventArgs> current = rectangleDragEndHandler;
				EventHandler<FeatureDragEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureDragEventArgs> combined = (EventHandler<FeatureDragEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref rectangleDragEndHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			remove
			{
				EventHandler<FeatureDragEventArgs> current = rectangleDragEndHandler;
				EventHandler<FeatureDragEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureDragEventArgs> removed = (EventHandler<FeatureDragEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref rectangleDragEndHandler, removed, previous);
				}
				while ((object)current != (object)previous);
			}
		}
		/// <summary>
		/// Occurs when [char pin mouse over].
		/// </summary>
		public event EventHandler<FeatureMouseEventArgs> CharPinMouseOver
		{
			// Subscribes through the same compare-and-swap loop, using the mouse event argument
			// type and charPinMouseOverHandler.
			add
			{
				EventHandler<FeatureMouseEventArgs> current = charPinMouseOverHandler;
				EventHandler<FeatureMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref charPinMouseOverHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			// Retries the removal until the field matches the value the new list was built from,
			// so a concurrent add is kept rather than overwritten.
			remove
			{
				EventHandler<FeatureMouseEventArgs> current = charPinMouseOverHandler;
				EventHandler<FeatureMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureMouseEventArgs> removed = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref charPinMouseOverHandler, removed, previous);
				}
				while ((object)current != (object)previous);
			}
		}
		
		/// <summary>
		/// Occurs when [char pin mouse leave].
		/// </summary>
		public event EventHandler<FeatureMouseEventArgs> CharPinMouseLeave
		{
			// Same lock-free add pattern, applied to charPinMouseLeaveHandler.
			add
			{
				EventHandler<FeatureMouseEventArgs> current = charPinMouseLeaveHandler;
				EventHandler<FeatureMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureMouseEventArgs> combined = (EventHandler<FeatureMouseEventArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref charPinMouseLeaveHandler, combined, previous);
				}
				while ((object)current != (object)previous);
			}
			// Removal for the leave event. As with the others, unsubscribing a handler that was
			// never added leaves the field unchanged.
			remove
			{
				EventHandler<FeatureMouseEventArgs> current = charPinMouseLeaveHandler;
				EventHandler<FeatureMouseEventArgs> previous;
				do
				{
					previous = current;
					EventHandler<FeatureMouseEventArgs> removed = (EventHandler<FeatureMouseEventArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref charPinMouseLeaveHandler, removed, previous);
				}
				while ((object)current != (object)previous);
			}
		}
	}
}
