/*
 * A window with two Mapsui map controls side by side, one for the image and one for the map, which
 * share the same mouse, keyboard and wheel handlers. Each handler acts on the control that raised
 * the event. Both maps therefore get double-click zoom, focus on a single click, plus/minus key
 * zoom and a throttled wheel. The wheel throttle keeps one timestamp for the whole window, so
 * scrolling either map also delays scrolling on the other.
 */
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

public partial class GeoreferencingView : MetroWindow
{
    /// <summary>
    /// Timestamp in milliseconds of the last wheel event let through, shared by both map controls.
    /// </summary>
    private int _lastWheelTimestamp = int.MinValue;

    public GeoreferencingView() => InitializeComponent();

    /// <summary>
    /// Zoom in loop.
    /// </summary>
    private void MapControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is MapControl mapCtrl)
        {
            if (e.ClickCount == 2)
            {
                var point = e.GetPosition(mapCtrl).ToMapsui();
                var mapInfo = mapCtrl.GetMapInfo(point);
                // Zoom happens only when GetMapInfo reports no map feature under the point.
                if (mapInfo == null || mapInfo.MapInfoRecords.Count == 0)
                {
                    // A left double-click zooms in at the point and a right double-click zooms
                    // out.
                    if (e.LeftButton == MouseButtonState.Pressed)
                        mapCtrl.Navigator.ZoomIn(point);
                    else if (e.RightButton == MouseButtonState.Pressed)
                        mapCtrl.Navigator.ZoomOut(point);
                }
            }
            else
            {
                // A single click gives the map keyboard focus so the zoom keys in KeyUp reach it.
                if (!mapCtrl.IsKeyboardFocused)
                    mapCtrl.Focus();
            }
        }
    }

    private void MapControl_KeyUp(object sender, KeyEventArgs e)
    {
        if (sender is MapControl mapCtrl)
        {
            // Key.Add is the numeric keypad plus and OemPlus is the main keyboard plus.
            if (e.Key is Key.Add or Key.OemPlus)
            {
                mapCtrl.Navigator.ZoomIn();
                e.Handled = true;
            }

            if (e.Key is Key.Subtract or Key.OemMinus)
            {
                mapCtrl.Navigator.ZoomOut();
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Limit maximum trackpad scrolling speed.
    /// </summary>
    private void MapControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // An event less than 100 ms after the last accepted one is swallowed and does not move the
        // reference. For example, with the last accepted event at 5000, an event at 5080 is
        // dropped and one at 5100 is accepted.
        if (Math.Abs(e.Timestamp - _lastWheelTimestamp) < 100)
            e.Handled = true;
        else
            _lastWheelTimestamp = e.Timestamp;
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new EmptyWindowAutomationPeer(this);
}
