/*
 * Groups pin markers under one name and propagates layer-wide settings to every marker in the
 * group. A setter first records the new value in a private field, then loops over MarkerCollection
 * by index and applies it through the collection's per-marker Set method, so the fields describe
 * the state the markers were last given. Both settings objects are readonly and are only ever
 * updated in place through CopyFrom. Only code in this assembly can create a layer, and the
 * constructor must finish building MarkerCollection before any looping setter runs.
 */
using Calvobex.GoogleMap.Features;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;

namespace Calvobex.GoogleMap.FeatureLayers.MarkerLayers.PinLayers
{

    /// <summary>
    /// 标记点Pin图层，存储封装了绑定地图后的API可调用对象
    /// </summary>
    public sealed class Pin3Layer : IFeatureLayer
    {

        #region 内部属性：图层所绑定的地图桥接对象；可由其它类调用以实现部分功能，用外部不可见

        /// <summary>
        /// 存储绑定的地图桥接对象
        /// </summary>
        internal BridgeBase Context { get; private set; }

        #endregion

        #region 外部属性

        /// <summary>
        /// 地图要素图层类型
        /// </summary>
        public EFeatureLayerType FeatureLayerType { get; private set; }

        /// <summary>
        /// 唯一标识、JavaScript对象名称
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// 展示名称
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Pin标记点对象的默认展示设置
        /// </summary>
        public Pin3DisplaySettings MarkerDisplaySettings
        {
            get
            {
                return _markerDisplaySettings;
            }

            // A null value is dropped without any change. Because the backing field is readonly,
            // the new values are copied into the same instance, so the getter keeps returning one
            // object for the whole life of the layer.
            set
            {
                if (value == null) return;
                _markerDisplaySettings.CopyFrom(value);

                // The loop has no equality check; assigning identical settings still sends them to
                // every marker in default mode, while an empty collection only keeps the copy.
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _markerDisplaySettings);
                }
            }
        }

        /// <summary>
        /// Pin标记点对象的高亮展示设置
        /// </summary>
        public Pin3DisplaySettings MarkerHighlightDisplaySettings
        {
            get
            {
                return _markerHighlightDisplaySettings;
            }

            // Same in-place copy as the default settings, but it is applied to each marker's
            // Highlight slot; the default slot is not touched.
            set
            {
                if (value == null) return;
                _markerHighlightDisplaySettings.CopyFrom(value);

                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Highlight, _markerHighlightDisplaySettings);
                }
            }
        }

        /// <summary>
        /// 此图层中包含的标记点Pin集合
        /// </summary>
        public Pin3Collection MarkerCollection { get; private set; }

        /// <summary>
        /// 展示此Pin标记点说明信息对话窗口（气泡图）的标志
        /// </summary>
        public bool ShowMarkerDescription
        {
            get
            {
                return _showMarkerDescription;
            }

            // Setting the current value again returns at once. Otherwise the field is updated
            // before the loop, so a marker looking back at the layer during the loop would see the
            // new value. The other flag setters work the same way.
            set
            {
                if (_showMarkerDescription == value) return;
                this._showMarkerDescription = value;
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetShowDescription(i, _showMarkerDescription);
                }
            }
        }

        /// <summary>
        /// 标记点可检索的标志
        /// </summary>
        public bool MarkerInspectable
        {
            get
            {
                return _markerInspectable;
            }

            set
            {
                if (_markerInspectable == value) return;
                this._markerInspectable = value;
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetInspectable(i, _markerInspectable);
                }
            }
        }

        /// <summary>
        /// 标记点可单击的标志
        /// </summary>
        public bool MarkerClickable
        {
            get
            {
                return _markerClickable;
            }

            set
            {
                if (_markerClickable == value) return;
                this._markerClickable = value;
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetClickable(i, _markerClickable);
                }
            }
        }

        /// <summary>
        /// 标记点可双击的标志
        /// </summary>
        public bool MarkerDoubleClickable
        {
            get
            {
                return _markerDoubleClickable;
            }

            set
            {
                if (_markerDoubleClickable == value) return;
                this._markerDoubleClickable = value;
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDoubleClickable(i, _markerDoubleClickable);
                }
            }
        }

        /// <summary>
        /// 标记点可拖拽的标志
        /// </summary>
        public bool MarkerDraggable
        {
            get
            {
                return _markerDraggable;
            }

            // The only marker flag that starts as false, so markers cannot be dragged until this
            // is turned on.
            set
            {
                if (_markerDraggable == value) return;
                this._markerDraggable = value;
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDraggable(i, _markerDraggable);
                }
            }
        }

        /// <summary>
        /// 元素可见性控制标志
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }

            set
            {
                if (_visible == value) return;
                this._visible = value;
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetVisible(i, _visible);
                }
            }
        }

        /// <summary>
        /// Layer-wide stacking order; it is never stored below zero.
        /// </summary>
        public int ZIndex
        {
            get
            {
                return _zIndex;
            }

            set
            {
                if (_zIndex == value) return;
                // Values below zero become 0. For example, going from 2 to -1 stores 0 and pushes
                // 0 to all markers. Because the early return tests the raw value, assigning -1
                // while ZIndex is already 0 still loops and resends 0.
                if (value < 0)
                {
                    _zIndex = 0;
                }
                else
                {
                    this._zIndex = value;
                }
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetZIndex(i, _zIndex);
                }
            }
        }

        /// <summary>
        /// 持久存储开发人员自定义的对象、数据
        /// </summary>
        public object Tag
        {
            get
            {
                return _tag;
            }
            // The value is kept as given and never passed to the markers.
            set
            {
                this._tag = value;
            }
        }

        #endregion

        #region 私有字段：用于实现属性

        /// <summary>
        /// 展示此Pin标记点说明信息对话窗口（气泡图）的标志
        /// </summary>
        private bool _showMarkerDescription = true;

        /// <summary>
        /// 标记点可检索的标志
        /// </summary>
        private bool _markerInspectable = true;

        /// <summary>
        /// 标记点可单击的标志
        /// </summary>
        private bool _markerClickable = true;

        /// <summary>
        /// 标记点可双击的标志
        /// </summary>
        private bool _markerDoubleClickable = true;

        /// <summary>
        /// 标记点可拖拽的标志
        /// </summary>
        private bool _markerDraggable = false;

        /// <summary>
        /// 元素可见性控制标志
        /// </summary>
        private bool _visible = true;

        /// <summary>
        /// Starts at 0, which is also the floor the ZIndex setter enforces.
        /// </summary>
        private int _zIndex = 0;

        /// <summary>
        /// Pin标记点对象的默认展示设置
        /// </summary>
        private readonly Pin3DisplaySettings _markerDisplaySettings = new Pin3DisplaySettings();

        /// <summary>
        /// Pin标记点对象的高亮展示设置
        /// </summary>
        private readonly Pin3DisplaySettings _markerHighlightDisplaySettings = new Pin3DisplaySettings() { FillColor = Color.LightBlue };

        /// <summary>
        /// 持久存储开发人员自定义的对象、数据
        /// </summary>
        private object _tag;

        #endregion

        #region 构造方法和初始化方法

        /// <summary>
        /// 内部构造方法（语法安全）
        /// </summary>
        internal Pin3Layer(BridgeBase context, string idAndName, object tag = null)
        {
            // Context is assigned first so that the collection created at the end receives a layer
            // whose bridge is already bound.
            Context = context;
            FeatureLayerType = EFeatureLayerType.Pin3;
            // The same string becomes both the fixed Id and the initial DisplayName; renaming
            // through DisplayName later leaves Id unchanged.
            DisplayName = idAndName;
            Id = idAndName;
            Tag = tag;
            // Built last, after field initializers have set up both settings objects and the flag
            // defaults; every looping setter relies on this being non-null.
            MarkerCollection = new Pin3Collection(this);
        }

        #endregion

    }
}
