/*
 * Code-behind for TooltipView: the plain view of TooltipViewModel; Caliburn binds its named controls.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class TooltipView : UserControl
    {
        public TooltipView()
        {
            InitializeComponent();
        }
    }
}
