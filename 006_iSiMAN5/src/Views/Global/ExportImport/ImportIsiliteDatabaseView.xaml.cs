/*
 * Projects of an opened iSiLite file with the import options.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class ImportIsiliteDatabaseView : UserControl
    {
        public ImportIsiliteDatabaseView()
        {
            InitializeComponent();
        }
    }
}
