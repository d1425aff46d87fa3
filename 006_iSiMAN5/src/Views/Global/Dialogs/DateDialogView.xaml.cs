/*
 * WPF user control with no logic beyond loading its markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Dialogs
{
    public partial class DateDialogView : UserControl
    {
        public DateDialogView()
        {
            InitializeComponent();
        }
    }
}
