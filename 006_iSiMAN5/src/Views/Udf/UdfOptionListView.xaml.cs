/*
 * UdfOptionListView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Udf
{
    public partial class UdfOptionListView : System.Windows.Controls.UserControl
    {
        public UdfOptionListView()
        {
            InitializeComponent();
        }
    }
}
