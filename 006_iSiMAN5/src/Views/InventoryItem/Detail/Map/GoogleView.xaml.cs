/*
 * Code-behind for GoogleView: the plain view of GoogleViewModel; the map control it shows is the
 * view model's Map.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class GoogleView : UserControl
    {
        public GoogleView()
        {
            InitializeComponent();
        }
    }
}
