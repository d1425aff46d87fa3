/*
 * Attachment preview of the selected item in the project tab: thumbnail with previous/next.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia
{
    public partial class MultimediaPreviewView : UserControl
    {
        public MultimediaPreviewView()
        {
            InitializeComponent();
        }
    }
}
