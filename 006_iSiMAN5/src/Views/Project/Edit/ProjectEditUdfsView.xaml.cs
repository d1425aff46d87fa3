/*
 * ProjectEditUdfsView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project.Edit
{
    public partial class ProjectEditUdfsView : System.Windows.Controls.UserControl
    {
        public ProjectEditUdfsView()
        {
            InitializeComponent();
        }
    }
}
