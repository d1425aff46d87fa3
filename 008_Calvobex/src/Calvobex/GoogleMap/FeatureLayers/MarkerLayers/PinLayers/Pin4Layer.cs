/*
 * Keeps one group of pin markers together with shared settings, and pushes every layer-level
 * change out to each marker by index. Each setter stores the value in a private field and then
 * walks MarkerCollection from 0 to Count - 1, calling the matching per-marker Set method, so these
 * fields hold the current state for the whole group. Every looping setter reads
 * MarkerCollection.Count, which is why the constructor creates the collection before returning.
 * Layers can only be built inside this assembly, through the internal constructor, which binds the
 * bridge context once.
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
    public sealed class Pin4Layer : IFeatureLayer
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
        public Pin4DisplaySettings MarkerDisplaySettings
        {
            get
            {
                return _markerDisplaySettings;
            }

            // Null is ignored and the current settings stay in place. Otherwise the values are
            // copied into the existing object rather than replacing it, so a reference a caller
            // already took from the getter keeps showing the live defaults. There is no equality
            // check, so every assignment resends the settings to all markers.
            set
            {
                if (value == null) return;
                _markerDisplaySettings.CopyFrom(value);

                // Each marker receives the default-mode settings by index; on an empty collection
                // only the stored copy changes.
                for (int i = 0; i < MarkerCollection.Count; i++)
                {
                    MarkerCollection.SetDisplaySettings(i, DisplayModeOption.Normal, _markerDisplaySettings);
                }
            }
        }

        /// <summary>
        /// Pin标记点对象的高亮展示设置
        /// </summary>
        public Pin4DisplaySettings MarkerHighlightDisplaySettings
        {
            get
            {
                return _markerHighlightDisplaySettings;
            }

            // Uses the same copy-then-push order as the default settings, but it updates the
            // DisplayModeOption.Highlight slot of each marker and leaves their default settings
            // alone.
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
        public Pin4Collection MarkerCollection { get; private set; }

        /// <summary>
        /// 展示此Pin标记点说明信息对话窗口（气泡图）的标志
        /// </summary>
        public bool ShowMarkerDescription
        {
            get
            {
                return _showMarkerDescription;
            }

            // An unchanged value returns early and no marker is touched. A real change is stored
            // first and then sent to every marker, so the getter and the markers agree once the
            // loop ends. The flag setters below follow the same order.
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

            // New layers start with dragging off, because _markerDraggable defaults to false while
            // the other marker flags default to true.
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
        /// Stacking order shared by all markers in this layer; values below zero are never stored.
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
                // Negative input is clamped to 0. For example, setting 4 and then -3 leaves ZIndex
                // at 0 and sends 0 to every marker. The early return compares the raw input, so
                // setting -3 while already at 0 gets past it and resends 0.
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
            // Only stored for the caller; no marker is updated and the value is not checked.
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
        /// Starts at 0, the lowest value the ZIndex setter keeps.
        /// </summary>
        private int _zIndex = 0;

        /// <summary>
        /// Pin标记点对象的默认展示设置
        /// </summary>
        private Pin4DisplaySettings _markerDisplaySettings = new Pin4DisplaySettings();

        /// <summary>
        /// Pin标记点对象的高亮展示设置
        /// </summary>
        private Pin4DisplaySettings _markerHighlightDisplaySettings = new Pin4DisplaySettings() { FillColor = Color.LightBlue };

        /// <summary>
        /// 持久存储开发人员自定义的对象、数据
        /// </summary>
        private object _tag;

        #endregion

        #region 构造方法和初始化方法

        /// <summary>
        /// 内部构造方法（语法安全）
        /// </summary>
        internal Pin4Layer(BridgeBase context, string idAndName, object tag = null)
        {
            // The bridge is bound before the collection is created, so the collection built below
            // receives a layer whose Context is already set.
            Context = context;
            FeatureLayerType = EFeatureLayerType.Pin4;
            // One string serves as Id, which cannot change after construction, and as the first
            // DisplayName, which callers may later rename without affecting Id.
            DisplayName = idAndName;
            Id = idAndName;
            Tag = tag;
            // Created last, after field initializers have built both settings objects and set
            // every flag to its default; each looping setter needs this to be non-null.
            MarkerCollection = new Pin4Collection(this);
        }

        #endregion

    }
}
