/*
 * Code-behind for the pathogen edit view; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail
{
    public partial class PathogenEditView : UserControl
    {
        public PathogenEditView()
        {
            InitializeComponent();
        }
    }
}
