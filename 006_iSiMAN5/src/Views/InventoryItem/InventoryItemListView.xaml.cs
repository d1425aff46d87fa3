using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem
{
    public partial class InventoryItemListView : UserControl
    {
        public InventoryItemListView()
        {
            InitializeComponent();
            // The view model resolves row indexes and refreshes the rows through the grid's view.
            TreesGrid.ItemsSourceChanged += (s, e) => { if (DataContext is iSiMAN5.ViewModels.InventoryItem.InventoryItemListViewModel vm) vm.ListView = TreesGrid.View; };
        }
    }
}
