/*
 * XyzEditView code-behind; it keeps no state, and its constructor only builds the control from its
 * XAML.
 */
using iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map.Layers
{
    /// <summary>
    /// Interaction logic for XyzEditView.xaml
    /// </summary>
    public partial class XyzEditView : UserControl
    {
        public XyzEditView()
        {
            InitializeComponent();
        }
    }
}
