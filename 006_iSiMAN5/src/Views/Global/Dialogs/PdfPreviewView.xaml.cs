/*
 * MahApps Metro window whose constructor only loads its declared markup.
 */
using MahApps.Metro.Controls;

namespace iSiMAN5.Views.Global.Dialogs
{
    public partial class PdfPreviewView : MetroWindow
    {
        public PdfPreviewView()
        {
            InitializeComponent();
        }
    }
}
