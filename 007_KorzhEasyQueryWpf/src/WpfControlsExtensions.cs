/*
 * Opens context menus and popups with the menu drop alignment forced to left-aligned, and restores
 * the previous system setting when they close. The public MenuDropAlignment property is read-only,
 * so the value is written through reflection to the non-public static _menuDropAlignment field of
 * SystemParameters.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Korzh.EasyQuery.Wpf
{
    public static class WpfControlsExtensions
    {
        static readonly FieldInfo _menuDropAlignmentField;

        static WpfControlsExtensions()
        {
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
        }

        public static void SetMenuDropAlignment(bool isRight)
        {
            _menuDropAlignmentField.SetValue(null, isRight);
        }

        public static void OpenWithCaution(this ContextMenu menu) {
            var prevMenuDropAlignment = SystemParameters.MenuDropAlignment;
            RoutedEventHandler menuClosedHandler = null;
            // The handler removes itself, so it restores the value once per opening and does not
            // pile up across repeated opens.
            menuClosedHandler = (o, ec) => {
                SetMenuDropAlignment(prevMenuDropAlignment);
                menu.Closed -= menuClosedHandler;
            };

            menu.Closed += menuClosedHandler;
            // Set before IsOpen so that placement uses the forced alignment.
            SetMenuDropAlignment(false);
            menu.IsOpen = true;
        }

        public static void OpenWithCaution(this Popup popup) {
            var prevMenuDropAlignment = SystemParameters.MenuDropAlignment;
            EventHandler popupClosedHandler = null;
            popupClosedHandler = (o, ec) => {
                SetMenuDropAlignment(prevMenuDropAlignment);
                popup.Closed -= popupClosedHandler;
            };

            popup.Closed += popupClosedHandler;
            SetMenuDropAlignment(false);
            popup.IsOpen = true;
        }

    }
}
