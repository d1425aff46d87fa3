/*
 * Loads the LayerEditView XAML, then makes its Dragablz tab control lay its headers out in a
 * horizontal row.
 */
using Dragablz;
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map.Layers
{
    /// <summary>
    /// Interaction logic for LayerEditView.xaml
    /// </summary>
    public partial class LayerEditView : UserControl
    {
        public LayerEditView()
        {
            InitializeComponent();
            // This must run after InitializeComponent, which assigns the named TabablzControl
            // element that this line uses.
            TabablzControl.HeaderItemsOrganiser = new HorizontalOrganiser();
        }
    }
}
