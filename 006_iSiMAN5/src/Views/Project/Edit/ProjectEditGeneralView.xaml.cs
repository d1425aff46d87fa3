/*
 * ProjectEditGeneralView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project.Edit
{
    public partial class ProjectEditGeneralView : System.Windows.Controls.UserControl
    {
        public ProjectEditGeneralView()
        {
            InitializeComponent();
        }
    }
}
