/*
 * Spreadsheet preview of an Excel attachment (SfSpreadsheet).
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview
{
    public partial class ExcelPreviewView : UserControl
    {
        public ExcelPreviewView()
        {
            InitializeComponent();
        }
    }
}
