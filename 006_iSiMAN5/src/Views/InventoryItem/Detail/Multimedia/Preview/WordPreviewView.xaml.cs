/*
 * Code-behind that only loads the XAML of an empty preview grid.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview;

public partial class WordPreviewView : UserControl
{
    public WordPreviewView() => InitializeComponent();
}
