using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Maps;
using System;
using System.Drawing;

/// <summary>
/// 地圖設定
/// </summary>
internal class MapBridge
{
    /// <summary>
    /// 地圖對象
    /// </summary>
    internal BridgeBase Wrapped
    {
        get; private set;
    }

    /// <summary>
    /// 地圖設定
    /// </summary>
    internal MapBridge(BridgeBase runtime)
    {
        Wrapped = runtime;
    }

    /// <summary>
    /// 地圖樣式 ( Map Type )
    /// </summary>
    internal MapTypeIdOption GetMapTypeId()
    {
        return (MapTypeIdOption)(int)Wrapped.InvokeMember("mapTypeId");
    }

    /// <summary>
    /// 地圖樣式 ( Map Type )
    /// </summary>
    internal void SetMapTypeId(MapTypeIdOption runtime)
    {
        Wrapped.InvokeMember("setMapTypeId", new object[] { (int)runtime });
    }

    /// <summary>
    /// 地圖縮放比率
    /// </summary>
    internal int GetZoom()
    {
        return (int)Wrapped.InvokeMember("zoom");
    }
    /// <summary>
    /// 地圖縮放比率
    /// </summary>
    internal void SetZoom(int runtime)
    {
        Wrapped.InvokeMember("setZoom", new object[] { runtime });
    }
    /// <summary>
    /// 地圖中心座標
    /// </summary>
    internal LatLng GetCenter()
    {
        dynamic center = Wrapped.InvokeMember("mapCenter");
        return new LatLng((double)center.Lat, (double)center.Lng);
    }
    /// <summary>
    /// 地圖中心座標
    /// </summary>
    internal void SetCenter(LatLng runtime)
    {
        Wrapped.InvokeMember("setMapCenter", new object[] { runtime.Lat, runtime.Lng });
    }
    /// <summary>
    /// 地圖移動
    /// </summary>
    internal int GetHeading()
    {
        return (int)Wrapped.InvokeMember("heading");
    }
    /// <summary>
    /// 地圖移動
    /// </summary>
    internal void SetHeading(int runtime)
    {
        Wrapped.InvokeMember("setHeading", new object[] { runtime });
    }
    /// <summary>
    /// 地圖可見範圍
    /// </summary>
    internal LatLngBounds GetBounds()
    {
        dynamic bounds = Wrapped.InvokeMember("mapBounds");
        return new LatLngBounds((double)bounds.SouthWest.Lat, (double)bounds.SouthWest.Lng, (double)bounds.NorthEast.Lat, (double)bounds.NorthEast.Lng);
    }

    /// <summary>
    /// 地圖可見範圍
    /// </summary>
    internal void SetBounds(LatLngBounds runtime)
    {
        Wrapped.InvokeMember("mapBounds", new object[] { runtime.SwLatLng.Lat, runtime.SwLatLng.Lng, runtime.NeLatLng.Lat, runtime.NeLatLng.Lng });
    }
    /// <summary>
    /// 地圖可見範圍
    /// </summary>
    internal void SetRestriction(LatLngBounds runtime)
    {
        Wrapped.InvokeMember("fitMapBounds", new object[] { runtime.SwLatLng.Lat, runtime.SwLatLng.Lng, runtime.NeLatLng.Lat, runtime.NeLatLng.Lng });
    }
    /// <summary>
    /// 據差地圖中心的 px位置
    /// </summary>
    /// <param name="lat">緯度</param>
    /// <param name="lng">經度</param>
    internal LatLng ToLatLng(double lat, double lng)
    {
        dynamic data = Wrapped.InvokeMember("screenCenterPross", new object[] { lat, lng });
        return new LatLng((double)data.Lat, (double)data.Lng);
    }
    /// <summary>
    /// 獲取經緯度的 px位置
    /// </summary>
    /// <param name="lat">緯度</param>
    /// <param name="lng">經度</param>
    internal Point ToPoint(double lat, double lng)
    {
        dynamic data = Wrapped.InvokeMember("latLngGetPxPoint", new object[] { lat, lng });
        return new Point((int)data.X, (int)data.Y);
    }
    /// <summary>
    /// 顯示圖塊區域範圍
    /// </summary>
    internal int GetPadding()
    {
        return (int)Wrapped.InvokeMember("getDexX");
    }
    /// <summary>
    /// 顯示圖塊區域範圍
    /// </summary>
    internal void SetPadding(int runtime)
    {
        Wrapped.InvokeMember("setDexX", new object[] { runtime });
    }
    /// <summary>
    /// 重設地圖
    /// </summary>
    internal void Reset()
    {
        Wrapped.InvokeMember("clearCache");
    }
    /// <summary>
    /// 地圖旋轉
    /// </summary>
    internal int GetRotation()
    {
        return (int)Wrapped.InvokeMember("getDexY");
    }
    /// <summary>
    /// 地圖旋轉
    /// </summary>
    internal void SetRotation(int runtime)
    {
        Wrapped.InvokeMember("setDexY", new object[] { runtime });
    }
    /// <summary>
    /// 重新整理地圖
    /// </summary>
    internal void Refresh()
    {
        Wrapped.InvokeMember("refresh");
    }

    /// <summary>
    /// 地圖圖塊
    /// </summary>
    internal Bitmap GetSnapshot()
    {
        return Wrapped.CaptureImage() as Bitmap;
    }

}
