/*
 * ProjectDetailView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project.Detail
{
    public partial class ProjectDetailView : System.Windows.Controls.UserControl
    {
        public ProjectDetailView()
        {
            InitializeComponent();
        }
    }
}
