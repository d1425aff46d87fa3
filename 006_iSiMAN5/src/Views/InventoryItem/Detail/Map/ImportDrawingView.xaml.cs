/*
 * Code-behind for ImportDrawingView: the plain view of ImportDrawingViewModel; Caliburn binds its named controls.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class ImportDrawingView : UserControl
    {
        public ImportDrawingView()
        {
            InitializeComponent();
        }
    }
}
