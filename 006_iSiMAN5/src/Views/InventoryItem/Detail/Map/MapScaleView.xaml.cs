/*
 * Code-behind for MapScaleView: the plain view of MapScaleViewModel; Caliburn binds its named controls.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class MapScaleView : UserControl
    {
        public MapScaleView()
        {
            InitializeComponent();
        }
    }
}
