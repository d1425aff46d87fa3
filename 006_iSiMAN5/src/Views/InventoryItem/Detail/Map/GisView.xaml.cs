/*
 * Code-behind for GisView: the plain view of GisViewModel, which reaches the Mapsui control
 * through the MapControl property.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class GisView : UserControl
    {
        public GisView()
        {
            InitializeComponent();
        }
    }
}
