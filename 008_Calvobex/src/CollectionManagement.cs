/*
 * Extension methods mirror heatmaps, icons and polygons into a script host by calling named
 * members through InvokeMember on an object reached from each collection's layer. Every call
 * passes the layer Id first and, for single-item operations, the item's index, so the host
 * addresses items by layer and position. For heatmaps and polygons, add, remove and clear also
 * change the collection's Entries list after the script call, which keeps its indices in step with
 * those sent. Colours, radius, opacity and image paths come from the settings for each item's
 * current DisplayMode and are turned into strings or numbers before sending.
 */
using System.Collections.Generic;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.GeoData.Extensions;

internal static class HeatmapCollectionExtensions
{
    /// <summary>
    /// Looks up the settings for the heatmap's current display mode, then sends points, radius,
    /// opacity, gradient and the layer's visibility in one call.
    /// </summary>
    internal static void AddHeatmap(this HeatmapCollection collection, HeatmapDisplayState heatmap)
    {
        HeatmapDisplaySettings ds = heatmap.GetSettings(heatmap.DisplayMode);

        // Points and gradient are sent as formatted text, not as .NET objects.
        var g = WeightedLatLngText.FormatWeightedLatLngs(0, heatmap.Heatmap.WeightedLatLngs);
        var c = ColorEncoder.FormatColorList(0, ds.Gradient);
        collection.Layer.Owner.InvokeMember("h.add", new object[]
        {
            collection.Layer.Id,
            g,
            ds.Radius,
            ds.Opacity,
            c,
            collection.Layer.Visible
        });
        // Appended only after the script call returns, so the new entry's index equals the old
        // Count, which is the position later calls send. If InvokeMember throws, Entries is left
        // unchanged.
        collection.Entries.Add(heatmap);
    }

    /// <summary>
    /// Resends only radius, opacity and gradient from the entry's current display mode. Point data
    /// is sent separately through SetHeatmapData.
    /// </summary>
    internal static void UpdateHeatmap(this HeatmapCollection collection, int index)
    {
        HeatmapDisplaySettings ds;

        var heatmap = collection.Entries[index];
        ds = heatmap.GetSettings(heatmap.DisplayMode);
        var c = ColorEncoder.FormatColorList(0, ds.Gradient);
        collection.Layer.Owner.InvokeMember("h.update", new object[]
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
        // Forwards the flag for the item at index without storing it on the C# side.
        collection.Layer.Owner.InvokeMember("h.setV", new object[] { collection.Layer.Id, index, value });
    }

    internal static void RemoveHeatmapAt(this HeatmapCollection collection, int index)
    {
        collection.Layer.Owner.InvokeMember("h.remove", new object[] { collection.Layer.Id, index });
        // The entry is removed after the host call so both sides drop the same position. Later
        // items shift down by one: removing index 1 from [A, B, C] leaves C at index 1.
        collection.Entries.RemoveAt(index);
    }

    internal static void ClearHeatmaps(this HeatmapCollection collection)
    {
        collection.Layer.Owner.InvokeMember("h.clear", new object[] { collection.Layer.Id });
        // Empties Entries once the host has cleared the layer, so indices start again from 0.
        collection.Entries.Clear();
    }

    internal static void SetHeatmapData(this HeatmapCollection collection, int index, List<Calvobex.GoogleMap.GeoData.WeightedLatLng> weightedLatLngs)
    {
        // Sends the points in the same text format AddHeatmap uses. The entry's stored heatmap is
        // not modified here.
        collection.Layer.Owner.InvokeMember("h.setData", new object[] { collection.Layer.Id, index, WeightedLatLngText.FormatWeightedLatLngs(0, weightedLatLngs) });
    }
}

internal static class IconCollectionExtensions
{
    /// <summary>
    /// Measures the icon image and its label before adding the marker at the icon's latitude and
    /// longitude, along with its text, description and state flags.
    /// </summary>
    internal static void AddIcon(this IconCollection collection, IconDisplayState icon)
    {
        var ds = icon.GetSettings(icon.DisplayMode);
        string file = ds.IconImagePath;
        System.Drawing.Point p = default;
        int cw = default;

        // The image is opened only to read its width and is disposed at once. Image.FromFile
        // throws if the path is missing or is not a valid image.
        using (var img = System.Drawing.Image.FromFile(file))
            p = PointResolver.ResolvePoint(img.Width, icon.Icon.Text, out cw);

        // Text colour comes from ToHexString with no "#" added here, unlike the polygon colours.
        // cw is sent as a CSS length: 24 becomes "24px".
        collection.Layer.Map.InvokeMember("i.add", new object[]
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

    /// <summary>
    /// Repeats AddIcon's measuring step but identifies the icon by index and leaves out its
    /// coordinates and state flags.
    /// </summary>
    internal static void UpdateIcon(this IconCollection collection, int index, IconDisplayState icon)
    {
        var ds = icon.GetSettings(icon.DisplayMode);
        string file = ds.IconImagePath;
        System.Drawing.Point p = default;
        int cw = default;

        using (var img = System.Drawing.Image.FromFile(file))
            p = PointResolver.ResolvePoint(img.Width, icon.Icon.Text, out cw);

        collection.Layer.Map.InvokeMember("i.modify", new object[]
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

    /// <summary>
    /// These setters each send one value with the layer Id and index and compute nothing locally.
    /// The index must match the icon's position on the host.
    /// </summary>
    internal static void SetIconFlag(this IconCollection collection, int index, bool value)
    {
        collection.Layer.Map.InvokeMember("i.setN", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconEnabled(this IconCollection collection, int index, bool value)
    {
        collection.Layer.Map.InvokeMember("i.setC", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconHidden(this IconCollection collection, int index, bool value)
    {
        collection.Layer.Map.InvokeMember("i.setDC", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconSelected(this IconCollection collection, int index, bool value)
    {
        collection.Layer.Map.InvokeMember("i.setV", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconIndex(this IconCollection collection, int index, int zIndex)
    {
        collection.Layer.Map.InvokeMember("i.setI", new object[] { collection.Layer.Id, index, zIndex });
    }

    internal static void SetIconLocked(this IconCollection collection, int index, bool value)
    {
        collection.Layer.Map.InvokeMember("i.setD", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconPinned(this IconCollection collection, int index, bool value)
    {
        collection.Layer.Map.InvokeMember("i.setE", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetIconPosition(this IconCollection collection, int index, double lat, double lng)
    {
        // Latitude is sent before longitude, the same order AddIcon uses.
        collection.Layer.Map.InvokeMember("i.setP", new object[] { collection.Layer.Id, index, lat, lng });
    }

    internal static void RemoveIconAt(this IconCollection collection, int index)
    {
        collection.Layer.Map.InvokeMember("i.remove", new object[] { collection.Layer.Id, index });
    }

    internal static void ClearIcons(this IconCollection collection)
    {
        collection.Layer.Map.InvokeMember("i.clear", new object[] { collection.Layer.Id });
    }
}

internal static class PolygonCollectionExtensions
{
    /// <summary>
    /// Sends the path JSON, stroke and fill styling from the current display mode, and the layer's
    /// flags as the polygon's starting values. The per-index setters below change those values
    /// afterwards.
    /// </summary>
    internal static void AddPolygon(this PolygonCollection collection, PolygonDisplayState polygon)
    {
        var ds = polygon.GetSettings(polygon.DisplayMode);
        var g = PathExtensions.ToJsonList(polygon.Polygon.Paths);
        // A "#" is prepended to both the stroke and the fill colour strings before sending.
        string c = "#" + ColorConverter.ToRgbString(ds.StrokeColor), f = "#" + ColorConverter.ToRgbString(ds.FillColor);

        collection.Layer.Context.InvokeMember("p.add", new object[]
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
        // Appended after the host call, as in AddHeatmap, so the entry's index matches the
        // position on the host.
        collection.Entries.Add(polygon);
    }

    internal static void SetPolygonInspectable(this PolygonCollection collection, int index, bool inspectable)
    {
        collection.Layer.Context.InvokeMember("p.setIn", new object[] { collection.Layer.Id, index, inspectable });
    }

    internal static void SetPolygonFlag(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.Context.InvokeMember("p.setC", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetPolygonEnabled(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.Context.InvokeMember("p.setDC", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetPolygonHidden(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.Context.InvokeMember("p.setV", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetPolygonIndex(this PolygonCollection collection, int index, int zIndex)
    {
        collection.Layer.Context.InvokeMember("p.setI", new object[] { collection.Layer.Id, index, zIndex });
    }

    internal static void SetPolygonLocked(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.Context.InvokeMember("p.setD", new object[] { collection.Layer.Id, index, value });
    }

    internal static void SetPolygonPinned(this PolygonCollection collection, int index, bool value)
    {
        collection.Layer.Context.InvokeMember("p.setEd", new object[] { collection.Layer.Id, index, value });
    }

    /// <summary>
    /// Sends the new paths as JSON, then replaces the entry's paths with the list passed in.
    /// </summary>
    internal static void UpdatePolygonPaths(this PolygonCollection collection, int index, List<Calvobex.GoogleMap.GeoData.Path> path)
    {
        var polygon = collection.Entries[index];
        var json = PathExtensions.ToJsonList(path);

        collection.Layer.Context.InvokeMember("p.modify", new object[] { collection.Layer.Id, index, json });
        // The old list is cleared only when it is a different object. If the caller passed the
        // entry's own list, clearing it would empty the data just assigned.
        if (polygon.Polygon.Paths != path) polygon.Polygon.Paths.Clear();
        // The entry now holds the caller's list itself, so later changes the caller makes to that
        // list show up here.
        polygon.Polygon.Paths = path;
    }

    internal static void RemovePolygonAt(this PolygonCollection collection, int index)
    {
        collection.Layer.Context.InvokeMember("p.remove", new object[] { collection.Layer.Id, index });
        // Positions after index shift down by one in Entries, so callers must use the updated
        // indices.
        collection.Entries.RemoveAt(index);
    }

    internal static void ClearPolygons(this PolygonCollection collection)
    {
        collection.Layer.Context.InvokeMember("p.clear", new object[] { collection.Layer.Id });
        collection.Entries.Clear();
    }

    /// <summary>
    /// Rereads the settings for the entry's current DisplayMode on every call and resends only
    /// stroke and fill styling. Paths and flags are left as they are.
    /// </summary>
    internal static void ApplyPolygonStyle(this PolygonCollection collection, int index)
    {
        var polygon = collection.Entries[index];
        var ds = polygon.GetSettings(polygon.DisplayMode);
        string c = "#" + ColorConverter.ToRgbString(ds.StrokeColor), f = "#" + ColorConverter.ToRgbString(ds.FillColor);
        collection.Layer.Context.InvokeMember("p.setStyle", new object[] { collection.Layer.Id, index, c, ds.StrokeOpacity, ds.StrokeWeight, f, ds.FillOpacity });
    }
}
