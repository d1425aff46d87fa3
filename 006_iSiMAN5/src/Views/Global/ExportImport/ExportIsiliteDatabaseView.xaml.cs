/*
 * iSiLite export tab: target file, attachments folder, coordinate system and levels.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class ExportIsiliteDatabaseView : UserControl
    {
        public ExportIsiliteDatabaseView()
        {
            InitializeComponent();
        }
    }
}
