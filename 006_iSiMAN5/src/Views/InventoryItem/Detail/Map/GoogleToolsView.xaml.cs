/*
 * Code-behind that only loads a bar of API-key and GPS buttons.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map;

public partial class GoogleToolsView : UserControl
{
    public GoogleToolsView()
    {
        InitializeComponent();
    }
}
