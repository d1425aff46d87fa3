/*
 * Eco monitor window: result grid, totals and the actions; Init runs when it is loaded.
 */
namespace iSiMAN5.Views.Global.EcoMonitor
{
    public partial class EcoMonitorView : MahApps.Metro.Controls.MetroWindow
    {
        public EcoMonitorView()
        {
            InitializeComponent();
            // The view model reads totals and sorting from the grid's view, so it gets each new one.
            ResultsGrid.ItemsSourceChanged += (s, e) => { if (DataContext is iSiMAN5.ViewModels.Global.EcoMonitor.EcoMonitorViewModel vm) vm.ResultsView = ResultsGrid.View; };
        }
    }
}
