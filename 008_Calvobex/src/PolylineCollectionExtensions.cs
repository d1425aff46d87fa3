/*
 * Extension methods that mirror a polyline collection into a script-hosted map layer by calling
 * named members on the layer's Context, always passing the layer Id first. AddPolyline sends a new
 * line with its path, stroke style and the layer's interaction flags, then appends it to Entries.
 * Later calls address a line by its position in Entries, which stays lined up with the script side
 * because each add, remove and clear changes Entries only after the matching script call.
 * Arguments are positional, so their order must match what the script members expect.
 */
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.GeoData.Extensions;
using System;

internal static class PolylineCollectionExtensions
{
    /// <summary>
    /// Resolves the display settings for the polyline's current mode, sends a script Add whose
    /// argument list depends on the style type, then records the polyline locally.
    /// </summary>
    internal static void AddPolyline(this PolylineCollection me, PolylineDisplaySet polyline)
    {
        // The settings come from the current DisplayMode, so a later change of mode only shows on
        // the map once ApplyPolylineStyle reads them again.
        var display_settings = polyline.GetModeSettings(polyline.DisplayMode);

        Calvobex.GoogleMap.Styles.LineArrowStyle arrow_style = null;
        Calvobex.GoogleMap.Styles.LineDashStyle dash_style = null;
        // Type patterns never match null, so a missing Style falls to the default case and throws,
        // just like an unknown style type.
        switch (display_settings.Style)
        {
            case Calvobex.GoogleMap.Styles.LineArrowStyle a:
                arrow_style = a;
                break;
            case Calvobex.GoogleMap.Styles.LineDashStyle d:
                dash_style = d;
                break;
            default:
                throw new Exception("Polyline display_settings.Style not recognized");
        }

        // The path goes to the script as a JSON string built from the Path object, not as the
        // object itself.
        var path_encoded_string = PathExtensions.ToJson(polyline.PolylineFeature.Path);
        // The color is sent as a hex string with a leading '#'; if ToRgbString returns "FF0000",
        // the script receives "#FF0000".
        var color_string = $"#{ColorConverter.ToRgbString(display_settings.StrokeColor)}";
        if (arrow_style != null)
        {
            // The arrow option is sent as its integer value in third position, ahead of the color,
            // which gives this Add call one more argument than the other two branches.
            me.Layer.Context.InvokeMember("Add", new object[] {
                                                          me.Layer.Id, 
                                                          path_encoded_string, 
                                                          (int)arrow_style.Option, 
                                                          color_string, 
                                                          display_settings.StrokeOpacity, 
                                                          display_settings.StrokeWeight, 
                                                          me.Layer.Inspectable,
                                                          me.Layer.Clickable,
                                                          me.Layer.DoubleClickable,
                                                          me.Layer.Visible,
                                                          me.Layer.ZIndex,
                                                          me.Layer.Draggable,
                                                          me.Layer.Editable });
        } else if (dash_style.Option == Calvobex.GoogleMap.Styles.DashStyleOption.Dash)
        {
            // The dash case sends the id, path, color, opacity and weight with no style option,
            // followed by the layer's flags.
            me.Layer.Context.InvokeMember("Add", new object[] {
                                                          me.Layer.Id,
                                                          path_encoded_string,
                                                          color_string,
                                                          display_settings.StrokeOpacity,
                                                          display_settings.StrokeWeight,
                                                          me.Layer.Inspectable,
                                                          me.Layer.Clickable,
                                                          me.Layer.DoubleClickable,
                                                          me.Layer.Visible,
                                                          me.Layer.ZIndex,
                                                          me.Layer.Draggable,
                                                          me.Layer.Editable });
        } else
        {
            // Any other line style takes this branch, with the same argument layout as the dash
            // branch.
            me.Layer.Context.InvokeMember("Add", new object[] {
                                                          me.Layer.Id,
                                                          path_encoded_string,
                                                          color_string,
                                                          display_settings.StrokeOpacity,
                                                          display_settings.StrokeWeight,
                                                          me.Layer.Inspectable,
                                                          me.Layer.Clickable,
                                                          me.Layer.DoubleClickable,
                                                          me.Layer.Visible,
                                                          me.Layer.ZIndex,
                                                          me.Layer.Draggable,
                                                          me.Layer.Editable });
        }

        // The polyline is appended only after the script Add returns, so if that call throws,
        // Entries is unchanged, and on success its position here is the valueIndex the other
        // methods use.
        me.Entries.Add(polyline);
    }

    /// <summary>
    /// Each flag setter sends the layer Id, the line's index and the new value to a script member
    /// of the matching name, and updates nothing in Entries or the layer.
    /// </summary>
    internal static void SetPolylineClickable(this PolylineCollection me, int valueIndex, bool value)
    {
        me.Layer.Context.InvokeMember("SetClickable", new object[] {
                                                       me.Layer.Id,
                                                       valueIndex,
                                                       value });
    }

    /// <summary>
    /// Changes visibility on the script side for the line at valueIndex.
    /// </summary>
    internal static void SetPolylineVisible(this PolylineCollection me, int valueIndex, bool value)
    {
        me.Layer.Context.InvokeMember("SetVisible", new object[] {
                                                       me.Layer.Id,
                                                       valueIndex,
                                                       value });
    }

    /// <summary>
    /// Sends the inspectable flag for the line at valueIndex.
    /// </summary>
    internal static void SetPolylineInspectable(this PolylineCollection me, int valueIndex, bool value)
    {
        me.Layer.Context.InvokeMember("SetInspectable", new object[] {
                                                       me.Layer.Id,
                                                       valueIndex,
                                                       value });
    }

    /// <summary>
    /// Sends the draggable flag for the line at valueIndex.
    /// </summary>
    internal static void SetPolylineDraggable(this PolylineCollection me, int valueIndex, bool value)
    {
        me.Layer.Context.InvokeMember("SetDraggable", new object[] {
                                                       me.Layer.Id,
                                                       valueIndex,
                                                       value });
    }

    /// <summary>
    /// Sends the editable flag for the line at valueIndex.
    /// </summary>
    internal static void SetPolylineEditable(this PolylineCollection me, int valueIndex, bool value)
    {
        me.Layer.Context.InvokeMember("SetEditable", new object[] {
                                                       me.Layer.Id,
                                                       valueIndex,
                                                       value });
    }

    /// <summary>
    /// Unlike the other setters, the value here is an integer z-order, not a flag.
    /// </summary>
    internal static void SetPolylineZIndex(this PolylineCollection me, int valueIndex, int value)
    {
        me.Layer.Context.InvokeMember("SetZIndex", new object[] {
                                                       me.Layer.Id,
                                                       valueIndex,
                                                       value });
    }

    /// <summary>
    /// Sends the double-click flag for the line at valueIndex.
    /// </summary>
    internal static void SetPolylineDoubleClickable(this PolylineCollection me, int valueIndex, bool value)
    {
        me.Layer.Context.InvokeMember("SetDoubleClickable", new object[] {
                                                       me.Layer.Id,
                                                       valueIndex,
                                                       value });
    }

    /// <summary>
    /// Sends the new path to the script first, then replaces the path held by the local entry.
    /// </summary>
    internal static void SetPolylinePath(this PolylineCollection me, int valueIndex, Calvobex.GoogleMap.GeoData.Path path)
    {
        // The entry is read before the script call so that its current path can be compared with
        // the new one afterwards.
        var polyline = me.Entries[valueIndex];
        string path_encoded_string = PathExtensions.ToJson(path);

        me.Layer.Context.InvokeMember("Set", new object[] {
                                                       me.Layer.Id,
                                                       valueIndex,
                                                       path_encoded_string });
        // When a different Path object replaces the old one, the old object's point list is
        // emptied, which also affects any other code still holding it. When the same object is
        // passed back, the clear is skipped so the new path's points are not wiped.
        if (polyline.PolylineFeature.Path != path) polyline.PolylineFeature.Path.LatLngs.Clear();
        polyline.PolylineFeature.Path = path;
    }

    /// <summary>
    /// Sends only the stroke style, color, opacity and weight again, leaving the path and the layer
    /// flags as they are on the script side.
    /// </summary>
    internal static void ApplyPolylineStyle(this PolylineCollection me, int valueIndex)
    {
        Calvobex.GoogleMap.Styles.LineArrowStyle arrow_style = null;
        Calvobex.GoogleMap.Styles.LineDashStyle dash_style = null;

        var polyline = me.Entries[valueIndex];
        // Settings are resolved fresh from the entry's DisplayMode, so calling this after a mode
        // change pushes the new mode's look to the map.
        var display_settings = polyline.GetModeSettings(polyline.DisplayMode);
        switch (display_settings.Style)
        {
            case Calvobex.GoogleMap.Styles.LineArrowStyle a:
                arrow_style = a;
                break;
            case Calvobex.GoogleMap.Styles.LineDashStyle d:
                dash_style = d;
                break;
            default:
                throw new Exception("Polyline display_settings.Style not recognized");
        }

        var color_string = $"#{ColorConverter.ToRgbString(display_settings.StrokeColor)}";
        if (arrow_style != null)
        {
            // As in AddPolyline, the arrow branch puts the integer arrow option before the color.
            me.Layer.Context.InvokeMember("SetDisplaySettings", new object[] {
                                                           me.Layer.Id,
                                                           valueIndex,
                                                           (int)arrow_style.Option,
                                                           color_string,
                                                           display_settings.StrokeOpacity,
                                                           display_settings.StrokeWeight });
        }
        else if (dash_style.Option == Calvobex.GoogleMap.Styles.DashStyleOption.Dash)
        {
            // The dash case sends the index, color, opacity and weight with no style option.
            me.Layer.Context.InvokeMember("SetDisplaySettings", new object[] {
                                                           me.Layer.Id,
                                                           valueIndex,
                                                           color_string,
                                                           display_settings.StrokeOpacity,
                                                           display_settings.StrokeWeight });
        }
        else
        {
            me.Layer.Context.InvokeMember("SetDisplaySettings", new object[] {
                                                           me.Layer.Id,
                                                           valueIndex,
                                                           color_string,
                                                           display_settings.StrokeOpacity,
                                                           display_settings.StrokeWeight });
        }
    }

    /// <summary>
    /// Removes the line at index on the script side and then locally, so both sides shift later
    /// indices down together.
    /// </summary>
    internal static void RemovePolyline(this PolylineCollection me, int index)
    {
        me.Layer.Context.InvokeMember("RemoveAt", new object[] {
                                                       me.Layer.Id,
                                                       index });
        me.Entries.RemoveAt(index);
    }

    /// <summary>
    /// Clears every line in the layer on the script side, then empties Entries.
    /// </summary>
    internal static void ClearPolylines(this PolylineCollection me)
    {
        me.Layer.Context.InvokeMember("Clear", new object[] {
                                                       me.Layer.Id });
        me.Entries.Clear();
    }
}
