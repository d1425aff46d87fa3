/*
 * WPF user control code-behind; the constructor simply loads the markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Dialogs
{
    public partial class TextDialogView : UserControl
    {
        public TextDialogView()
        {
            InitializeComponent();
        }
    }
}
