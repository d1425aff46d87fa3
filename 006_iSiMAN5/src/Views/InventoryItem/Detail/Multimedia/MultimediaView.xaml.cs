/*
 * Attachments of the loaded item: toolbar, list, preview (PreviewControl) and file info.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia
{
    public partial class MultimediaView : UserControl
    {
        public MultimediaView()
        {
            InitializeComponent();
        }
    }
}
