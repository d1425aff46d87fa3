/*
 * Only loads a bar of New, Edit, Delete, OK and Close buttons.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map;

public partial class LabelSetupView : UserControl
{
    public LabelSetupView() => InitializeComponent();
}
