/*
 * Code-behind that only loads markup: a chart-action toolbar and search box above a grid.
 */
using System.Windows.Controls;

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
    }
  }
}
