/*
 * ProjectEditView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project.Edit
{
    public partial class ProjectEditView : System.Windows.Controls.UserControl
    {
        public ProjectEditView()
        {
            InitializeComponent();
        }
    }
}
