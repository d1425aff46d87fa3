/*
 * Code-behind for the species search view; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail
{
    public partial class SearchSpeciesView : UserControl
    {
        public SearchSpeciesView()
        {
            InitializeComponent();
        }
    }
}
