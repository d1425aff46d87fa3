/*
 * Query manager: category tree, query grid and toolbar. The code-behind hands the tree's selected
 * category and the grid's selected rows to the view model.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.ViewModels.Global.Queries;
using Syncfusion.UI.Xaml.Grid;

namespace iSiMAN5.Views.Global.Queries
{
    public partial class QueryManagerView : UserControl
    {
        /// <summary>
        /// The grid's SelectionChanged handler is attached here, and the handler for the view
        /// model's SelectedQueries is attached whenever a QueryManagerViewModel becomes the
        /// DataContext.
        /// </summary>
        public QueryManagerView()
        {
            InitializeComponent();
            QueriesGrid.SelectionChanged += QueriesGrid_SelectionChanged;
            DataContextChanged += (o, e) =>
            {
                if (e.NewValue is QueryManagerViewModel vm)
                {
                    vm.SelectedQueries.CollectionChanged += SelectedQueries_CollectionChanged;
                }
            };
        }

        /// <summary>
        /// Guards the two-way copy: while one side is being written to the other, the change event
        /// echoed back from that other side returns at once instead of copying again.
        /// </summary>
        private bool _syncing;

        private void CategoriesTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is QueryManagerViewModel vm)
            {
                vm.SelectedCategory = e.NewValue as Category;
            }
        }

        /// <summary>
        /// Applies only the grid's delta to SelectedQueries, removing deselected rows first and
        /// then adding newly selected ones.
        /// </summary>
        private void QueriesGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (_syncing || !(DataContext is QueryManagerViewModel vm))
                return;
            _syncing = true;
            foreach (var item in e.RemovedItems)
                vm.SelectedQueries.Remove(item);
            foreach (var item in e.AddedItems)
                vm.SelectedQueries.Add(item);
            _syncing = false;
        }

        /// <summary>
        /// Rebuilds the grid selection from scratch on any change to SelectedQueries; the cast
        /// expects DataContext to still be a QueryManagerViewModel.
        /// </summary>
        private void SelectedQueries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncing)
                return;
            _syncing = true;
            QueriesGrid.SelectedItems.Clear();
            foreach (var item in ((QueryManagerViewModel)DataContext).SelectedQueries)
                QueriesGrid.SelectedItems.Add(item);
            _syncing = false;
        }
    }
}
