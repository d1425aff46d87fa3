/*
 * Extends a toggle button with two dependency properties, a string Label that defaults to null and
 * a Dock ButtonPosition that defaults to Left, which styles, templates and bindings can target.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CalroNia.Wpf.Controls
{
    public class LabeledToggleButton : ToggleButton
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(LabeledToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// The text to be shown by the textblock.
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
        /// <summary>
        /// Both wrappers only call GetValue and SetValue. Bindings, styles and XAML set the
        /// registered property directly, so any logic put in a wrapper setter would be skipped.
        /// </summary>
        public static readonly DependencyProperty ButtonPositionProperty =
            DependencyProperty.Register("ButtonPosition", typeof(Dock), typeof(LabeledToggleButton), new PropertyMetadata(Dock.Left));

        /// <summary>
        /// The position of the text relative to the checkbox.
        /// </summary>
        public Dock ButtonPosition
        {
            get { return (Dock)GetValue(ButtonPositionProperty); }
            set { SetValue(ButtonPositionProperty, value); }
        }
    }
}
