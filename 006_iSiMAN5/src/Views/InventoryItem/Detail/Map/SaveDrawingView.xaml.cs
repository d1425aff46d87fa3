/*
 * Code-behind for SaveDrawingView: the plain view of SaveDrawingViewModel; Caliburn binds its named controls.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class SaveDrawingView : UserControl
    {
        public SaveDrawingView()
        {
            InitializeComponent();
        }
    }
}
