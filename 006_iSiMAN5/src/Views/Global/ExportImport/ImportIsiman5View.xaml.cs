/*
 * Projects of an opened iSiMAN5 export with the multimedia options.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class ImportIsiman5View : UserControl
    {
        public ImportIsiman5View()
        {
            InitializeComponent();
        }
    }
}
