/*
 * XLSX export tab: item choice and the column groups to export.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class ExcelExportView : UserControl
    {
        public ExcelExportView()
        {
            InitializeComponent();
        }
    }
}
