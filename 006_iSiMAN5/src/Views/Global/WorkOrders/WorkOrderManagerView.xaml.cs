/*
 * Window with two stacked grids, work orders above and their works below, each with its own button
 * row. The code-behind only loads the layout and replaces the automation peer.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using CalroNia.Wpf.Controls;
using static iSiMAN5.App.Localization.LocalizationHelper;
using static iSiMAN5.App.Settings;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Cells;

namespace iSiMAN5.Views.Global.WorkOrders
{
	public partial class WorkOrderManagerView : MetroWindow
	{
		public WorkOrderManagerView()
		{
			InitializeComponent();
			// The view model filters and sorts the works through the grid's view.
			WorkGrid.ItemsSourceChanged += (s, e) => { if (DataContext is iSiMAN5.ViewModels.Global.WorkOrders.WorkOrderManagerViewModel vm) vm.WorkView = WorkGrid.View; };
			
		}

		/// <summary>
		/// Returns an EmptyWindowAutomationPeer in place of the default window peer.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new EmptyWindowAutomationPeer(this);
		}
	}
}
