/*
 * Holds text and value pairs for menus and lists, optionally nested. ValueItem keeps Text, Value
 * and Children as dependency properties so they can be bound. ValueItemList collects these items
 * and can fill itself from a small XML document.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml;

namespace Korzh.EasyQuery.Wpf {
    public class ValueItem : DependencyObject {
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty ChildrenProperty;

        static ValueItem() {
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ValueItem));
            ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(ValueItem));
            ChildrenProperty = DependencyProperty.Register("Children", typeof(ValueItemList), typeof(ValueItem));
        }

        /// <summary>
        /// The constructor takes the value first and the text second.
        /// </summary>
        public ValueItem(string value, string text) {
            Value = value;
            Text = text;
        }

        /// <summary>
        /// The value doubles as the display text.
        /// </summary>
        public ValueItem(string value)
            : this(value, value) {
        }

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Value {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ValueItemList Children {
            get { return (ValueItemList)GetValue(ChildrenProperty); }
            set { SetValue(ChildrenProperty, value); }
        }

        /// <summary>
        /// Returns Text, so controls without a template display the caption.
        /// </summary>
        public override string ToString() {
            return Text;
        }

    }

    public class ValueItemList : ObservableCollection<ValueItem> {
        public void LoadFromXml(string xml) {
            // Clears first, so a load replaces the list rather than appending to it.
            Clear();
            if (!string.IsNullOrEmpty(xml)) {
                var d = new XmlDocument();
                // With a null resolver, parsing does not fetch external DTDs or entities.
                d.XmlResolver = null;
                d.LoadXml(xml);
                string t, v;
                // Each child of the root that has child nodes gives one item: the first child's
                // text is the value, and the second child's text is the display text, or the value
                // again if there is none. For example, <i><v>1</v><t>One</t></i> adds Text "One"
                // with Value "1". Nodes with no children are skipped.
                foreach (XmlNode node in d.DocumentElement.ChildNodes) {
                    if (node.ChildNodes.Count > 0) {
                        v = node.ChildNodes[0].InnerText;
                        if (node.ChildNodes.Count > 1) {
                            t = node.ChildNodes[1].InnerText;
                        }
                        else {
                            t = v;
                        }
                        Add(t, v);
                    }
                }
            }
            else {
                // An empty or null string yields one placeholder item with an empty value instead
                // of an empty list.
                Add("(empty)", "");
            }
        }

        /// <summary>
        /// The parameters run text then value, the reverse of the ValueItem constructor.
        /// </summary>
        public ValueItem Add(string text, string fvalue) {
            var item = new ValueItem(fvalue, text);
            base.Add(item);
            return item;
        }

    }
}
