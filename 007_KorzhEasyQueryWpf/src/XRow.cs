/*
 * One line of an XPanel: a templated control that shows its Elements side by side. It keeps the
 * panel it was built for, whose ShowCheckBoxes the row templates read, and its nesting level,
 * which the condition and column rows turn into a left margin.
 */
using System.Windows;
using System.Windows.Controls;

namespace Korzh.EasyQuery.Wpf {
    public class XRow : Control {
        static XRow() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XRow), new FrameworkPropertyMetadata(typeof(XRow)));
        }

        public XRow(XPanel panel, int level = 0) {
            Panel = panel;
            Level = level;
            Elements = new XElementList();
        }

        public XPanel Panel { get; }

        public int Level { get; }

        /// <summary>
        /// Shown left to right in the order added; the rows map element positions back to the
        /// condition's expressions, so the order is significant.
        /// </summary>
        public XElementList Elements { get; }
    }
}
