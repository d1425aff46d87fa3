/*
 * Code-behind for the inventory item add view; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Create
{
    public partial class InventoryItemAddView : UserControl
    {
        public InventoryItemAddView()
        {
            InitializeComponent();
        }
    }
}
