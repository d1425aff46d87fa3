/*
 * ProjectEditProjectSettingsView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project.Edit
{
    public partial class ProjectEditProjectSettingsView : System.Windows.Controls.UserControl
    {
        public ProjectEditProjectSettingsView()
        {
            InitializeComponent();
        }
    }
}
