/*
 * Wraps a map data-layer manager object and turns its raw callbacks into standard .NET events. The
 * constructor hands the manager a set of private On… methods as callbacks. Each one converts the
 * manager's double image coordinates into a truncated Point and its latitude/longitude pair into a
 * LatLng, packs them with the feature and record index into an event-args object, and raises one
 * public event if anyone is subscribed. Subscribers attach through public events whose add/remove
 * accessors update private backing events with a compare-and-swap retry loop, so concurrent
 * subscription changes do not overwrite each other's handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.DataLayers.WindowsForms
{
    /// <summary>
    /// Exposes eight public events, each paired with a private backing event that holds the actual
    /// delegate chain. Handlers run synchronously on whatever thread the manager calls its callback
    /// on.
    /// </summary>
    public class DataLayer:DataLayerBase
    {
        /// <summary>
        /// The manager type sits in the global namespace and shares this class's simple name, so
        /// global:: is required; inside this namespace a plain DataLayer would resolve to this
        /// class. The same reference is also passed to the base constructor.
        /// </summary>
        private readonly global::DataLayer _dataLayerManager;

        /// <summary>
        /// Backing chain for DataFeatureAdd: null while no handler is attached, otherwise a
        /// multicast delegate. Only the accessors below write it, and only OnDataFeatureAdd reads
        /// it to raise the event.
        /// </summary>
        private event EventHandler<DataFeatureEventArgs> DataFeatureAddInside;

        public event EventHandler<DataFeatureEventArgs> DataFeatureAdd
        {
            add
            {
                EventHandler<DataFeatureEventArgs> previous;
                // Take a snapshot of the current chain. If another thread changes the field before
                // the swap, CompareExchange returns that newer value, and the next pass retries
                // with it.
                EventHandler<DataFeatureEventArgs> current = DataFeatureAddInside;
                // The exit test casts to object to compare references, which is how
                // CompareExchange compares. The delegate == operator compares invocation lists
                // instead, so a distinct but equal chain could end the loop even though the store
                // never happened.
                do
                {
                    previous = current;
                    // The combined chain is stored only if the field still holds previous, and the
                    // call always returns what the field held, so the swap succeeded exactly when
                    // the returned value is previous. Delegate.Combine(null, h) returns h, so the
                    // first subscriber simply becomes the chain.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureEventArgs>>(ref DataFeatureAddInside,
                        (EventHandler<DataFeatureEventArgs>)Delegate.Combine(previous, value), current);
                } while ((object) current != (object) previous);
            }
            remove
            {
                EventHandler<DataFeatureEventArgs> previous;
                EventHandler<DataFeatureEventArgs> current = DataFeatureAddInside;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last matching occurrence. Removing a handler that
                    // is not attached leaves the chain unchanged, and removing the only one yields
                    // null, which the raise methods treat as no subscribers.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureEventArgs>>(ref DataFeatureAddInside,
                        (EventHandler<DataFeatureEventArgs>)Delegate.Remove(previous, value), current);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Backing chain for DataFeatureRemove, read only by OnDataFeatureRemove.
        /// </summary>
        private event EventHandler<DataFeatureEventArgs> DataFeatureRemoveInside;

        /// <summary>
        /// Subscribing the same handler twice puts it in the chain twice, so it is then called
        /// twice per notice and needs two removals to detach completely.
        /// </summary>
        public event EventHandler<DataFeatureEventArgs> DataFeatureRemove
        {
            add
            {
                EventHandler<DataFeatureEventArgs> previous;
                EventHandler<DataFeatureEventArgs> current = DataFeatureRemoveInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureEventArgs>>(ref DataFeatureRemoveInside,
                        (EventHandler<DataFeatureEventArgs>)
                            Delegate.Combine(previous, value), current);
                } while ((object) current != (object) previous);
            }
            remove
            {
                EventHandler<DataFeatureEventArgs> previous;
                EventHandler<DataFeatureEventArgs> current = DataFeatureRemoveInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureEventArgs>>(ref DataFeatureRemoveInside,
                        (EventHandler<DataFeatureEventArgs>)
                            Delegate.Remove(previous, value), current);
                } while ((object)current != (object)previous);
            }
        }

        private event EventHandler<DataFeatureMouseClickEventArgs> DataFeatureMouseClickInside;

        public event EventHandler<DataFeatureMouseClickEventArgs> DataFeatureMouseClick
        {
            add
            {
                EventHandler<DataFeatureMouseClickEventArgs> previous;
                EventHandler<DataFeatureMouseClickEventArgs> current = DataFeatureMouseClickInside;
                do
                {
                    previous = current;
                    // Combine with a null value returns the existing chain, so subscribing null
                    // leaves the chain as it was.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseClickEventArgs>>(ref DataFeatureMouseClickInside,
                        (EventHandler<DataFeatureMouseClickEventArgs>)
                            Delegate.Combine(previous, value), current);
                } while ((object) current != (object) previous);
            }
            remove
            {
                EventHandler<DataFeatureMouseClickEventArgs> previous;
                EventHandler<DataFeatureMouseClickEventArgs> current = DataFeatureMouseClickInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseClickEventArgs>>(ref DataFeatureMouseClickInside,
                        (EventHandler<DataFeatureMouseClickEventArgs>)
                            Delegate.Remove(previous, value), current);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Backing chain for the double-click event, whose args type differs from the plain mouse
        /// events.
        /// </summary>
        private event EventHandler<DataFeatureMouseDoubleClickEventArgs> DataFeatureMouseDoubleClickInside;

        public event EventHandler<DataFeatureMouseDoubleClickEventArgs> DataFeatureMouseDoubleClick
        {
            add
            {
                EventHandler<DataFeatureMouseDoubleClickEventArgs> previous;
                EventHandler<DataFeatureMouseDoubleClickEventArgs> current = DataFeatureMouseDoubleClickInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseDoubleClickEventArgs>>(ref DataFeatureMouseDoubleClickInside,
                        (EventHandler<DataFeatureMouseDoubleClickEventArgs>)
                            Delegate.Combine(previous, value), current);
                } while ((object) current != (object) previous);
            }
            remove
            {
                EventHandler<DataFeatureMouseDoubleClickEventArgs> previous;
                EventHandler<DataFeatureMouseDoubleClickEventArgs> current = DataFeatureMouseDoubleClickInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseDoubleClickEventArgs>>(ref DataFeatureMouseDoubleClickInside,
                        (EventHandler<DataFeatureMouseDoubleClickEventArgs>)
                            Delegate.Remove(previous, value), current);
                } while ((object) current != (object) previous);
            }
        }

        private event EventHandler<DataFeatureMouseEventArgs> DataFeatureMouseDownInside;

        public event EventHandler<DataFeatureMouseEventArgs> DataFeatureMouseDown
        {
            add
            {
                EventHandler<DataFeatureMouseEventArgs> previous;
                EventHandler<DataFeatureMouseEventArgs> current = DataFeatureMouseDownInside;
                do
                {
                    previous = current;
                    // Delegates are immutable, so each pass builds a new chain from the latest
                    // snapshot. A raise method already holding an older chain keeps invoking that
                    // older one.
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseEventArgs>>(ref DataFeatureMouseDownInside,
                        (EventHandler<DataFeatureMouseEventArgs>)
                            Delegate.Combine(previous, value), current);
                } while ((object) current != (object) previous);
            }
            remove
            {
                EventHandler<DataFeatureMouseEventArgs> previous;
                EventHandler<DataFeatureMouseEventArgs> current =
                    DataFeatureMouseDownInside;
                do
                {
                    previous = current;
                    current =
                        System.Threading.Interlocked.CompareExchange
                            <EventHandler<DataFeatureMouseEventArgs>>(ref DataFeatureMouseDownInside,
                                (EventHandler<DataFeatureMouseEventArgs>)
                                    Delegate.Remove(previous, value), current);
                } while ((object) current != (object) previous);
            }
        }

        private event EventHandler<DataFeatureMouseEventArgs> DataFeatureMouseOutInside;

        public event EventHandler<DataFeatureMouseEventArgs> DataFeatureMouseOut
        {
            add
            {
                EventHandler<DataFeatureMouseEventArgs> previous;
                EventHandler<DataFeatureMouseEventArgs> current = DataFeatureMouseOutInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseEventArgs>>(ref DataFeatureMouseOutInside,
                        (EventHandler<DataFeatureMouseEventArgs>)
                            Delegate.Combine(previous, value), current);
                } while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler<DataFeatureMouseEventArgs> previous;
                EventHandler<DataFeatureMouseEventArgs> current = DataFeatureMouseOutInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseEventArgs>>(ref DataFeatureMouseOutInside,
                        (EventHandler<DataFeatureMouseEventArgs>)
                            Delegate.Remove(previous, value), current);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Backing chain for DataFeatureMouseOver, read only by OnDataFeatureMouseOver.
        /// </summary>
        private event EventHandler<DataFeatureMouseEventArgs> DataFeatureMouseOverInside;

        public event EventHandler<DataFeatureMouseEventArgs> DataFeatureMouseOver
        {
            add
            {
                EventHandler<DataFeatureMouseEventArgs> previous;
                EventHandler<DataFeatureMouseEventArgs> current = DataFeatureMouseOverInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseEventArgs>>(ref DataFeatureMouseOverInside,
                        (EventHandler<DataFeatureMouseEventArgs>)
                            Delegate.Combine(previous, value), current);
                } while ((object) current != (object) previous);
            }
            remove
            {
                EventHandler<DataFeatureMouseEventArgs> previous;
                EventHandler<DataFeatureMouseEventArgs> current = DataFeatureMouseOverInside;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<EventHandler<DataFeatureMouseEventArgs>>(ref DataFeatureMouseOverInside,
                        (EventHandler<DataFeatureMouseEventArgs>)
                            Delegate.Remove(previous, value), current);
                } while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Backing chain for DataFeatureMouseUp, the last of the eight pairs.
        /// </summary>
        private event EventHandler<DataFeatureMouseEventArgs> DataFeatureMouseUpInside;

        public event EventHandler<DataFeatureMouseEventArgs> DataFeatureMouseUp
        {
            add {
                EventHandler<DataFeatureMouseEventArgs> previous;
                EventHandler<DataFeatureMouseEventArgs> current =
                    DataFeatureMouseUpInside;
                do
                {
                    previous = current;
                    current =
                        System.Threading.Interlocked.CompareExchange
                            <EventHandler<DataFeatureMouseEventArgs>>(ref DataFeatureMouseUpInside,
                                (EventHandler<DataFeatureMouseEventArgs>)
                                    Delegate.Combine(
                                        previous, value), current);
                } while ((object) current != (object) previous);
            }
            remove
            {
                EventHandler<DataFeatureMouseEventArgs> previous;
                EventHandler<DataFeatureMouseEventArgs> current =
                    DataFeatureMouseUpInside;
                do
                {
                    previous = current;
                    current =
                        System.Threading.Interlocked.CompareExchange
                            <EventHandler<DataFeatureMouseEventArgs>>(ref DataFeatureMouseUpInside,
                                (EventHandler<DataFeatureMouseEventArgs>)
                                    Delegate.Remove(
                                        previous, value), current);
                } while ((object) current != (object) previous);
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can wrap a manager.
        /// </summary>
        internal DataLayer(global::DataLayer dataLayerManager)
            : base(dataLayerManager)
        {
            // The field must be set before the callback assignments below, because they go through
            // it; in the reverse order they would dereference null.
            _dataLayerManager = dataLayerManager;

            // Each private method is stored in a manager callback slot. The method-group
            // conversion only compiles if each method's parameters fit that slot's delegate type.
            _dataLayerManager.FeatureAdded = OnDataFeatureAdd;

            _dataLayerManager.FeatureRemoved = OnDataFeatureRemove;

            _dataLayerManager.FeatureClick = OnDataFeatureMouseClick;

            _dataLayerManager.FeatureDoubleClick = OnDataFeatureMouseDoubleClick;

            _dataLayerManager.FeatureMouseDown = OnDataFeatureMouseDown;

            _dataLayerManager.FeatureMouseOut = OnDataFeatureMouseOut;

            _dataLayerManager.FeatureMouseOver = OnDataFeatureMouseOver;

            _dataLayerManager.FeatureMouseUp = OnDataFeatureMouseUp;
        }

        /// <summary>
        /// Raises DataFeatureAdd with an args object wrapping only the feature. With no subscribers
        /// the notice is dropped and no args object is created.
        /// </summary>
        private void OnDataFeatureAdd(DataFeature dataFeature)
        {
            if (!(DataFeatureAddInside != null))
            {
                return;
            }
            DataFeatureAddInside(this, new DataFeatureEventArgs(dataFeature));
        }

        /// <summary>
        /// Raises DataFeatureRemove with the feature alone. The conditional yields 0 only when the
        /// chain is non-null, so the body runs only when someone is subscribed.
        /// </summary>
        private void OnDataFeatureRemove(DataFeature dataFeature)
        {
            if ((DataFeatureRemoveInside != null ? 0 : 1) == 0)
            {
                DataFeatureRemoveInside(
                    this, new DataFeatureEventArgs(dataFeature));
            }
        }

        /// <summary>
        /// Only this path forwards a MouseButtonOption, passed unchanged into
        /// DataFeatureMouseClickEventArgs. recordIndex is forwarded without any range check.
        /// </summary>
        private void OnDataFeatureMouseClick(DataFeature dataFeature, int recordIndex, double imageLeft, double imageTop, double lat, double lng, MouseButtonOption option)
        {
            // The casts truncate toward zero rather than round: imageLeft 120.8 and imageTop -4.6
            // give Point(120, -4).
            Point point = new Point((int) imageLeft, (int) imageTop);
            // lat goes in as the first constructor argument and lng as the second, and both stay
            // doubles. Point and LatLng are built even when nobody is subscribed.
            LatLng latLng = new LatLng(lat, lng);
            if ((DataFeatureMouseClickInside != null ? 0 : 1) == 0)
            {
                DataFeatureMouseClickInside(this,
                    new DataFeatureMouseClickEventArgs(dataFeature, recordIndex,
                        point, latLng, option));
            }
        }

        /// <summary>
        /// Builds double-click args, which carry no MouseButtonOption, from the same six values the
        /// other mouse callbacks receive.
        /// </summary>
        private void OnDataFeatureMouseDoubleClick(DataFeature dataFeature, int recordIndex, double imageLeft, double imageTop,
            double lat, double lng)
        {
            Point p = new Point((int) imageLeft, (int) imageTop);
            LatLng latLng = new LatLng(lat, lng);
            // An ordinary null test, equivalent to the conditional form used in the two methods
            // above.
            if (DataFeatureMouseDoubleClickInside != null)
            {
                DataFeatureMouseDoubleClickInside(this,
                    new DataFeatureMouseDoubleClickEventArgs(dataFeature,
                        recordIndex, p, latLng));
            }
        }

        /// <summary>
        /// This and the three methods after it share one shape and the DataFeatureMouseEventArgs
        /// type. Only the backing event they raise differs, so handlers tell them apart only by
        /// which public event they subscribed to.
        /// </summary>
        private void OnDataFeatureMouseDown(DataFeature dataFeature, int recordIndex, double imageLeft, double imageTop,
            double lat, double lng)
        {
            Point p = new Point((int) imageLeft, (int) imageTop);
            LatLng latLng = new LatLng(lat, lng);
            if (DataFeatureMouseDownInside != null)
            {
                DataFeatureMouseDownInside(this,
                    new DataFeatureMouseEventArgs(dataFeature, recordIndex, p,
                        latLng));
            }
        }

        /// <summary>
        /// Same conversion as above, raising DataFeatureMouseOut.
        /// </summary>
        private void OnDataFeatureMouseOut(DataFeature dataFeature, int recordIndex, double imageLeft, double imageTop,
            double lat, double lng)
        {
            Point p = new Point((int) imageLeft, (int) imageTop);
            LatLng latLng = new LatLng(lat, lng);
            if (DataFeatureMouseOutInside != null)
            {
                DataFeatureMouseOutInside(this,
                    new DataFeatureMouseEventArgs(dataFeature, recordIndex, p,
                        latLng));
            }
        }

        /// <summary>
        /// Same conversion as above, raising DataFeatureMouseOver.
        /// </summary>
        private void OnDataFeatureMouseOver(DataFeature dataFeature, int recordIndex, double imageLeft, double imageTop,
            double lat, double lng)
        {
            Point p = new Point((int) imageLeft, (int) imageTop);
            LatLng latLng = new LatLng(lat, lng);
            if (DataFeatureMouseOverInside != null)
            {
                DataFeatureMouseOverInside(this,
                    new DataFeatureMouseEventArgs(dataFeature, recordIndex, p,
                        latLng));
            }
        }

        /// <summary>
        /// Last raise method. As with the others, an exception thrown by a handler propagates back
        /// into the manager's callback, and later handlers in the chain are not called.
        /// </summary>
        private void OnDataFeatureMouseUp(DataFeature dataFeature, int recordIndex, double imageLeft, double imageTop,
            double lat, double lng)
        {
            Point p = new Point((int) imageLeft, (int) imageTop);
            LatLng latLng = new LatLng(lat, lng);
            if (DataFeatureMouseUpInside != null)
            {
                DataFeatureMouseUpInside(this,
                    new DataFeatureMouseEventArgs(dataFeature, recordIndex, p,
                        latLng));
            }
        }
    }
}
