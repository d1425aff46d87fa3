/*
 * Code-behind for the group species edit view; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem
{
    public partial class GroupSpeciesEditView : UserControl
    {
        public GroupSpeciesEditView()
        {
            InitializeComponent();
        }
    }
}
