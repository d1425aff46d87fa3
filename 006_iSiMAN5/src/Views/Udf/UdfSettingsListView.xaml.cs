/*
 * UdfSettingsListView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Udf
{
    public partial class UdfSettingsListView : System.Windows.Controls.UserControl
    {
        public UdfSettingsListView()
        {
            InitializeComponent();
        }
    }
}
