/*
 * PredefinedEditView code-behind: construction only loads the XAML-defined content, and the class
 * keeps no state or logic.
 */
using iSiMAN5.ViewModels.InventoryItem.Detail.Map.Layers;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map.Layers
{
    /// <summary>
    /// Interaction logic for PredefinedEditView.xaml
    /// </summary>
    public partial class PredefinedEditView : UserControl
    {
        public PredefinedEditView()
        {
            InitializeComponent();
        }
    }
}
