// Stand-in for Syncfusion's WPF tools (Syncfusion.Tools.WPF, Shared, SfSkinManager, RichTextBoxAdv,
// PdfViewer, SfSpreadsheet; not served: paid licence). Plain stand-ins on the WPF base controls,
// with only the members the app uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using Syncfusion.DocIO.DLS;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Shared")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.RichTextBoxAdv")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.PdfViewer")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Spreadsheet")]

namespace Syncfusion.Windows.Shared
{
    public enum DateTimePattern { ShortDate, LongDate, ShortTime, LongTime, FullDateTime, MonthDay, YearMonth, CustomPattern }
}

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>
    /// A plain list of TreeViewItemAdv containers: unlike the library's tree, it keeps no selected
    /// item and gives no expanding or collapsing of items.
    /// </summary>
    public class TreeViewAdv : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride() => new TreeViewItemAdv();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewItemAdv;
    }

    public class TreeViewItemAdv : HeaderedItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride() => new TreeViewItemAdv();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewItemAdv;
    }

    /// <summary>The drag-and-drop handler a tree is given; the stand-in tree starts no drag.</summary>
    public class TreeViewAdvDragDropController { }

    public class DragTreeViewItemAdvEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
        public List<TreeViewItemAdv> DraggingItems { get; set; }
        public object TargetDropItem { get; set; }
        public int DropIndex { get; set; }
    }

    /// <summary>A combo box whose selected items can be read and set as a whole.</summary>
    public class ComboBoxAdv : ComboBox
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(nameof(SelectedItems), typeof(IEnumerable), typeof(ComboBoxAdv));

        /// <summary>
        /// Holds only what was last set, or an empty array when nothing was; choosing items in the
        /// drop-down leaves it unchanged, whereas the library's multi-select box keeps it in step
        /// with the checked items.
        /// </summary>
        public IEnumerable SelectedItems
        {
            get => (IEnumerable)GetValue(SelectedItemsProperty) ?? new object[0];
            set => SetValue(SelectedItemsProperty, value);
        }
    }
}

namespace Syncfusion.SfSkinManager
{
    public static class SfSkinManager
    {
        /// <summary>The stand-in applies no skin, so there is nothing to release.</summary>
        public static void Dispose(DependencyObject obj) { }
    }
}

namespace Syncfusion.Windows.Controls.RichTextBoxAdv
{
    public class SfRichTextBoxAdv : Control
    {
        /// <summary>Clears the box to an empty document.</summary>
        public static readonly RoutedCommand NewDocumentCommand = new RoutedCommand(nameof(NewDocumentCommand), typeof(SfRichTextBoxAdv));

        /// <summary>
        /// Unlike the library's editor, this one draws no text and edits nothing; the command only
        /// replaces Document with a new empty WordDocument, and Document stays null until that
        /// command or Load runs.
        /// </summary>
        public SfRichTextBoxAdv() =>
            CommandBindings.Add(new CommandBinding(NewDocumentCommand, (s, e) => Document = new WordDocument()));

        public WordDocument Document { get; private set; }
        public void Load(WordDocument document) => Document = document;
    }
}

namespace Syncfusion.Windows.PdfViewer
{
    public abstract class AnnotationSettings
    {
        public string Author { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public Color Color { get; set; } = Colors.Red;
        public float Opacity { get; set; } = 1;
        public int Thickness { get; set; } = 1;
    }

    public class PdfViewerLineSettings : AnnotationSettings { }
    public class PdfViewerArrowSettings : AnnotationSettings { }
    public class PdfViewerRectangleSettings : AnnotationSettings { }
    public class PdfViewerCircleSettings : AnnotationSettings { }
    public class PdfViewerPolygonSettings : AnnotationSettings { }
    public class PdfViewerPolylineSettings : AnnotationSettings { }
    public class PdfViewerStampSettings : AnnotationSettings { }
    public class PdfViewerInkSettings : AnnotationSettings { }
    public class PdfViewerHighlightSettings : AnnotationSettings { }
    public class PdfViewerUnderlineSettings : AnnotationSettings { }
    public class PdfViewerStrikethroughSettings : AnnotationSettings { }
    public class PdfViewerStickyNoteSettings : AnnotationSettings { }

    public class PdfViewerFreeTextSettings : AnnotationSettings
    {
        public FontFamily FontFamily { get; set; } = new FontFamily("Arial");
        public float FontSize { get; set; } = 12;
    }

    /// <summary>Holds the document it is given and raises DocumentLoaded; it renders no pages.</summary>
    public class PdfViewerControl : Control
    {
        public static readonly DependencyProperty ItemSourceProperty = DependencyProperty.Register(
            nameof(ItemSource), typeof(object), typeof(PdfViewerControl),
            new PropertyMetadata(null, (d, e) => ((PdfViewerControl)d).OnDocument(e.NewValue)));

        public event EventHandler DocumentLoaded;

        public object ItemSource { get => GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }
        public object Document { get; private set; }

        public PdfViewerLineSettings LineAnnotationSettings { get; set; } = new PdfViewerLineSettings();
        public PdfViewerArrowSettings ArrowAnnotationSettings { get; set; } = new PdfViewerArrowSettings();
        public PdfViewerRectangleSettings RectangleAnnotationSettings { get; set; } = new PdfViewerRectangleSettings();
        public PdfViewerCircleSettings CircleAnnotationSettings { get; set; } = new PdfViewerCircleSettings();
        public PdfViewerPolygonSettings PolygonAnnotationSettings { get; set; } = new PdfViewerPolygonSettings();
        public PdfViewerPolylineSettings PolylineAnnotationSettings { get; set; } = new PdfViewerPolylineSettings();
        public PdfViewerStampSettings StampAnnotationSettings { get; set; } = new PdfViewerStampSettings();
        public PdfViewerInkSettings InkAnnotationSettings { get; set; } = new PdfViewerInkSettings();
        public PdfViewerHighlightSettings HighlightAnnotationSettings { get; set; } = new PdfViewerHighlightSettings();
        public PdfViewerUnderlineSettings UnderlineAnnotationSettings { get; set; } = new PdfViewerUnderlineSettings();
        public PdfViewerStrikethroughSettings StrikethroughAnnotationSettings { get; set; } = new PdfViewerStrikethroughSettings();
        public PdfViewerStickyNoteSettings StickyNoteAnnotationSettings { get; set; } = new PdfViewerStickyNoteSettings();
        public PdfViewerFreeTextSettings FreeTextAnnotationSettings { get; set; } = new PdfViewerFreeTextSettings();

        /// <summary>
        /// The file is neither opened nor read here: Document becomes the path string itself and
        /// DocumentLoaded is raised for any non-null path, whereas the library parses the PDF and
        /// shows its pages.
        /// </summary>
        public void Load(string filePath) => OnDocument(filePath);
        /// <summary>
        /// forceDispose is ignored: the held value is only dropped, and nothing is disposed or
        /// raised.
        /// </summary>
        public void Unload(bool forceDispose) => Document = null;

        void OnDocument(object document)
        {
            Document = document;
            if (document != null) DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Syncfusion.UI.Xaml.Spreadsheet
{
    /// <summary>Keeps the workbook bytes it is given; it shows no cells.</summary>
    public class SfSpreadsheet : Control, IDisposable
    {
        public byte[] Workbook { get; private set; }

        /// <summary>
        /// The stream is read from its current position to its end and kept as raw bytes; nothing
        /// parses or shows them, whereas the library's Open loads them as a workbook.
        /// </summary>
        public void Open(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                Workbook = copy.ToArray();
            }
        }

        public void Dispose() => Workbook = null;
    }
}
