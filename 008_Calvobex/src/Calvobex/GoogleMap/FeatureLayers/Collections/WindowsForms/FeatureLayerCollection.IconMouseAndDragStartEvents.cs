/*
 * Gives host code five subscribable feature-icon events (hover, leave, click, double-click and
 * drag start), each stored in its own delegate backing field. Every add and remove accessor runs
 * the same lock-free retry loop. It reads the field, builds a new immutable list with
 * Delegate.Combine or Delegate.Remove, and publishes it with Interlocked.CompareExchange only if
 * the field still holds what was read. No lock is taken, so subscribing threads never block one
 * another, and a thread copying a field always sees a whole list.
 */
using Calvobex.GoogleMap.FeatureLayers.Events.WindowsFoms;

namespace Calvobex.GoogleMap.FeatureLayers.Collections.WindowsForms {
    // Class: FeatureLayerCollection
    // Summary: Layer collection of map features that raises mouse and drag events for feature icons.
    public sealed partial class FeatureLayerCollection: LayerCollection {
        // Occurs whenever the mouse hovers over a feature.
        public event System.EventHandler<FeatureMouseEventArgs> IconMouseOver {
            // Combine returns a new delegate and leaves the old list untouched, so a thread
            // already invoking it is unaffected. On a null field it returns value alone, and a
            // null value returns previous, making the add a no-op.
            add {
                // The field is read once before the loop; after a failed swap the loop reuses the
                // value CompareExchange hands back instead of reading again.
                System.EventHandler<FeatureMouseEventArgs> current = iconMouseOverHandler;
                System.EventHandler<FeatureMouseEventArgs> previous;
                // The casts to object in the loop condition force a reference comparison. Delegate
                // equality compares targets and methods, so an equal but different list published
                // by another thread could otherwise end the loop although the swap failed.
                do {
                    previous = current;
                    System.EventHandler<FeatureMouseEventArgs> combined =
                        (System.EventHandler<FeatureMouseEventArgs>)System.Delegate.Combine(previous, value);
                    // Writes combined only if the field still holds previous, and returns what the
                    // field held. Example: the field holds A and two threads add B and C at once.
                    // The first swap leaves A+B; the second gets A+B back, sees it differs from A,
                    // and retries to build A+B+C, so no subscription is lost.
                    current = System.Threading.Interlocked.CompareExchange(ref iconMouseOverHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            // Remove drops only the last matching occurrence, so a handler added twice needs two
            // removals. A handler that was never added makes Remove return previous, and the swap
            // stores the same reference again.
            remove {
                System.EventHandler<FeatureMouseEventArgs> current = iconMouseOverHandler;
                System.EventHandler<FeatureMouseEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureMouseEventArgs> reduced =
                        (System.EventHandler<FeatureMouseEventArgs>)System.Delegate.Remove(previous, value);
                    // Removing the only handler makes reduced null, which leaves the field empty.
                    current = System.Threading.Interlocked.CompareExchange(ref iconMouseOverHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        // Occurs whenever the mouse leaves a feature.
        public event System.EventHandler<FeatureMouseEventArgs> IconMouseLeave {
            // IconMouseLeave shares its argument type with IconMouseOver but keeps its own field,
            // iconMouseLeaveHandler; pointing both accessors at one field would send hover and
            // leave to the same subscribers.
            add {
                System.EventHandler<FeatureMouseEventArgs> current = iconMouseLeaveHandler;
                System.EventHandler<FeatureMouseEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureMouseEventArgs> combined =
                        (System.EventHandler<FeatureMouseEventArgs>)System.Delegate.Combine(previous, value);
                    // Same compare-and-retry step as for hover, applied to iconMouseLeaveHandler.
                    current = System.Threading.Interlocked.CompareExchange(ref iconMouseLeaveHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                System.EventHandler<FeatureMouseEventArgs> current = iconMouseLeaveHandler;
                System.EventHandler<FeatureMouseEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureMouseEventArgs> reduced =
                        (System.EventHandler<FeatureMouseEventArgs>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref iconMouseLeaveHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        // Occurs whenever a feature is clicked.
        public event System.EventHandler<FeatureMouseClickEventArgs> IconMouseClick {
            // Click handlers live in iconMouseClickHandler and follow the same
            // combine-then-swap loop.
            add {
                System.EventHandler<FeatureMouseClickEventArgs> current = iconMouseClickHandler;
                System.EventHandler<FeatureMouseClickEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureMouseClickEventArgs> combined =
                        (System.EventHandler<FeatureMouseClickEventArgs>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref iconMouseClickHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                System.EventHandler<FeatureMouseClickEventArgs> current = iconMouseClickHandler;
                System.EventHandler<FeatureMouseClickEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureMouseClickEventArgs> reduced =
                        (System.EventHandler<FeatureMouseClickEventArgs>)System.Delegate.Remove(previous, value);
                    // A failed swap loops with the newer list, so a concurrent click subscription
                    // stays in place after the removal.
                    current = System.Threading.Interlocked.CompareExchange(ref iconMouseClickHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        // Occurs whenever a feature is double-clicked.
        public event System.EventHandler<FeatureMouseDoubleClickEventArgs> IconMouseDoubleClick {
            add {
                System.EventHandler<FeatureMouseDoubleClickEventArgs> current = iconMouseDoubleClickHandler;
                System.EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureMouseDoubleClickEventArgs> combined =
                        (System.EventHandler<FeatureMouseDoubleClickEventArgs>)System.Delegate.Combine(previous, value);
                    // Publishes the double-click list only when iconMouseDoubleClickHandler is
                    // still unchanged.
                    current = System.Threading.Interlocked.CompareExchange(ref iconMouseDoubleClickHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                System.EventHandler<FeatureMouseDoubleClickEventArgs> current = iconMouseDoubleClickHandler;
                System.EventHandler<FeatureMouseDoubleClickEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureMouseDoubleClickEventArgs> reduced =
                        (System.EventHandler<FeatureMouseDoubleClickEventArgs>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref iconMouseDoubleClickHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        // Occurs whenever dragging of a feature starts.
        public event System.EventHandler<FeatureDragEventArgs> IconDragStart {
            // Drag-start handlers use dragStartHandler with the same retry loop.
            add {
                System.EventHandler<FeatureDragEventArgs> current = dragStartHandler;
                System.EventHandler<FeatureDragEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureDragEventArgs> combined =
                        (System.EventHandler<FeatureDragEventArgs>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref dragStartHandler, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove {
                System.EventHandler<FeatureDragEventArgs> current = dragStartHandler;
                System.EventHandler<FeatureDragEventArgs> previous;
                do {
                    previous = current;
                    System.EventHandler<FeatureDragEventArgs> reduced =
                        (System.EventHandler<FeatureDragEventArgs>)System.Delegate.Remove(previous, value);
                    // The loop ends once the reduced list is stored in dragStartHandler.
                    current = System.Threading.Interlocked.CompareExchange(ref dragStartHandler, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }
    }
}
