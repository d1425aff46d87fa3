/*
 * Code-behind for the rating block view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.BasicViewItem
{
    public partial class RatingBlockView : UserControl
    {
        public RatingBlockView()
        {
            InitializeComponent();
        }
    }
}
