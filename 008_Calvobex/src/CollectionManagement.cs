using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.GeoData.Extensions;

internal static class HeatmapCollectionExtensions
{
    internal static void AddHeatmap(this HeatmapCollection collection, HeatmapDisplayState heatmap)
    {
        HeatmapDisplaySettings ds = heatmap.GetSettings(heatmap.DisplayMode);

        var g = WeightedLatLngText.FormatWeightedLatLngs(0, heatmap.Heatmap.Locations);
        var c = ColorEncoder.FormatColorList(0, ds.Gradient);
        collection.Layer.HeatmapHost.InvokeMember("h.add", new object[]
        {
            collection.Layer.Id,
            g,
            ds.Radius,
            ds.Opacity,
            c,
            collection.Layer.Visible
        });
        collection.Entries.Add(heatmap);
    }

    internal static void UpdateHeatmap(this HeatmapCollection collection, int index)
    {
        HeatmapDisplaySettings ds;

        var heatmap = collection.Entries[index];
        ds = heatmap.GetSettings(heatmap.DisplayMode);
        var c = ColorEncoder.FormatColorList(0, ds.Gradient);
        collection.Layer.HeatmapHost.InvokeMember("h.update", new object[]
        {
            collection.Layer.Id,
            index,
            ds.Radius,
            ds.Opacity,
            c
        });
    }

    internal static void SetHeatmapFlag(this HeatmapCollection collection, int index, bool value)
    {
        collection.Layer.HeatmapHost.InvokeMember("h.setV", new object[] { collection.Layer.Id, index, value });
    }

    internal static void RemoveHeatmapAt(this HeatmapCollection collection, int index)
    {
        collection.Layer.HeatmapHost.InvokeMember("h.remove", new object[] { collection.Layer.Id, index });
        collection.Entries.RemoveAt(index);
    }

    internal static void ClearHeatmaps(this HeatmapCollection collection)
    {
        collection.Layer.HeatmapHost.InvokeMember("h.clear", new object[] { collection.Layer.Id });
        collection.Entries.Clear();
    }
}

internal static class IconCollectionExtensions
{
    internal static void AddIcon(this IconCollection collection, IconDisplayState icon)
    {
        var ds = icon.GetSettings(icon.DisplayMode);
        string file = ds.IconImagePath;
        System.Drawing.Point p = default;
        int cw = default;

        using (var img = System.Drawing.Image.FromFile(file))
            p = PointResolver.ResolvePoint(img.Width, icon.Icon.Text, out cw);

        collection.Layer.IconHost.InvokeMember("i.add", new object[]
        {
            collection.Layer.Id,
            icon.Icon.Lat,
            icon.Icon.Lng,
            file,
            p.X,
            p.Y,
            ColorConverter.ToHexString(ds.TextColor),
            PointResolver.LookupKey,
            cw + "px",
            icon.Icon.Text,
            icon.Icon.Description,
            icon.Active,
            icon.IsOutlined,
            icon.IsFilled,
            icon.IsClickable,
            icon.IsDraggable,
            icon.Opacity,
            icon.IsVisible
        });
    }

    internal static void UpdateIcon(this IconCollection collection, int index, IconDisplayState icon)
    {
        var ds = icon.GetSettings(icon.DisplayMode);
        string file = ds.IconImagePath;
        System.Drawing.Point p = default;
        int cw = default;

        using (var img = System.Drawing.Image.FromFile(file))
            p = PointResolver.ResolvePoint(img.Width, icon.Icon.Text, out cw);

        collection.Layer.IconHost.InvokeMember("i.modify", new object[]
        {
            collection.Layer.Id,
            index,
            file,
            p.X,
            p.Y,
            ColorConverter.ToHexString(ds.TextColor),
            PointResolver.LookupKey,
            cw + "px",
            icon.Icon.Text,
            icon.Icon.Description
        });
    }

    internal static void SetIconFlag(this IconCollection collection, int index, bool value)
    {
        collection.Layer.IconHost.InvokeMember("i.setN", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconEnabled(this IconCollection collection, int index, bool value)
    {
        collection.Layer.IconHost.InvokeMember("i.setC", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconHidden(this IconCollection collection, int index, bool value)
    {
        collection.Layer.IconHost.InvokeMember("i.setDC", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconSelected(this IconCollection collection, int index, bool value)
    {
        collection.Layer.IconHost.InvokeMember("i.setV", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconIndex(this IconCollection collection, int index, int zIndex)
    {
        collection.Layer.IconHost.InvokeMember("i.setI", new object[] { collection.Layer.Id, index, zIndex });
    }

    internal static void SetIconLocked(this IconCollection collection, int index, bool value)
    {
        collection.Layer.IconHost.InvokeMember("i.setD", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconPinned(this IconCollection collection, int index, bool value)
    {
        collection.Layer.IconHost.InvokeMember("i.setE", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconPosition(this IconCollection collection, int index, double lat, double lng)
    {
        collection.Layer.IconHost.InvokeMember("i.setP", new object[] { collection.Layer.Id, index, lat, lng });
    }

    internal static void RemoveIconAt(this IconCollection collection, int index)
    {
        collection.Layer.IconHost.InvokeMember("i.remove", new object[] { collection.Layer.Id, index });
    }

    internal static void ClearIcons(this IconCollection collection)
    {
        collection.Layer.IconHost.InvokeMember("i.clear", new object[] { collection.Layer.Id });
    }
}

internal static class PolygonCollectionExtensions
{
    internal static void AddPolygon(this PolygonCollection collection, PolygonDisplayState polygon)
    {
        var ds = polygon.GetSettings(polygon.DisplayMode);
        var g = PathExtensions.ToJsonList(polygon.Polygon.Path);
        string c = "#" + ColorConverter.ToRgbString(ds.StrokeColor), f = "#" + ColorConverter.ToRgbString(ds.FillColor);

        collection.Layer.PolygonHost.InvokeMember("p.add", new object[]
        {
            collection.Layer.Id,
            g,
            c,
            ds.StrokeOpacity,
            ds.StrokeWeight,
            f,
            ds.FillOpacity,
            collection.Layer.Inspectable,
            collection.Layer.Clickable,
            collection.Layer.DoubleClickable,
            collection.Layer.Visible,
            collection.Layer.ZIndex,
            collection.Layer.Draggable,
            collection.Layer.Editable
        });
        collection.Entries.Add(polygon);
    }

    internal static void SetPolygonInspectable(this PolygonCollection collection, int index, bool inspectable)
    {
        collection.Layer.PolygonHost.InvokeMember("p.setIn", new object[] { collection.Layer.Id, index, inspectable });
    }

    internal static void SetPolygonFlag(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.PolygonHost.InvokeMember("p.setC", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetPolygonEnabled(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.PolygonHost.InvokeMember("p.setDC", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetPolygonHidden(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.PolygonHost.InvokeMember("p.setV", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetPolygonIndex(this PolygonCollection collection, int index, int zIndex)
    {
        collection.Layer.PolygonHost.InvokeMember("p.setI", new object[] { collection.Layer.Id, index, zIndex });
    }

    internal static void SetPolygonLocked(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.PolygonHost.InvokeMember("p.setD", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetPolygonPinned(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.PolygonHost.InvokeMember("p.setEd", new object[] { collection.Layer.Id, index, value });
    }

    internal static void UpdatePolygonPaths(this PolygonCollection collection, int index, List<Calvobex.GoogleMap.GeoData.Path> path)
    {
        var polygon = collection.Entries[index];
        var json = PathExtensions.ToJsonList(path);

        collection.Layer.PolygonHost.InvokeMember("p.modify", new object[] { collection.Layer.Id, index, json });
        polygon.Polygon.Path.Clear();
        polygon.Polygon.Path = path;
    }

    internal static void RemovePolygonAt(this PolygonCollection collection, int index)
    {
        collection.Layer.PolygonHost.InvokeMember("p.remove", new object[] { collection.Layer.Id, index });
        collection.Entries.RemoveAt(index);
    }

    internal static void ClearPolygons(this PolygonCollection collection)
    {
        collection.Layer.PolygonHost.InvokeMember("p.clear", new object[] { collection.Layer.Id });
        collection.Entries.Clear();
    }
}
