/*
 * WmtsEditView code-behind; it keeps no state, and its constructor only builds the control from
 * XAML.
 */
using iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map.Layers
{
    /// <summary>
    /// Interaction logic for WmtsEditView.xaml
    /// </summary>
    public partial class WmtsEditView : UserControl
    {
        public WmtsEditView()
        {
            InitializeComponent();
        }
    }
}
