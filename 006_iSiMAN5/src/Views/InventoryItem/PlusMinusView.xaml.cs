/*
 * Code-behind for the plus/minus view; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem
{
    public partial class PlusMinusView : UserControl
    {
        public PlusMinusView()
        {
            InitializeComponent();
        }
    }
}
