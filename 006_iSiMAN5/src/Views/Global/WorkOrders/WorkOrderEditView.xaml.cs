/*
 * Only loads the XAML form for work order dates, costs, invoice and contractor.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.WorkOrders
{
    public partial class WorkOrderEditView : UserControl
    {
        public WorkOrderEditView()
        {
            InitializeComponent();
        }

    }
}
