/*
 * Shows a text value as a link that opens a popup TextBox for editing. The box is sized from the
 * displayed Text but filled with Value. Pressing Enter, or closing the popup any other way, copies
 * the box's text into both Text and Value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Korzh.EasyQuery.Wpf
{
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class EditXElement : XElement
    {
        private TextBlock textBlock;

        private System.Windows.Controls.Primitives.Popup popup;

        private TextBox textBox;

        private Hyperlink hyperlink;

        static EditXElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditXElement),
                new FrameworkPropertyMetadata(typeof(EditXElement)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        private void AttachToVisualTree()
        {
            textBlock = this.GetTemplateChild("PART_TextBlock") as TextBlock;
            if (textBlock != null)
            {
                textBox = new TextBox();
                // Enter is handled in OnTextBoxKeyDown; other keys go to the box as normal typing.
                textBox.KeyDown += OnTextBoxKeyDown;
                popup = new System.Windows.Controls.Primitives.Popup()
                {
                    Child = textBox,
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
                    PlacementTarget = textBlock,
                    StaysOpen = false,
                };
                // Because StaysOpen is false, clicking outside closes the popup and this commits
                // whatever was typed. Enter commits and closes, so the same text is assigned again
                // here.
                popup.Closed += (o, e) =>
                {
                    this.Text = textBox.Text;
                    this.Value = textBox.Text;
                };

                hyperlink = new Hyperlink();
                hyperlink.Click += OnHyperlinkClick;

                var hyperlinkTextBlock = new TextBlock();
                
                var textBinding = new System.Windows.Data.Binding("Text") {Source = this};
                hyperlinkTextBlock.SetBinding(TextBlock.TextProperty, textBinding);

                var enableBinding = new System.Windows.Data.Binding("IsEnabled") { Source = this };
                hyperlink.SetBinding(IsEnabledProperty, enableBinding);

                hyperlink.Inlines.Add(hyperlinkTextBlock);
                
                textBlock.Inlines.Add(popup);
                textBlock.Inlines.Add(hyperlink);
            }
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Text = textBox.Text;
                this.Value = textBox.Text;
                popup.IsOpen = false;
            }
        }

        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            popup.OpenWithCaution();
            textBox.Text = this.Text;
            // Text is loaded first only to measure it: MinWidth is the right edge after its last
            // character, but at least 80, e.g. an edge of 120 gives 120 and one of 30 gives 80.
            // The box is then refilled with Value, which is what gets edited.
            textBox.MinWidth = System.Math.Max(80, textBox.GetRectFromCharacterIndex(textBox.Text.Length).Right);
            textBox.Text = this.Value;
            textBox.Focus();
            // Selecting everything lets typing replace the old value at once.
            textBox.SelectAll();
        }
    }
}
