/*
 * Code-behind for RasterEditView; the constructor only loads the control's XAML and adds no
 * behaviour of its own.
 */
using iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map.Layers
{
    /// <summary>
    /// Interaction logic for RasterEditView.xaml
    /// </summary>
    public partial class RasterEditView : UserControl
    {
        public RasterEditView()
        {
            InitializeComponent();
        }
    }
}
