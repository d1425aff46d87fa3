/*
 * UdfSettingsEditView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Udf
{
    public partial class UdfSettingsEditView : System.Windows.Controls.UserControl
    {
        public UdfSettingsEditView()
        {
            InitializeComponent();
        }
    }
}
