/*
 * Loads the TabsView XAML, then has its Dragablz tab control organise the tab headers
 * horizontally.
 */
using Dragablz;
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for TabsView.xaml
    /// </summary>
    public partial class TabsView : UserControl
    {
        public TabsView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which assigns the named TabablzControl
            // element.
            TabablzControl.HeaderItemsOrganiser = new HorizontalOrganiser();
        }
    }
}
