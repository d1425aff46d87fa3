/*
 * Code-behind of a WPF user control; construction only calls InitializeComponent.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Dialogs
{
    public partial class DateRangeDialogView : UserControl
    {
        public DateRangeDialogView()
        {
            InitializeComponent();
        }
    }
}
