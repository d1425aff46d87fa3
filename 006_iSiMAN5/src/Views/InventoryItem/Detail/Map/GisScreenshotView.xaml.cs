using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Mapsui.Geometries;
using Mapsui.UI.Wpf;
using MahApps.Metro.Controls;
using CalroNia.Wpf.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map;

public partial class GisScreenshotView : MetroWindow
{
    /// <summary>
    /// Timestamp in milliseconds of the last wheel event let through.
    /// </summary>
    private int _lastWheelTimestamp = int.MinValue;

    public GisScreenshotView() => InitializeComponent();

    /// <summary>
    /// Zoom in loop.
    /// </summary>
    private void MapControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Unlike the georeferencing window, these handlers ignore the sender and always act on the
        // single MapControl field.
        if (e.ClickCount == 2)
        {
            var point = e.GetPosition(MapControl).ToMapsui();
            var mapInfo = MapControl.GetMapInfo(point);
            // Zoom happens only on empty map area, where GetMapInfo returns null or no records.
            if (mapInfo == null || mapInfo.MapInfoRecords.Count == 0)
            {
                // A left double-click zooms in at the point and a right double-click zooms out.
                if (e.LeftButton == MouseButtonState.Pressed)
                    MapControl.Navigator.ZoomIn(point);
                else if (e.RightButton == MouseButtonState.Pressed)
                    MapControl.Navigator.ZoomOut(point);
            }
        }
        else
        {
            // A single click takes keyboard focus so the zoom keys work.
            if (!MapControl.IsKeyboardFocused)
                MapControl.Focus();
        }
    }

    private void MapControl_KeyUp(object sender, KeyEventArgs e)
    {
        // Key.Add is the numeric keypad plus and OemPlus is the main keyboard plus.
        if (e.Key is Key.Add or Key.OemPlus)
        {
            MapControl.Navigator.ZoomIn();
            e.Handled = true;
        }

        if (e.Key is Key.Subtract or Key.OemMinus)
        {
            MapControl.Navigator.ZoomOut();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Focusing the map when the window loads lets the zoom keys work without a first click.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (!MapControl.IsKeyboardFocused)
            MapControl.Focus();
    }

    /// <summary>
    /// Limit maximum trackpad scrolling speed.
    /// </summary>
    private void MapControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Events less than 100 ms after the last accepted one are swallowed. For example, if the
        // last accepted event was at 2000, one at 2099 is dropped and one at 2100 is accepted.
        if (Math.Abs(e.Timestamp - _lastWheelTimestamp) < 100)
            e.Handled = true;
        else
            _lastWheelTimestamp = e.Timestamp;
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new EmptyWindowAutomationPeer(this);
}
