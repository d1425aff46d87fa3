/*
 * WPF user control code-behind whose constructor only loads the declared markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Dialogs
{
    public partial class ColorDialogView : UserControl
    {
        public ColorDialogView()
        {
            InitializeComponent();
        }
    }
}
