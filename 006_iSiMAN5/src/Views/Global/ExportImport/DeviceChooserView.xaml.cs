/*
 * Lists the connected MTP devices and the target file name.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.ExportImport
{
    public partial class DeviceChooserView : UserControl
    {
        public DeviceChooserView()
        {
            InitializeComponent();
        }
    }
}
