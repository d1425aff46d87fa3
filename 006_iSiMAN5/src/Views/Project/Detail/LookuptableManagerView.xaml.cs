/*
 * Lookup table manager window: the table list, the grid of the chosen table and the import/export actions; Init runs when it is loaded.
 */
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.ViewModels.Project.Detail;

namespace iSiMAN5.Views.Project.Detail
{
    public partial class LookuptableManagerView : MahApps.Metro.Controls.MetroWindow
    {
        public LookuptableManagerView()
        {
            InitializeComponent();
            // The view model sorts and counts through the grid's view and reads the tables the user selects.
            ItemsGrid.ItemsSourceChanged += (s, e) => { if (DataContext is LookuptableManagerViewModel vm) vm.GridView = ItemsGrid.View; };
            Lookuptables.SelectionChanged += (s, e) =>
            {
                if (DataContext is LookuptableManagerViewModel vm)
                {
                    vm.SelectedLookuptables.Clear();
                    foreach (ILookuptable item in Lookuptables.SelectedItems) vm.SelectedLookuptables.Add(item);
                }
            };
        }
    }
}
