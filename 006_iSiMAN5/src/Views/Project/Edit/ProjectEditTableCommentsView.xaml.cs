/*
 * ProjectEditTableCommentsView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project.Edit
{
    public partial class ProjectEditTableCommentsView : System.Windows.Controls.UserControl
    {
        public ProjectEditTableCommentsView()
        {
            InitializeComponent();
        }
    }
}
