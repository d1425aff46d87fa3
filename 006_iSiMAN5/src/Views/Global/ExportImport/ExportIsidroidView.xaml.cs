/*
 * Android export tab: local file or device target, levels and multimedia.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class ExportIsidroidView : UserControl
    {
        public ExportIsidroidView()
        {
            InitializeComponent();
        }
    }
}
