/*
 * Base control for the clickable parts of a query row. It holds a display Text, a stored Value
 * whose setter raises the bubbling ValueChanged event, and a SubType string. It also acts as a
 * factory that picks the concrete element class for a tag name, using a static registry of
 * creators shared by the whole application.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Collections.Generic;

namespace Korzh.EasyQuery.Wpf {
    public class XElement : Control {

        /// <summary>
        /// Keyed by IXElementCreator.TagName; Register overwrites any existing entry with the same
        /// tag.
        /// </summary>
        static private Dictionary<string, IXElementCreator> _creators = new Dictionary<string, IXElementCreator>();

        static XElement() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XElement), new FrameworkPropertyMetadata(typeof(XElement)));
        }

        public static string EmptyText { get; set; }

        public virtual void ParseXmlNode(XmlNode node) {
            
        }

        public static readonly DependencyProperty TextProperty = 
            DependencyProperty.Register("Text", typeof(string), typeof(XElement));

        public string Text {
            get {
                return (string)GetValue(TextProperty);
            }
            set {
                // Null or empty text is stored as "[click here]", so Text never reads back empty
                // after being set through this property.
                SetValue(TextProperty, string.IsNullOrEmpty(value) ? "[click here]" : value);
            }
        }

        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register("Value", typeof(string), typeof(XElement));

        public string Value {
            get {
                return (string)GetValue(ValueProperty);
            }
            set {
                SetValue(ValueProperty, value);
                // The event is raised on every assignment through this property, even when the
                // value is unchanged. Bindings that set ValueProperty directly bypass this setter
                // and do not raise it.
                RaiseEvent(new RoutedEventArgs(XElement.ValueChangedEvent, this));
            }
        }

        public string Data { get; set; }

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
                "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XElement));

        public event RoutedEventHandler ValueChanged {
            add { this.AddHandler(XElement.ValueChangedEvent, value); }
            remove { this.RemoveHandler(XElement.ValueChangedEvent, value); }
        }

        static private void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            XElement control = (XElement)d;
            control.RaiseEvent(new RoutedEventArgs(XElement.ValueChangedEvent, control));
        }

        static public XElement Create(string tagName) {
            // Any tag containing "sql" in any letter case, such as "SqlList", returns a
            // ListXElement before the registry is checked. Registered tags must match exactly, and
            // any other tag becomes an EditXElement.
            if (tagName.ToLower().Contains("sql")) return new ListXElement();
            if (_creators.ContainsKey(tagName)) return _creators[tagName].Create();
            return new EditXElement();
        }

        static public void Register(IXElementCreator creator) {
            _creators[creator.TagName] = creator;
        }

        /// <summary>
        /// SubType defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty SubTypeProperty =
            DependencyProperty.Register("SubType", typeof(string), typeof(XElement), new PropertyMetadata(""));

        public string SubType {
            get {
                return (string)GetValue(SubTypeProperty);
            }
            set {
                SetValue(SubTypeProperty, value);
            }
        }

    }
}
