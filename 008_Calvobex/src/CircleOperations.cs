/*
 * Extension methods that keep a circle layer's script state on the map and its local Entries list
 * in step. Each method calls a named script member on the layer's Map through InvokeMember,
 * passing the layer Id first and, for per-circle calls, an index. AddCircle and ApplyCircleStyle
 * turn the display settings for the entity's current DisplayMode into color strings and style
 * values. AddCircle, SetCircleCenter, SetCircleRadius, RemoveCircleAt and ClearCircles also change
 * Entries, while the other setters only forward a flag or number. Because AddCircle appends and
 * RemoveCircleAt removes by position, an index means the circle's current position in Entries.
 */
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features.Collections;

internal static class CircleOperations
{
    internal static void AddCircle(this CircleCollection self, CircleDisplayState entity)
    {
        // Settings are picked by the entity's current DisplayMode, so the same circle can be drawn
        // with different styling in each mode.
        CircleDisplaySettings displaySettings = entity.GetSettings(entity.DisplayMode);
        // Both colors get a leading '#' in front of the converter's output before they are sent to
        // the script.
        string strokeColor = "#" + ColorConverter.ToRgbString(displaySettings.StrokeColor);
        string fillColor = "#" + ColorConverter.ToRgbString(displaySettings.FillColor);

        // The full option set goes in this positional order: layer Id, center, radius, stroke and
        // fill styling, then the layer-wide interaction, visibility, ZIndex, drag and edit flags.
        self.Layer.Map.InvokeMember("circle.setOptions", new object[]
        {
            self.Layer.Id,
            entity.Circle.Center.Lat,
            entity.Circle.Center.Lng,
            entity.Circle.Radius,
            strokeColor,
            displaySettings.StrokeOpacity,
            displaySettings.StrokeWeight,
            fillColor,
            displaySettings.FillOpacity,
            self.Layer.Inspectable,
            self.Layer.Clickable,
            self.Layer.DoubleClickable,
            self.Layer.Visible,
            self.Layer.ZIndex,
            self.Layer.Draggable,
            self.Layer.Editable
        });

        // The entity is appended only after the script call returns, so a throwing call leaves
        // Entries unchanged; the new circle's index equals the old Entries count.
        self.Entries.Add(entity);
    }

    /// <summary>
    /// Forwards one per-circle flag to the script member named in the call and does not touch
    /// Entries, so no local copy of the flag is kept. The same holds for the setters below, up to
    /// SetCircleCenter.
    /// </summary>
    internal static void SetCircleFlag(this CircleCollection self, int index, bool value)
    {
        self.Layer.Map.InvokeMember("circle.setVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleToggle(this CircleCollection self, int index, bool value)
    {
        self.Layer.Map.InvokeMember("circle.setFocusableVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleState(this CircleCollection self, int index, bool value)
    {
        self.Layer.Map.InvokeMember("circle.setInvisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleOption(this CircleCollection self, int index, bool value)
    {
        self.Layer.Map.InvokeMember("circle.setStrokeOpacityAndVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleValue(this CircleCollection self, int index, int value)
    {
        self.Layer.Map.InvokeMember("circle.drawFocusableVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleVisibility(this CircleCollection self, int index, bool value)
    {
        self.Layer.Map.InvokeMember("circle.setStrokeWeightAndVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleEditable(this CircleCollection self, int index, bool value)
    {
        self.Layer.Map.InvokeMember("circle.setStrokeVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleCenter(this CircleCollection self, int index, double lat, double lng)
    {
        self.Layer.Map.InvokeMember("circle.setPosition", new object[] { self.Layer.Id, index, lat, lng });
        // The local center is updated after the map call, so Entries keeps matching what the
        // script was sent.
        CircleDisplayState entity = self.Entries[index];
        entity.Circle.Center.Lat = lat;
        entity.Circle.Center.Lng = lng;
    }

    internal static void SetCircleRadius(this CircleCollection self, int index, double radius)
    {
        self.Layer.Map.InvokeMember("circle.setRadius", new object[] { self.Layer.Id, index, radius });
        self.Entries[index].Circle.Radius = radius;
    }

    internal static void ApplyCircleStyle(this CircleCollection self, int index)
    {
        // Restyles an existing circle from its stored entity and sends only stroke and fill
        // values; center, radius and layer flags are not sent.
        CircleDisplayState entity = self.Entries[index];
        CircleDisplaySettings displaySettings = entity.GetSettings(entity.DisplayMode);
        string strokeColor = "#" + ColorConverter.ToRgbString(displaySettings.StrokeColor);
        string fillColor = "#" + ColorConverter.ToRgbString(displaySettings.FillColor);

        self.Layer.Map.InvokeMember("circle.setOptions", new object[]
        {
            self.Layer.Id,
            index,
            strokeColor,
            displaySettings.StrokeOpacity,
            displaySettings.StrokeWeight,
            fillColor,
            displaySettings.FillOpacity
        });
    }

    internal static void RemoveCircleAt(this CircleCollection self, int index)
    {
        self.Layer.Map.InvokeMember("circle.removeRecord", new object[] { self.Layer.Id, index });
        // Removing by position shifts every later circle down by one. For example, removing index
        // 1 of three circles makes the old index 2 become 1.
        self.Entries.RemoveAt(index);
    }

    internal static void ClearCircles(this CircleCollection self)
    {
        self.Layer.Map.InvokeMember("circle.clearAllRecord", new object[] { self.Layer.Id });
        self.Entries.Clear();
    }
}
