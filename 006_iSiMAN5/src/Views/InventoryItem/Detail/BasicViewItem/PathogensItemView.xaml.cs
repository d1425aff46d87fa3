/*
 * Code-behind for the pathogens item view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.BasicViewItem
{
    public partial class PathogensItemView : UserControl
    {
        public PathogensItemView()
        {
            InitializeComponent();
        }
    }
}
