/*
 * Code-behind for the filter edit view; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem
{
    public partial class FilterEditView : UserControl
    {
        public FilterEditView()
        {
            InitializeComponent();
        }
    }
}
