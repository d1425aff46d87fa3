/*
 * Code-behind for VectorEditView, whose constructor only builds the control from its XAML, so all
 * of its behaviour comes from that markup.
 */
using iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers;
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map.Layers
{
    /// <summary>
    /// Interaction logic for VectorEditView.xaml
    /// </summary>
    public partial class VectorEditView : UserControl
    {
        public VectorEditView()
        {
            InitializeComponent();
        }
    }
}
