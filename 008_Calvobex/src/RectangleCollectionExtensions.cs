/*
 * Extension methods on RectangleCollection forward rectangle operations to the layer's Host
 * through InvokeMember. Each call names the host member through StringDecryptor.DecryptString and
 * passes the layer Id first. Adding, changing bounds, removing and clearing also update Entries,
 * but only after the host call, so a host call that throws leaves Entries unchanged. The boolean
 * and int setters send to the host and touch nothing locally. The same value_Id is passed to the
 * host and used as the Entries index.
 */
using Calvobex.GoogleMap.Features.Collections;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.GeoData;

// Js内のRectangleと連携するための後付メソッド群です
static class RectangleCollectionExtensions
{
    internal static void AddRectangle(this RectangleCollection This, RectangleDisplaySet value)
    {
        // Only the settings for the set's current DisplayMode are sent. After a mode change,
        // UpdateRectangleStyle has to be called to send the other mode's style.
        RectangleDisplaySettings dispSett = value.GetModeSettings(value.DisplayMode);

        var strokeColor = "#" + ColorConverter.ToRgbString(dispSett.StrokeColor);
        var fillColor = "#" + ColorConverter.ToRgbString(dispSett.FillColor);

        var p = This.Layer.Host;
        // Arguments are positional: southwest lat/lng, then northeast lat/lng, then stroke and
        // fill style, then the layer flags with ZIndex between Visible and Draggable. Any
        // reordering must match what the host member expects.
        p.InvokeMember(StringDecryptor.DecryptString("", 58852), new object[] {
            This.Layer.Id,
            value.RectangleFeature.Bounds.SwLatLng.Lat, value.RectangleFeature.Bounds.SwLatLng.Lng, value.RectangleFeature.Bounds.NeLatLng.Lat, value.RectangleFeature.Bounds.NeLatLng.Lng,
            strokeColor, dispSett.StrokeOpacity, dispSett.StrokeWeight, fillColor, dispSett.FillOpacity,
            This.Layer.Inspectable, This.Layer.Clickable, This.Layer.DoubleClickable, This.Layer.Visible, This.Layer.ZIndex, This.Layer.Draggable, This.Layer.Editable
            });
        // The entry is appended after the host call, so its Entries index is the last position in
        // the list.
        This.Entries.Add(value);
    }

    internal static void SetRectangleToggle(this RectangleCollection This, int value_Id, bool value)
    {
        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 62103), new object[] { This.Layer.Id, value_Id, value });
    }

    internal static void SetRectangleEnabled(this RectangleCollection This, int value_Id, bool value)
    {
        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 62831), new object[] { This.Layer.Id, value_Id, value });
    }

    internal static void SetRectangleHighlight(this RectangleCollection This, int value_Id, bool value)
    {
        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 59962), new object[] { This.Layer.Id, value_Id, value });
    }

    internal static void SetRectangleLocked(this RectangleCollection This, int value_Id, bool value)
    {
        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 62774), new object[] { This.Layer.Id, value_Id, value });
    }

    internal static void SetRectangleIntValue(this RectangleCollection This, int value_Id, int value)
    {
        var p = This.Layer.Host;
        // Like the boolean setters, this sends only to the host and leaves the stored entry
        // untouched.
        p.InvokeMember(StringDecryptor.DecryptString("", 61220), new object[] { This.Layer.Id, value_Id, value });
    }

    internal static void SetRectangleVisibility(this RectangleCollection This, int value_Id, bool value)
    {
        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 59654), new object[] { This.Layer.Id, value_Id, value });
    }

    internal static void SetRectangleInspectable(this RectangleCollection This, int value_Id, bool value)
    {
        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 58400), new object[] { This.Layer.Id, value_Id, value });
    }

    /// <summary>
    /// These parameters take northeast first, unlike AddRectangle, which sends southwest first.
    /// Here the host receives ne and then sw.
    /// </summary>
    internal static void SetRectangleBounds(this RectangleCollection This, int value_Id,
        double neLat, double neLng,
        double swLat, double swLng)
    {
        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 58273), new object[] { This.Layer.Id, value_Id, neLat, neLng, swLat, swLng });
        // The stored bounds are replaced only once the host call returns.
        This.Entries[value_Id].RectangleFeature.Bounds = new LatLngBounds(neLat, neLng, swLat, swLng);
    }

    internal static void UpdateRectangleStyle(this RectangleCollection This, int value_Id)
    {
        // The style is rebuilt from the stored entry, so edit its settings or DisplayMode first
        // and then call this method to push the change.
        RectangleDisplaySet entry = This.Entries[value_Id];
        RectangleDisplaySettings dispSett = entry.GetModeSettings(entry.DisplayMode);
        var strokeColor = "#" + ColorConverter.ToRgbString(dispSett.StrokeColor);
        var fillColor = "#" + ColorConverter.ToRgbString(dispSett.FillColor);

        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 57697), new object[] { This.Layer.Id, value_Id,
            strokeColor, dispSett.StrokeOpacity, dispSett.StrokeWeight, fillColor, dispSett.FillOpacity });
    }

    internal static void RemoveRectangleAt(this RectangleCollection This, int value_Id)
    {
        var p = This.Layer.Host;
        p.InvokeMember(StringDecryptor.DecryptString("", 62351), new object[] { This.Layer.Id, value_Id });
        // Removing an entry shifts every later entry down one index, so a value_Id held for one of
        // them points one position further afterward.
        This.Entries.RemoveAt(value_Id);
    }

    internal static void ClearRectangles(this RectangleCollection This)
    {
        var p = This.Layer.Host;
        // Only the layer Id is sent, and then Entries is emptied.
        p.InvokeMember(StringDecryptor.DecryptString("", 63341), new object[] { This.Layer.Id });
        This.Entries.Clear();
    }
}
