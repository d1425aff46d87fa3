/*
 * Lets a WordDocument be bound to an SfRichTextBoxAdv. Each change of the attached value loads the
 * new document into the box. Any other value, including null, resets the box to a new blank
 * document through the control's own command.
 */
using Syncfusion.DocIO.DLS;
using Syncfusion.Windows.Controls.RichTextBoxAdv;
using System.Windows;

namespace iSiMAN5.App.Controls.AttachedProperties
{
	class SfRichTextBoxAdvAttachedProperties
	{
		public static readonly DependencyProperty WordDocumentProperty =
            DependencyProperty.RegisterAttached(
				"WordDocument",
				typeof(WordDocument),
				typeof(SfRichTextBoxAdvAttachedProperties),
				new PropertyMetadata(OnWordDocumentChanged));

		/// <summary>
		/// The value must be a WordDocument or null, because the property is registered with that
		/// type and SetValue rejects anything else.
		/// </summary>
		public static void SetWordDocument(DependencyObject element, object value)
		{
			element.SetValue(WordDocumentProperty, value);
		}

		public static object GetWordDocument(DependencyObject element)
		{
			return element.GetValue(WordDocumentProperty);
		}

        private static void OnWordDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is SfRichTextBoxAdv richTextBoxAdv)
            {
                if (args.NewValue is WordDocument wordDocument)
                {
                    richTextBoxAdv.Load(wordDocument);
                }
                else
                {
                    SfRichTextBoxAdv.NewDocumentCommand.Execute(null, richTextBoxAdv);
                }
            }
        }

    }
}
