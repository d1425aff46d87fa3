/*
 * Code-behind for ChooseCrsView: the plain view of ChooseCrsViewModel; Caliburn binds its named controls.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class ChooseCrsView : UserControl
    {
        public ChooseCrsView()
        {
            InitializeComponent();
        }
    }
}
