/*
 * PDF preview of an attachment (PdfViewerControl).
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview
{
    public partial class PdfPreviewView : UserControl
    {
        public PdfPreviewView()
        {
            InitializeComponent();
        }
    }
}
