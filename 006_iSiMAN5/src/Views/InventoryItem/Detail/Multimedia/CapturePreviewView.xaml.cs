/*
 * Shows a captured photo, video or sound (PreviewControl) with the Save button.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia
{
    public partial class CapturePreviewView : UserControl
    {
        public CapturePreviewView()
        {
            InitializeComponent();
        }
    }
}
