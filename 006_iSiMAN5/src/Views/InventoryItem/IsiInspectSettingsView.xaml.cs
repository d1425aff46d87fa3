/*
 * Code-behind for the inspection settings view; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem
{
    public partial class IsiInspectSettingsView : UserControl
    {
        public IsiInspectSettingsView()
        {
            InitializeComponent();
        }
    }
}
