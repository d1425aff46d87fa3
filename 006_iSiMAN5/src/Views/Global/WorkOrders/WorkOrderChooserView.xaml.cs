/*
 * Only loads the XAML layout: a work order grid with New, Ok and Close buttons.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.WorkOrders
{
    public partial class WorkOrderChooserView : UserControl
    {
        public WorkOrderChooserView()
        {
            InitializeComponent();
        }
        
    }
}
