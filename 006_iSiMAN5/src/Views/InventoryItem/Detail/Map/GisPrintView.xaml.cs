/*
 * Code-behind for GisPrintView: the plain view of GisPrintViewModel; Caliburn binds its named controls.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class GisPrintView : UserControl
    {
        public GisPrintView()
        {
            InitializeComponent();
        }
    }
}
