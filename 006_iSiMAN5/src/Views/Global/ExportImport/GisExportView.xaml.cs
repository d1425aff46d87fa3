/*
 * GIS export tab: item choice, coordinate system, tags and the column groups.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class GisExportView : UserControl
    {
        public GisExportView()
        {
            InitializeComponent();
        }
    }
}
