/*
 * Shows a date as a clickable link; clicking opens a popup holding a DatePicker preloaded with the
 * shown text. Choosing a date from the calendar, or typing one and pressing Enter, stores a
 * culture-dependent short form in Text and a yyyy-MM-dd form in Value, then closes the popup.
 * ParseXmlNode restores both from markup, and a creator maps the DateTime tag to this element.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Korzh.EasyQuery.Wpf
{
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class DateEditXElement : XElement
    {
        private TextBlock textBlock;

        private DatePicker datePicker;

        private Popup popup;

        private Hyperlink hyperlink;

        private IFormatProvider _formatProvider;

        static DateEditXElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateEditXElement),
                new FrameworkPropertyMetadata(typeof(DateEditXElement)));
        }

        public string DateFormat { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
            // AttachToVisualTree runs before these assignments, so the link's StringFormat binding
            // is built with whatever DateFormat held then; DateFormat and the culture are reset on
            // each template application.
            DateFormat = "d";
            _formatProvider = Thread.CurrentThread.CurrentCulture;
        }

        private void AttachToVisualTree()
        {
            textBlock = this.GetTemplateChild("PART_TextBlock") as TextBlock;
            if (textBlock != null)
            {
                datePicker = new DatePicker();
                datePicker.PreviewKeyDown += OnTextBoxKeyDown;

                popup = new Popup() { 
                    Child = datePicker, 
                    Placement = PlacementMode.Relative,
                    PlacementTarget = textBlock, 
                    StaysOpen = false 
                };
                // Closing the popup, e.g. by clicking outside since StaysOpen is false, also
                // closes the picker's dropdown if it is still open.
                popup.Closed += (o, e) =>
                {
                    if (datePicker.IsDropDownOpen)
                        datePicker.IsDropDownOpen = false;
                };

                // Picking from the calendar commits the selection and closes the popup.
                datePicker.CalendarClosed += (o, e) =>
                {
                    SetDatePickerValue();
                    popup.IsOpen = false;
                };

                hyperlink = new Hyperlink();
                hyperlink.Click += OnHyperlinkClick;

                var hyperlinkTextBlock = new TextBlock();
           
                // StringFormat is copied from DateFormat when the binding is created, not read
                // later.
                var btextBinding = new System.Windows.Data.Binding("Text") { Source = this, StringFormat = DateFormat };

                hyperlinkTextBlock.SetBinding(TextBlock.TextProperty, btextBinding);

                var enableBinding = new System.Windows.Data.Binding("IsEnabled") { Source = this };

                hyperlink.SetBinding(IsEnabledProperty, enableBinding);

                hyperlink.Inlines.Add(hyperlinkTextBlock);

                // Popup and link become inlines of the template's TextBlock, and the popup is
                // placed relative to that block.
                textBlock.Inlines.Add(popup);
                textBlock.Inlines.Add(hyperlink);
                
            }
        }

        void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            DateTime date;
            // Typed text is parsed with the culture captured in OnApplyTemplate and treated as
            // local time; if parsing fails, Enter does nothing and the popup stays open.
            if (e.Key == Key.Return && DateTime.TryParse(datePicker.Text, _formatProvider, DateTimeStyles.AssumeLocal, out date))
            {
                datePicker.SelectedDate = date;
                SetDatePickerValue();
                popup.IsOpen = false;
            }
        }

        private void SetDatePickerValue()
        {
            // Without a selected date, Text and Value are left unchanged.
            if (datePicker.SelectedDate.HasValue)
            {
                Text = datePicker.SelectedDate.Value.ToShortDateString();
                // Value uses a fixed four-digit-year, month, day pattern regardless of display
                // format, while Text follows the current culture's short date.
                Value = datePicker.SelectedDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
        }

        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            popup.OpenWithCaution();
            // The picker starts from the displayed Text, not from Value.
            datePicker.Text = this.Text;
            datePicker.IsDropDownOpen = true;
            datePicker.Focus();
        }

        public override void ParseXmlNode(System.Xml.XmlNode node)
        {
            if (node.Attributes["Value"] != null)
            {
                this.Value = node.Attributes["Value"].Value;
            }

            // The Value attribute is optional, and empty inner text keeps the current Text.
            if (node.InnerText != "")
            {
                this.Text = node.InnerText;
            }
        }
    }

    class DateEditXElementCreator: IXElementCreator
    {
        public string TagName
        {
            get { return "DateTime"; }
        }

        public XElement Create()
        {
            return new DateEditXElement();
        }
    }
}
