/*
 * Only loads the XAML layout: a contractor name box with Ok and Close buttons.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.WorkOrders
{
    public partial class ContractorEditView : UserControl
    {
        public ContractorEditView()
        {
            InitializeComponent();
        }

    }
}
