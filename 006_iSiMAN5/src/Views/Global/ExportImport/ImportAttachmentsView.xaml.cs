/*
 * Attachment import: item choice and the folder or files to import.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class ImportAttachmentsView : UserControl
    {
        public ImportAttachmentsView()
        {
            InitializeComponent();
        }
    }
}
