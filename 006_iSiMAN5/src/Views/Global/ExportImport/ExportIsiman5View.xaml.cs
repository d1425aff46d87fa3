/*
 * iSiMAN5 export tab: target file, multimedia storage and levels.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class ExportIsiman5View : UserControl
    {
        public ExportIsiman5View()
        {
            InitializeComponent();
        }
    }
}
