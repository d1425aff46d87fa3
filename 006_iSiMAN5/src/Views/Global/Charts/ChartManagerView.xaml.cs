/*
 * Chart manager: a chart-action toolbar and search box above a grid. The code-behind hands the
 * grid's selected rows to the view model.
 */
using System.Windows.Controls;
using iSiMAN5.ViewModels.Global.Charts;

namespace iSiMAN5.Views.Global.Charts
{
  /// <summary>
  /// Interaction logic for ChartManagerView
  /// </summary>
  public partial class ChartManagerView : UserControl
  {
    public ChartManagerView()
    {
      InitializeComponent();
      ChartsGrid.SelectionChanged += (o, e) =>
      {
        if (DataContext is ChartManagerViewModel vm)
        {
          foreach (var item in e.RemovedItems)
            vm.SelectedCharts.Remove(item);
          foreach (var item in e.AddedItems)
            vm.SelectedCharts.Add(item);
        }
      };
    }
  }
}
