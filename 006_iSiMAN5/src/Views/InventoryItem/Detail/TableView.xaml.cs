/*
 * Loads the markup, then on Loaded passes the work, pathogen and group species grids to a
 * TableViewModel DataContext, if there is one.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail
{
    public partial class TableView : UserControl
    {
        public TableView()
        {
            InitializeComponent();
            Loaded += (o, e) => (DataContext as iSiMAN5.ViewModels.InventoryItem.Detail.TableViewModel)?.SetGrids(WorkGrid, PathogenGrid, GroupPlantSpeciesGrid);
        }
    }
}
