/*
 * Query result window: toolbar, result grid and row count. The code-behind hands the grid's
 * collection view and selected rows to the view model.
 */
using MahApps.Metro.Controls;
using iSiMAN5.ViewModels.Global.Queries;

namespace iSiMAN5.Views.Global.Queries
{
    public partial class QueryResultView : MetroWindow
    {
        public QueryResultView()
        {
            InitializeComponent();
            ResultGrid.ItemsSourceChanged += (o, e) =>
            {
                if (DataContext is QueryResultViewModel vm)
                    vm.DataGridView = ResultGrid.View;
            };
            ResultGrid.SelectionChanged += (o, e) =>
            {
                if (DataContext is QueryResultViewModel vm)
                {
                    foreach (var item in e.RemovedItems)
                        vm.SelectedRows.Remove(item);
                    foreach (var item in e.AddedItems)
                        vm.SelectedRows.Add(item);
                }
            };
        }
    }
}
