/*
 * Hosts a Syncfusion grid of polygon backgrounds and blocks editing of DisplayColor cells in the
 * grid's filter row.
 */
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace iSiMAN5.Views.InventoryItem.Detail.Map;

public partial class PolygonBackgroundSetupView : UserControl
{
    public PolygonBackgroundSetupView() => InitializeComponent();

    private void SfDataGrid_CurrentCellBeginEdit(
        object? sender,
        CurrentCellBeginEditEventArgs e
    )
    {
        if (e.Column.MappingName == "DisplayColor")
        {
            // Only filter-row cells are cancelled; DisplayColor cells in data rows still edit.
            if (GridIndexResolver.IsFilterRowIndex(ItemsGrid, e.RowColumnIndex.RowIndex))
            {
                e.Cancel = true;
            }
        }
    }
}
