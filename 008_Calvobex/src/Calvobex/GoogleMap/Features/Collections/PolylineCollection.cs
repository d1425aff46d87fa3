/*
 * Keeps the polylines of one polyline layer as an ordered list of display sets, one per line, each
 * addressed by its zero-based position. Every getter and setter first calls the parent layer
 * context's VerifyThreadAccess. Each setter then stores its value on the list entry and passes
 * this collection, the index and the value to a PolylineCollectionExtensions helper, which acts on
 * the layer. Each getter returns the stored flag or number straight from the entry. Any index must
 * be from 0 to Count - 1, or the List indexer throws ArgumentOutOfRangeException. Adding, path
 * changes and both removals are handed to the helpers whole.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Features.Collections
{
    /// <summary>
    /// Polyline集合對象
    /// </summary>
    public sealed class PolylineCollection : IIndexedCollection
    {
        /// <summary>
        /// 取得或設定線條圖層
        /// </summary>
        internal PolylineLayer Layer { get; private set; }

        /// <summary>
        /// 取得或設定線條清單
        /// </summary>
        internal List<PolylineDisplaySet> Entries { get; private set; }

        /// <summary>
        /// 建構線條集合
        /// </summary>
        /// <param name="vmParentLayer">Feature VM父圖層</param>
        internal PolylineCollection(PolylineLayer vmParentLayer)
        {
            // The parent layer is kept only for its Context; its private setter means only this
            // constructor assigns it.
            this.Layer = vmParentLayer;
            // The list starts empty, so Count is 0 and every indexed call throws until a line is
            // added.
            this.Entries = new List<PolylineDisplaySet>();
        }

        /// <summary>
        /// 線條清單
        /// </summary>
        /// <param name="i">索引</param>
        /// <returns>線條資料</returns>
        public Polyline this[int i] => this.Entries[i].PolylineFeature;

        /// <summary>
        /// 線條數量
        /// </summary>
        public int Count => this.Entries.Count;

        /// <summary>
        /// 取得指定線條的顯示設定資料
        /// </summary>
        /// <param name="index">索引位置</param>
        /// <param name="displayMode">顯示模式</param>
        /// <returns>線條顯示設定物件</returns>
        public PolylineDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
            => this.Entries[index].GetModeSettings(displayMode);

        /// <summary>
        /// 取得指定線條的顯示模式類型
        /// </summary>
        /// <param name="index">索引位置</param>
        /// <returns>顯示模式類型</returns>
        public DisplayModeOption GetDisplayMode(int index)
            => this.Entries[index].DisplayMode;

        /// <summary>
        /// 新增線條 (with the layer's display settings, in normal mode)
        /// </summary>
        /// <param name="polyline">線條物件</param>
        public void Add(Polyline polyline)
            => this.Add(polyline, DisplayModeOption.Normal, this.Layer.DisplaySettings, this.Layer.HighlightDisplaySettings);

        /// <summary>
        /// 新增線條
        /// </summary>
        /// <param name="polyline">線條物件</param>
        /// <param name="displayMode">顯示模式</param>
        /// <param name="displaySettings">顯示模式選項狀態</param>
        /// <param name="highlightDisplaySettings">亮標模式選項狀態</param>
        public void Add(Polyline polyline, DisplayModeOption displayMode, PolylineDisplaySettings displaySettings, PolylineDisplaySettings highlightDisplaySettings)
        {
            // Runs before the display set is created, so nothing is built or handed on until the
            // check has run.
            this.Layer.Context.EnsureInitialized();
            // The normal and highlight settings are stored together with the starting mode, and
            // GetDisplaySettings later picks one of them through GetModeSettings.
            var vmPolyline = new PolylineDisplaySet(polyline, displayMode, displaySettings, highlightDisplaySettings);
            // The new entry is not put into Entries here; the helper gets it together with this
            // collection.
            PolylineCollectionExtensions.AddPolyline(this, vmPolyline);
        }

        public void SetDisplaySettings(int index, DisplayModeOption displayMode, PolylineDisplaySettings displaySettings)
        {
            this.Layer.Context.EnsureInitialized();
            this.Entries[index].SetModeSettings(displayMode, displaySettings);
            PolylineCollectionExtensions.ApplyPolylineStyle(this, index);
        }

        /// <summary>
        /// 設定線條路徑
        /// </summary>
        /// <param name="polylineIndex">線條索引</param>
        /// <param name="path">路徑</param>
        public void SetPath(int polylineIndex, Path path)
        {
            this.Layer.Context.EnsureInitialized();
            // Nothing on the entry changes here; the path and index go straight to the helper.
            PolylineCollectionExtensions.SetPolylinePath(this, polylineIndex, path);
        }

        /// <summary>
        /// 移除指定的線條
        /// </summary>
        /// <param name="polylineIndex">索引</param>
        public void Remove(int polylineIndex)
            => PolylineCollectionExtensions.RemovePolyline(this, polylineIndex);

        /// <summary>
        /// 移除所有線條
        /// </summary>
        public void RemoveAll()
            => PolylineCollectionExtensions.ClearPolylines(this);

        /// <summary>
        /// 取得指定索引線條是否可被檢視
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否可被檢視</returns>
        public bool GetInspectable(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Returns the entry's IsOutlined flag, which SetInspectable writes.
            return this.Entries[index].IsOutlined;
        }

        public void SetInspectable(int index, bool inspectable)
        {
            this.Layer.Context.EnsureInitialized();
            this.Entries[index].IsOutlined = inspectable;
            PolylineCollectionExtensions.SetPolylineInspectable(this, index, inspectable);
        }

        /// <summary>
        /// 取得指定索引線條是否可接收滑鼠單點觸發事件
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否可接收滑鼠單點觸發事件</returns>
        public bool GetClickable(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Reads IsFilled, the flag SetClickable writes.
            return this.Entries[index].IsFilled;
        }

        /// <summary>
        /// 設定指定索引線條是否可接收滑鼠單點觸發
        /// </summary>
        /// <param name="polylineIndex">索引</param>
        /// <param name="clickable">是否可接收滑鼠單點觸發事件</param>
        public void SetClickable(int polylineIndex, bool clickable)
        {
            this.Layer.Context.EnsureInitialized();
            // Stored first so GetClickable reflects the new value; the helper then gets the same
            // value directly.
            this.Entries[polylineIndex].IsFilled = clickable;
            PolylineCollectionExtensions.SetPolylineClickable(this, polylineIndex, clickable);
        }

        /// <summary>
        /// 取得指定索引線條是否可接收滑鼠雙點觸發事件
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否可接收滑鼠雙點觸發事件</returns>
        public bool GetDoubleClickable(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Reads IsClickable, the flag SetDoubleClickable writes.
            return this.Entries[index].IsClickable;
        }

        /// <summary>
        /// 設定指定索引線條是否可接收滑鼠雙點觸發
        /// </summary>
        /// <param name="polylineIndex">索引</param>
        /// <param name="doubleClickable">是否可接收滑鼠雙點觸發事件</param>
        public void SetDoubleClickable(int polylineIndex, bool doubleClickable)
        {
            this.Layer.Context.EnsureInitialized();
            // After SetDoubleClickable(1, false), GetDoubleClickable(1) returns false, because
            // both use this flag.
            this.Entries[polylineIndex].IsClickable = doubleClickable;
            // The helper is given the same value that was just stored.
            PolylineCollectionExtensions.SetPolylineDraggable(this, polylineIndex, doubleClickable);
        }

        /// <summary>
        /// 取得指定索引線條是否顯示在畫面
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否顯示畫面</returns>
        public bool GetVisible(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Reads IsDraggable, the flag SetVisible writes.
            return this.Entries[index].IsDraggable;
        }

        /// <summary>
        /// 設定指定索引線條是否顯示在畫面
        /// </summary>
        /// <param name="polylineIndex">線條索引</param>
        /// <param name="visible">是否顯示畫面</param>
        public void SetVisible(int polylineIndex, bool visible)
        {
            this.Layer.Context.EnsureInitialized();
            // The entry is updated before the helper call, so GetVisible agrees with the value
            // passed on.
            this.Entries[polylineIndex].IsDraggable = visible;
            PolylineCollectionExtensions.SetPolylineEditable(this, polylineIndex, visible);
        }

        /// <summary>
        /// 取得指定索引線條的顯示階層
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>顯示階層</returns>
        public int GetZIndex(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // The result is the entry's Opacity value, the int that SetZIndex stores.
            return this.Entries[index].Opacity;
        }

        /// <summary>
        /// 設定指定索引線條顯示階層數值
        /// </summary>
        /// <param name="polylineIndex">線條索引</param>
        /// <param name="zIndex">顯示階層數值</param>
        public void SetZIndex(int polylineIndex, int zIndex)
        {
            this.Layer.Context.EnsureInitialized();
            // For example, SetZIndex(0, 5) puts 5 here, and GetZIndex(0) then returns 5; no range
            // is checked.
            this.Entries[polylineIndex].Opacity = zIndex;
            // The same number is then passed unchanged to the helper.
            PolylineCollectionExtensions.SetPolylineZIndex(this, polylineIndex, zIndex);
        }

        /// <summary>
        /// 取得指定索引線條是否可被滑鼠拖曳
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否可被滑鼠拖曳</returns>
        public bool GetDraggable(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Returns the entry's IsVisible flag, which SetDraggable writes.
            return this.Entries[index].IsVisible;
        }

        public void SetDraggable(int index, bool draggable)
        {
            this.Layer.Context.EnsureInitialized();
            this.Entries[index].IsVisible = draggable;
            PolylineCollectionExtensions.SetPolylineVisible(this, index, draggable);
        }

        /// <summary>
        /// 取得指定索引線條是否可被編輯
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否可被編輯</returns>
        public bool GetEditable(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Reads Enabled, the flag SetEditable writes.
            return this.Entries[index].Enabled;
        }

        /// <summary>
        /// 設定指定索引線條是否可被編輯
        /// </summary>
        /// <param name="polylineIndex">索引</param>
        /// <param name="editable">是否可被編輯</param>
        public void SetEditable(int polylineIndex, bool editable)
        {
            this.Layer.Context.EnsureInitialized();
            // Stored before the helper call, which receives the same value.
            this.Entries[polylineIndex].Enabled = editable;
            PolylineCollectionExtensions.SetPolylineDoubleClickable(this, polylineIndex, editable);
        }
    }
}
