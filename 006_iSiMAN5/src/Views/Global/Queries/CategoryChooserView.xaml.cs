/*
 * Category chooser: the category tree; the code-behind hands the selected node to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.ViewModels.Global.Queries;

namespace iSiMAN5.Views.Global.Queries
{
    public partial class CategoryChooserView : UserControl
    {
        public CategoryChooserView()
        {
            InitializeComponent();
        }

        private void CategoriesTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is CategoryChooserViewModel vm)
                vm.SelectedCategory = e.NewValue as Category;
        }
    }
}
