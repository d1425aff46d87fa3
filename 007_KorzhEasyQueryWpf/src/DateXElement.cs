/*
 * Shows a date as a link whose template supplies the link, its text, a popup and a calendar.
 * Clicking the link opens the popup; selecting a date closes it and stores a culture-dependent
 * short form in Text and a yyyy-MM-dd form in Value. ParseXmlNode fills both from markup, and a
 * creator maps the DateTime tag to this element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;

namespace Korzh.EasyQuery.Wpf
{
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class DateXElement : XElement
    {
        private Calendar calendar;

        private TextBlock linkText;

        private Popup popup;

        private Hyperlink hyperlink;

        static DateXElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateXElement),
                new FrameworkPropertyMetadata(typeof(DateXElement)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        private void AttachToVisualTree()
        {
            hyperlink = this.GetTemplateChild("PART_Hyperlink") as Hyperlink;
            linkText = this.GetTemplateChild("PART_LinkText") as TextBlock;
            popup = this.GetTemplateChild("PART_CalendarPopup") as Popup;
            calendar = this.GetTemplateChild("PART_Calendar") as Calendar;
            // All four parts are required; if any is missing nothing is bound or wired, so the
            // element only shows its template.
            if (hyperlink == null || linkText == null || popup == null || calendar == null)
                return;

            var bindingLink =  new Binding("Text") { Source = this };
            // The link's text follows this element's Text, so assigning Text after a selection
            // updates the link.
            linkText.SetBinding(TextBlock.TextProperty, bindingLink);
          
            var enableBinding = new Binding("IsEnabled") { Source = this };
            hyperlink.SetBinding(IsEnabledProperty, enableBinding);
            
            hyperlink.Click += hyperlink_Click;
            calendar.SelectedDatesChanged += calendar_SelectedDatesChanged;
        }

        void calendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing the selection also raises this event; with no date nothing changes and the
            // popup stays open.
            if (!calendar.SelectedDate.HasValue)
                return;

            // The popup closes before Text and Value are set.
            popup.IsOpen = false;
            Text = calendar.SelectedDate.Value.ToShortDateString();
            Value = calendar.SelectedDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }

        void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            popup.OpenWithCaution();
        }

        public override void ParseXmlNode(System.Xml.XmlNode node)
        {
            // Value comes from an optional attribute; Text is replaced only when the inner text is
            // not empty.
            if (node.Attributes["Value"] != null)
            {
                this.Value = node.Attributes["Value"].Value;
            }

            if (node.InnerText != "")
            {
                this.Text = node.InnerText;
            }
        }
    }

    class DateXElementCreator: IXElementCreator
    {
        public string TagName
        {
            get { return "DateTime"; }
        }

        public XElement Create()
        {
            return new DateXElement();
        }
    }
}
