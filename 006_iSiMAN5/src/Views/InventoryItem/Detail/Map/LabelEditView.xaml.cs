/*
 * Code-behind that only loads an OK and Close button bar.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map;

public partial class LabelEditView : UserControl
{
    public LabelEditView() => InitializeComponent();
}
