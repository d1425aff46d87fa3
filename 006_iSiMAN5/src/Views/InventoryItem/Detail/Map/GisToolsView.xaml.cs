/*
 * Code-behind for GisToolsView, the plain view of GisToolsViewModel. A ListBox's selected items
 * cannot be bound, so the layer list's selection is copied into the view model's SelectedLayers,
 * which the layer commands work on.
 */
using iSiMAN5.App.Model.Settings.Map;
using iSiMAN5.ViewModels.InventoryItem.Detail.Map;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map
{
    public partial class GisToolsView : UserControl
    {
        public GisToolsView()
        {
            InitializeComponent();
        }

        private void Layers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is GisToolsViewModel vm)
            {
                foreach (BaseLayer layer in e.RemovedItems)
                    vm.SelectedLayers.Remove(layer);
                foreach (BaseLayer layer in e.AddedItems)
                    vm.SelectedLayers.Add(layer);
            }
        }
    }
}
