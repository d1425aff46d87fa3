/*
 * Code-behind for LegendSetupView: the plain view of LegendSetupViewModel; Caliburn binds its named controls.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class LegendSetupView : UserControl
    {
        public LegendSetupView()
        {
            InitializeComponent();
        }
    }
}
