/*
 * Code-behind that only loads a MediaElement with play and pause buttons.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview;

public partial class MultimediaPlayerView : UserControl
{
    public MultimediaPlayerView() => InitializeComponent();
}
