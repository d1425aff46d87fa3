/*
 * Bridges a map data-layer manager to WPF routed events on a map control. The constructor reads
 * the Map from the manager's bridge and hands the manager eight private On… methods as callbacks.
 * Each callback truncates the image coordinates, wraps latitude and longitude in a LatLng, builds
 * a routed args object naming one of the eight static event identifiers, and raises it on the map,
 * where it bubbles upward. The public events keep no handler list of their own. Their add and
 * remove accessors forward straight to the map's handler table, so the map holds the handlers.
 */
using System.Web;
using System.Windows;
using Calvobex.GoogleMap;
using System.Xml.Serialization;
using System.Windows.Controls;
using Calvobex.GoogleMap.Maps.Wpf;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.Maps;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.Features.Collections;


namespace Calvobex.GoogleMap.DataLayers.Wpf
{
    /// <summary>
    /// 数据图层。
    /// </summary>
    public partial class DataLayer : DataLayerBase
    {
        /// <summary>
        /// 添加数据要素的事件器标识。
        /// </summary>
        public static readonly RoutedEvent DataFeatureAddEvent = EventManager.RegisterRoutedEvent(nameof(DataFeatureAdd), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Map));

        /// <summary>
        /// 移除数据要素的事件器标识。
        /// </summary>
        public static readonly RoutedEvent DataFeatureRemoveEvent = EventManager.RegisterRoutedEvent(nameof(DataFeatureRemove), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Map));

        /// <summary>
        /// 数据要素鼠标点击的事件器标识。
        /// </summary>
        public static readonly RoutedEvent DataFeatureMouseClickEvent = EventManager.RegisterRoutedEvent(nameof(DataFeatureMouseClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Map));

        /// <summary>
        /// 数据要素鼠标双击的事件器标识。
        /// </summary>
        public static readonly RoutedEvent DataFeatureMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(nameof(DataFeatureMouseDoubleClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Map));

        /// <summary>
        /// 数据要素鼠标按下的事件器标识。
        /// </summary>
        public static readonly RoutedEvent DataFeatureMouseDownEvent = EventManager.RegisterRoutedEvent(nameof(DataFeatureMouseDown), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Map));

        /// <summary>
        /// 数据要素鼠标移出的事件器标识。
        /// </summary>
        public static readonly RoutedEvent DataFeatureMouseOutEvent = EventManager.RegisterRoutedEvent(nameof(DataFeatureMouseOut), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Map));

        /// <summary>
        /// 数据要素鼠标悬停的事件器标识。
        /// </summary>
        public static readonly RoutedEvent DataFeatureMouseOverEvent = EventManager.RegisterRoutedEvent(nameof(DataFeatureMouseOver), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Map));

        /// <summary>
        /// 数据要素鼠标释放的事件器标识。
        /// </summary>
        public static readonly RoutedEvent DataFeatureMouseUpEvent = EventManager.RegisterRoutedEvent(nameof(DataFeatureMouseUp), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Map));

        /// <summary>
        /// Every public event and every raise goes through this control, so handlers live on the
        /// map rather than on this object. The identifiers are static, so two layers on the same
        /// map share them, and a handler subscribed through one layer also receives notices raised
        /// by the other.
        /// </summary>
        readonly Map map;
        /// <summary>
        /// After the constructor this field is only the target of the callback assignments below.
        /// The raise methods use map, not impl.
        /// </summary>
        readonly global::DataLayer impl;

        /// <summary>
        /// 添加数据要素的事件处理器。
        /// </summary>
        public event RoutedEventHandler DataFeatureAdd
        {
            // AddHandler is called without handledEventsToo, so this handler is skipped once a
            // handler earlier on the route has marked the args Handled.
            add
            {
                this.map.AddHandler(DataFeatureAddEvent, value);
            }
            // Removing a handler that was never added leaves the map's handlers unchanged.
            remove
            {
                this.map.RemoveHandler(DataFeatureAddEvent, value);
            }
        }

        /// <summary>
        /// 移除数据要素的事件处理器。
        /// </summary>
        public event RoutedEventHandler DataFeatureRemove
        {
            add
            {
                this.map.AddHandler(DataFeatureRemoveEvent, value);
            }
            remove
            {
                this.map.RemoveHandler(DataFeatureRemoveEvent, value);
            }
        }

        /// <summary>
        /// 数据要素鼠标点击的事件处理器。
        /// </summary>
        public event RoutedEventHandler DataFeatureMouseClick
        {
            add
            {
                this.map.AddHandler(DataFeatureMouseClickEvent, value);
            }
            remove
            {
                this.map.RemoveHandler(DataFeatureMouseClickEvent, value);
            }
        }

        /// <summary>
        /// 数据要素鼠标双击的事件处理器。
        /// </summary>
        public event RoutedEventHandler DataFeatureMouseDoubleClick
        {
            add
            {
                this.map.AddHandler(DataFeatureMouseDoubleClickEvent, value);
            }
            remove
            {
                this.map.RemoveHandler(DataFeatureMouseDoubleClickEvent, value);
            }
        }

        /// <summary>
        /// 数据要素鼠标按下的事件处理器。
        /// </summary>
        public event RoutedEventHandler DataFeatureMouseDown
        {
            add
            {
                this.map.AddHandler(DataFeatureMouseDownEvent, value);
            }
            remove
            {
                this.map.RemoveHandler(DataFeatureMouseDownEvent, value);
            }
        }

        /// <summary>
        /// 数据要素鼠标移出的事件处理器。
        /// </summary>
        public event RoutedEventHandler DataFeatureMouseOut
        {
            add
            {
                this.map.AddHandler(DataFeatureMouseOutEvent, value);
            }
            remove
            {
                this.map.RemoveHandler(DataFeatureMouseOutEvent, value);
            }
        }

        /// <summary>
        /// 数据要素鼠标悬停的事件处理器。
        /// </summary>
        public event RoutedEventHandler DataFeatureMouseOver
        {
            add
            {
                this.map.AddHandler(DataFeatureMouseOverEvent, value);
            }
            remove
            {
                this.map.RemoveHandler(DataFeatureMouseOverEvent, value);
            }
        }

        /// <summary>
        /// 数据要素鼠标释放的事件处理器。
        /// </summary>
        public event RoutedEventHandler DataFeatureMouseUp
        {
            add
            {
                this.map.AddHandler(DataFeatureMouseUpEvent, value);
            }
            remove
            {
                this.map.RemoveHandler(DataFeatureMouseUpEvent, value);
            }
        }

        /// <summary>
        /// If the manager's bridge is not a WpfMapBridge, the cast throws, and a null bridge throws
        /// when MapControl is read. Either way this happens before any callback is installed. map
        /// is assigned before the callbacks, so the raise methods find it set.
        /// </summary>
        internal DataLayer(global::DataLayer impl) : base(impl)
        {
            this.map = ((WpfMapBridge)impl.Bridge).MapControl;
            this.impl = impl;

            // Plain assignment replaces whatever callback each slot held, so for a given manager
            // only the most recently constructed wrapper receives its notices.
            this.impl.FeatureAdded = this.OnDataFeatureAdd;
            this.impl.FeatureRemoved = this.OnDataFeatureRemove;
            this.impl.FeatureClick = this.OnDataFeatureMouseClick;
            this.impl.FeatureDoubleClick = this.OnDataFeatureMouseDoubleClick;
            this.impl.FeatureMouseDown = this.OnDataFeatureMouseDown;
            this.impl.FeatureMouseOut = this.OnDataFeatureMouseOut;
            this.impl.FeatureMouseOver = this.OnDataFeatureMouseOver;
            this.impl.FeatureMouseUp = this.OnDataFeatureMouseUp;
        }

        #region 私有

        /// <summary>
        /// Unlike a null-checked raise, this method builds the args and calls RaiseEvent even when
        /// nothing is subscribed.
        /// </summary>
        void OnDataFeatureAdd(DataFeature dataFeature)
        {
            // Routing uses the Bubble strategy and starts at the map, so handlers added on the
            // map's ancestors for this identifier run after those on the map itself.
            this.map.RaiseEvent(new DataFeatureRoutedEventArgs(dataFeature, DataFeatureAddEvent));
        }

        /// <summary>
        /// Takes the same path as OnDataFeatureAdd but passes the remove identifier.
        /// </summary>
        void OnDataFeatureRemove(DataFeature dataFeature)
        {
            this.map.RaiseEvent(new DataFeatureRoutedEventArgs(dataFeature, DataFeatureRemoveEvent));
        }

        /// <summary>
        /// This is the only callback that forwards a MouseButtonOption. dataFeatureIndex is passed
        /// on without any range check.
        /// </summary>
        void OnDataFeatureMouseClick(DataFeature dataFeature, int dataFeatureIndex, double x, double y, double lat, double lng, Calvobex.GoogleMap.Events.MouseButtonOption button)
        {
            // The int casts truncate toward zero rather than round, so x 120.8 and y -4.6 give
            // (120, -4).
            Point point = new Point((int)x, (int)y);
            // lat goes into the LatLng first and lng second, both unchanged.
            LatLng location = new LatLng(lat, lng);
            // An exception thrown by a handler propagates out of RaiseEvent into the manager's
            // callback, and the handlers after it do not run.
            this.map.RaiseEvent(new DataFeatureMouseClickRoutedEventArgs(dataFeature, dataFeatureIndex, point, location, button, (DataFeatureMouseClickEvent)));
        }

        /// <summary>
        /// Double-click args carry no button option but otherwise take the same values as a click.
        /// </summary>
        void OnDataFeatureMouseDoubleClick(DataFeature dataFeature, int dataFeatureIndex, double x, double y, double lat, double lng)
        {
            Point point = new Point((int)x, (int)y);
            LatLng location = new LatLng(lat, lng);
            this.map.RaiseEvent(new DataFeatureMouseDoubleClickRoutedEventArgs(dataFeature, dataFeatureIndex, point, location, (DataFeatureMouseDoubleClickEvent)));
        }

        /// <summary>
        /// This method and the three after it differ only in the identifier they pass. All four
        /// share DataFeatureMouseRoutedEventArgs, so handlers tell them apart only by which event
        /// they subscribed to.
        /// </summary>
        void OnDataFeatureMouseDown(DataFeature dataFeature, int dataFeatureIndex, double x, double y, double lat, double lng)
        {
            Point point = new Point((int)x, (int)y);
            LatLng location = new LatLng(lat, lng);
            this.map.RaiseEvent(new DataFeatureMouseRoutedEventArgs(dataFeature, dataFeatureIndex, point, location, (DataFeatureMouseDownEvent)));
        }

        void OnDataFeatureMouseOut(DataFeature dataFeature, int dataFeatureIndex, double x, double y, double lat, double lng)
        {
            Point point = new Point((int)x, (int)y);
            LatLng location = new LatLng(lat, lng);
            this.map.RaiseEvent(new DataFeatureMouseRoutedEventArgs(dataFeature, dataFeatureIndex, point, location, (DataFeatureMouseOutEvent)));
        }

        void OnDataFeatureMouseOver(DataFeature dataFeature, int dataFeatureIndex, double x, double y, double lat, double lng)
        {
            Point point = new Point((int)x, (int)y);
            LatLng location = new LatLng(lat, lng);
            this.map.RaiseEvent(new DataFeatureMouseRoutedEventArgs(dataFeature, dataFeatureIndex, point, location, (DataFeatureMouseOverEvent)));
        }

        /// <summary>
        /// Like the other raise methods, this runs synchronously on whatever thread the manager
        /// calls back on.
        /// </summary>
        void OnDataFeatureMouseUp(DataFeature dataFeature, int dataFeatureIndex, double x, double y, double lat, double lng)
        {
            Point point = new Point((int)x, (int)y);
            LatLng location = new LatLng(lat, lng);
            this.map.RaiseEvent(new DataFeatureMouseRoutedEventArgs(dataFeature, dataFeatureIndex, point, location, (DataFeatureMouseUpEvent)));
        }

        #endregion
    }
}
