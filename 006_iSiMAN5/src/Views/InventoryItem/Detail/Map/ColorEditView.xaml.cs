/*
 * Only loads the XAML with text and hex colour boxes.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map;

public partial class ColorEditView : UserControl
{
    public ColorEditView() => InitializeComponent();
}
