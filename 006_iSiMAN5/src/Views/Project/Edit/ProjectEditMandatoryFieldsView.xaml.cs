/*
 * ProjectEditMandatoryFieldsView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project.Edit
{
    public partial class ProjectEditMandatoryFieldsView : System.Windows.Controls.UserControl
    {
        public ProjectEditMandatoryFieldsView()
        {
            InitializeComponent();
        }
    }
}
