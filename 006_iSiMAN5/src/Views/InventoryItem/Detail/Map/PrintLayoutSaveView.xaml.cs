/*
 * Code-behind for PrintLayoutSaveView: the plain view of PrintLayoutSaveViewModel; Caliburn binds its named controls.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class PrintLayoutSaveView : UserControl
    {
        public PrintLayoutSaveView()
        {
            InitializeComponent();
        }
    }
}
