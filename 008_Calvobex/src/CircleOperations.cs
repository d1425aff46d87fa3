using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.Features.Collections;

internal static class CircleOperations
{
    internal static void AddCircle(this CircleCollection self, CircleDisplayState entity)
    {
        CircleDisplaySettings displaySettings = entity.GetSettings(entity.DisplayMode);
        string strokeColor = "#" + ColorConverter.ToRgbString(displaySettings.StrokeColor);
        string fillColor = "#" + ColorConverter.ToRgbString(displaySettings.FillColor);

        self.Layer.Bridge.InvokeMember("circle.setOptions", new object[]
        {
            self.Layer.Id,
            entity.Circle.Position.Lat,
            entity.Circle.Position.Lng,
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

        self.Entries.Add(entity);
    }

    internal static void SetCircleFlag(this CircleCollection self, int index, bool value)
    {
        self.Layer.Bridge.InvokeMember("circle.setVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleToggle(this CircleCollection self, int index, bool value)
    {
        self.Layer.Bridge.InvokeMember("circle.setFocusableVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleState(this CircleCollection self, int index, bool value)
    {
        self.Layer.Bridge.InvokeMember("circle.setInvisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleOption(this CircleCollection self, int index, bool value)
    {
        self.Layer.Bridge.InvokeMember("circle.setStrokeOpacityAndVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleValue(this CircleCollection self, int index, int value)
    {
        self.Layer.Bridge.InvokeMember("circle.drawFocusableVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleVisibility(this CircleCollection self, int index, bool value)
    {
        self.Layer.Bridge.InvokeMember("circle.setStrokeWeightAndVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleEditable(this CircleCollection self, int index, bool value)
    {
        self.Layer.Bridge.InvokeMember("circle.setStrokeVisible", new object[] { self.Layer.Id, index, value });
    }

    internal static void SetCircleCenter(this CircleCollection self, int index, double lat, double lng)
    {
        self.Layer.Bridge.InvokeMember("circle.setPosition", new object[] { self.Layer.Id, index, lat, lng });
        CircleDisplayState entity = self.Entries[index];
        entity.Circle.Position.Lat = lat;
        entity.Circle.Position.Lng = lng;
    }

    internal static void SetCircleRadius(this CircleCollection self, int index, double radius)
    {
        self.Layer.Bridge.InvokeMember("circle.setRadius", new object[] { self.Layer.Id, index, radius });
        self.Entries[index].Circle.Radius = radius;
    }

    internal static void ApplyCircleStyle(this CircleCollection self, int index)
    {
        CircleDisplayState entity = self.Entries[index];
        CircleDisplaySettings displaySettings = entity.GetSettings(entity.DisplayMode);
        string strokeColor = "#" + ColorConverter.ToRgbString(displaySettings.StrokeColor);
        string fillColor = "#" + ColorConverter.ToRgbString(displaySettings.FillColor);

        self.Layer.Bridge.InvokeMember("circle.setOptions", new object[]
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
        self.Layer.Bridge.InvokeMember("circle.removeRecord", new object[] { self.Layer.Id, index });
        self.Entries.RemoveAt(index);
    }

    internal static void ClearCircles(this CircleCollection self)
    {
        self.Layer.Bridge.InvokeMember("circle.clearAllRecord", new object[] { self.Layer.Id });
        self.Entries.Clear();
    }
}
