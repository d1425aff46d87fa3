/*
 * Code-behind for the detached MetroWindow; the constructor only loads its markup.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail
{
    public partial class DetachedView : MetroWindow
    {
        public DetachedView()
        {
            InitializeComponent();
        }
    }
}
