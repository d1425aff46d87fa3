/*
 * Loads the XAML layout with check, reorder, restore, save and close buttons and the model tree;
 * the code-behind hands the selected tree item to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using iSiMAN5.ViewModels.Global.Queries;

namespace iSiMAN5.Views.Global.Queries
{
	public partial class ModelSettingsView : UserControl
	{
		public ModelSettingsView()
		{
			InitializeComponent();
		}

		private void ModelItemsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (DataContext is ModelSettingsViewModel vm)
			{
				vm.SelectedModelItems.Clear();
				if (e.NewValue != null)
					vm.SelectedModelItems.Add(e.NewValue);
			}
		}
	}
}
