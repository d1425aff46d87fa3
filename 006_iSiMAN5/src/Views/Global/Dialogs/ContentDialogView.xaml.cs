/*
 * Code-behind of a WPF user control; the constructor just loads its markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Dialogs
{
    public partial class ContentDialogView : UserControl
    {
        public ContentDialogView()
        {
            InitializeComponent();
        }
    }
}
