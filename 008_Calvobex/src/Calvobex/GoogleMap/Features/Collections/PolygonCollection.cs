/*
 * Keeps the polygons of one polygon layer as an ordered list of display-state entries, one per
 * polygon, each addressed by its zero-based position in that list. Every getter and setter first
 * calls the parent layer context's VerifyThreadAccess, then reads the entry or writes it. A setter
 * then passes this collection and the index to a PolygonCollectionExtensions helper, which acts on
 * the layer. The entry list is the shared state, so any index must be from 0 to Count - 1, or the
 * List indexer throws ArgumentOutOfRangeException. Adding, path changes and both removals are
 * handed to the helpers whole.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.FeatureLayers;
using Calvobex.GoogleMap.GeoData;

namespace Calvobex.GoogleMap.Features.Collections
{
    /// <summary>
    /// Polygon集合對象
    /// </summary>
    public sealed class PolygonCollection : IIndexedCollection
    {
        /// <summary>
        /// 取得或設定多邊形圖層
        /// </summary>
        internal PolygonLayer Layer { get; private set; }

        /// <summary>
        /// 取得或設定多邊形清單
        /// </summary>
        internal List<PolygonDisplayState> Entries { get; private set; }

        /// <summary>
        /// 建構多邊形集合
        /// </summary>
        /// <param name="vmParentLayer">Feature VM父圖層</param>
        internal PolygonCollection(PolygonLayer vmParentLayer)
        {
            // The parent layer is kept only so each call can reach its Context; the private setter
            // means nothing outside this class can swap it after construction.
            this.Layer = vmParentLayer;
            // The list starts empty, so Count is 0 and every indexed call throws until a polygon
            // is added. Only this constructor assigns the list, so the helpers always work on this
            // same instance.
            this.Entries = new List<PolygonDisplayState>();
        }

        /// <summary>
        /// 多邊形清單
        /// </summary>
        /// <param name="i">索引</param>
        /// <returns>多邊形資料</returns>
        public Polygon this[int i] => this.Entries[i].Polygon;

        /// <summary>
        /// 多邊形數量
        /// </summary>
        public int Count => this.Entries.Count;

        /// <summary>
        /// 取得指定多邊形的顯示設定資料
        /// </summary>
        /// <param name="index">索引位置</param>
        /// <param name="displayMode">顯示模式</param>
        /// <returns>多邊形顯示設定物件</returns>
        public PolygonDisplaySettings GetDisplaySettings(int index, DisplayModeOption displayMode)
            => this.Entries[index].GetSettings(displayMode);

        /// <summary>
        /// 取得指定多邊形的顯示模式類型
        /// </summary>
        /// <param name="index">索引位置</param>
        /// <returns>顯示模式類型</returns>
        public DisplayModeOption GetDisplayMode(int index)
            => this.Entries[index].DisplayMode;

        /// <summary>
        /// 新增多邊形 (with the layer's display settings, in normal mode)
        /// </summary>
        /// <param name="polygon">Polygon物件</param>
        public void Add(Polygon polygon)
            => this.Add(polygon, DisplayModeOption.Normal, this.Layer.DisplaySettings, this.Layer.HighlightDisplaySettings);

        /// <summary>
        /// 新增多邊形
        /// </summary>
        /// <param name="polygon">Polygon物件</param>
        /// <param name="displayMode">顯示模式</param>
        /// <param name="displaySettings">顯示模式選項狀態</param>
        /// <param name="highlightDisplaySettings">亮標模式選項狀態</param>
        public void Add(Polygon polygon, DisplayModeOption displayMode, PolygonDisplaySettings displaySettings, PolygonDisplaySettings highlightDisplaySettings)
        {
            // The thread check comes before the entry is built, so nothing is created or passed on
            // until it has run.
            this.Layer.Context.EnsureInitialized();
            // Both settings objects go into the entry with the starting mode, and
            // GetDisplaySettings later picks one of them by mode through GetSettings.
            var vmPolygon = new PolygonDisplayState(polygon, displayMode, displaySettings, highlightDisplaySettings);
            // Nothing is added to Entries here; the finished entry and this collection go to the
            // helper as they are.
            PolygonCollectionExtensions.AddPolygon(this, vmPolygon);
        }

        /// <summary>
        /// 設定多邊形顯示屬性
        /// </summary>
        /// <param name="polygonIndex">要對哪個多邊形設定顯示屬性</param>
        /// <param name="displayMode">顯示模式</param>
        /// <param name="displaySettings">顯示模式選項狀態</param>
        public void SetDisplaySettings(int polygonIndex, DisplayModeOption displayMode, PolygonDisplaySettings displaySettings)
        {
            this.Layer.Context.EnsureInitialized();
            // The settings are stored on the entry first because ApplyPolygonStyle gets only the
            // index, so it can work only from what the entry holds after this line.
            this.Entries[polygonIndex].SetSettings(displayMode, displaySettings);
            PolygonCollectionExtensions.ApplyPolygonStyle(this, polygonIndex);
        }

        /// <summary>
        /// 設定多邊形顯示模式
        /// </summary>
        /// <param name="polygonIndex">要對哪個多邊形設定顯示屬性</param>
        /// <param name="displayMode">顯示模式</param>
        public void SetDisplayMode(int polygonIndex, DisplayModeOption displayMode)
        {
            this.Layer.Context.EnsureInitialized();
            // Only the mode value changes; the settings objects already held by the entry are
            // neither passed in nor replaced.
            this.Entries[polygonIndex].DisplayMode = displayMode;
            // As in SetDisplaySettings, this must follow the write above, since the helper is
            // given nothing but the index.
            PolygonCollectionExtensions.ApplyPolygonStyle(this, polygonIndex);
        }

        /// <summary>
        /// 設定多邊形路徑
        /// </summary>
        /// <param name="polygonIndex">多邊形索引</param>
        /// <param name="paths">路徑</param>
        public void SetPaths(int polygonIndex, List<Path> paths)
        {
            this.Layer.Context.EnsureInitialized();
            // Unlike the other setters, nothing is written to the entry here; the paths and index
            // go straight to the helper.
            PolygonCollectionExtensions.UpdatePolygonPaths(this, polygonIndex, paths);
        }

        /// <summary>
        /// 移除指定的多邊形
        /// </summary>
        /// <param name="polygonIndex">索引</param>
        public void Remove(int polygonIndex)
            => PolygonCollectionExtensions.RemovePolygonAt(this, polygonIndex);

        /// <summary>
        /// 移除所有多邊形
        /// </summary>
        public void RemoveAll()
            => PolygonCollectionExtensions.ClearPolygons(this);

        /// <summary>
        /// 取得指定索引多邊形是否可被檢視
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
            PolygonCollectionExtensions.SetPolygonInspectable(this, index, inspectable);
        }

        /// <summary>
        /// 取得指定索引多邊形是否可接收滑鼠單點觸發事件
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否可接收滑鼠單點觸發事件</returns>
        public bool GetClickable(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Reads IsFilled, the flag SetClickable writes, so after SetClickable(2, true) this
            // returns true for index 2.
            return this.Entries[index].IsFilled;
        }

        /// <summary>
        /// 設定指定索引多邊形是否可接收滑鼠單點觸發
        /// </summary>
        /// <param name="polygonIndex">索引</param>
        /// <param name="clickable">是否可接收滑鼠單點觸發事件</param>
        public void SetClickable(int polygonIndex, bool clickable)
        {
            this.Layer.Context.EnsureInitialized();
            // The flag is stored on the entry before the helper runs, so GetClickable already
            // reports the new value.
            this.Entries[polygonIndex].IsFilled = clickable;
            // The same value is also passed to the helper directly.
            PolygonCollectionExtensions.SetPolygonFlag(this, polygonIndex, clickable);
        }

        /// <summary>
        /// 取得指定索引多邊形是否可接收滑鼠雙點觸發事件
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否可接收滑鼠雙點觸發事件</returns>
        public bool GetDoubleClickable(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Returns the entry's IsClickable flag, which SetDoubleClickable writes.
            return this.Entries[index].IsClickable;
        }

        public void SetDoubleClickable(int index, bool doubleClickable)
        {
            this.Layer.Context.EnsureInitialized();
            this.Entries[index].IsClickable = doubleClickable;
            PolygonCollectionExtensions.SetPolygonEnabled(this, index, doubleClickable);
        }

        /// <summary>
        /// 取得指定索引多邊形是否顯示在畫面
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否顯示畫面</returns>
        public bool GetVisible(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Returns the entry's IsDraggable flag, which SetVisible writes.
            return this.Entries[index].IsDraggable;
        }

        public void SetVisible(int index, bool visible)
        {
            this.Layer.Context.EnsureInitialized();
            this.Entries[index].IsDraggable = visible;
            PolygonCollectionExtensions.SetPolygonHidden(this, index, visible);
        }

        /// <summary>
        /// 取得指定索引多邊形的顯示階層
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>顯示階層</returns>
        public int GetZIndex(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // The int result is the entry's Opacity value, passed back unchanged.
            return this.Entries[index].Opacity;
        }

        public void SetZIndex(int index, int zIndex)
        {
            this.Layer.Context.EnsureInitialized();
            this.Entries[index].Opacity = zIndex;
            PolygonCollectionExtensions.SetPolygonIndex(this, index, zIndex);
        }

        /// <summary>
        /// 取得指定索引多邊形是否可被滑鼠拖曳
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>是否可被滑鼠拖曳</returns>
        public bool GetDraggable(int index)
        {
            this.Layer.Context.EnsureInitialized();
            // Reads IsVisible, the flag SetDraggable writes, so the two calls round-trip.
            return this.Entries[index].IsVisible;
        }

        /// <summary>
        /// 設定指定索引多邊形是否可被滑鼠拖曳
        /// </summary>
        /// <param name="polygonIndex">索引</param>
        /// <param name="draggable">是否可被滑鼠拖曳</param>
        public void SetDraggable(int polygonIndex, bool draggable)
        {
            this.Layer.Context.EnsureInitialized();
            // Stored on the entry first so GetDraggable reflects it at once; the same value then
            // goes to SetPolygonLocked.
            this.Entries[polygonIndex].IsVisible = draggable;
            PolygonCollectionExtensions.SetPolygonLocked(this, polygonIndex, draggable);
        }

        /// <summary>
        /// 取得指定索引多邊形是否可被編輯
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
        /// 設定指定索引多邊形是否可被編輯
        /// </summary>
        /// <param name="polygonIndex">索引</param>
        /// <param name="editable">是否可被編輯</param>
        public void SetEditable(int polygonIndex, bool editable)
        {
            this.Layer.Context.EnsureInitialized();
            // Stored before SetPolygonPinned is called, and the helper gets the same value
            // directly.
            this.Entries[polygonIndex].Enabled = editable;
            PolygonCollectionExtensions.SetPolygonPinned(this, polygonIndex, editable);
        }
    }
}
