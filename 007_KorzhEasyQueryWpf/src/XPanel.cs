/*
 * Templated control that displays query rows, exposing them through the bindable Rows property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Korzh.EasyQuery.Wpf {
    public class XPanel : Control {
        static XPanel() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XPanel), new FrameworkPropertyMetadata(typeof(XPanel)));
        }

        public XPanel() {
            // Each instance gets its own list; a default value given at registration would be
            // shared by all panels.
            Rows = new XRowList();
        }

        public const int VisualOffsetPerLevel = 12; //in pixels

        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(XRowList), typeof(XPanel));

        public XRowList Rows {
            get {
                return (XRowList)GetValue(RowsProperty);
            }
            set {
                SetValue(RowsProperty, value);
            }
        }

        /// <summary>
        /// ShowCheckBoxes is a plain field-backed property, so it cannot be a binding target and
        /// its changes raise no notification.
        /// </summary>
        private bool showCheckBoxes = false;

        public bool ShowCheckBoxes {
            get { return showCheckBoxes; }
            set { showCheckBoxes = value; }
        }
    }
}
