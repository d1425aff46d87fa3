/*
 * ProjectListView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project
{
    public partial class ProjectListView : System.Windows.Controls.UserControl
    {
        public ProjectListView()
        {
            InitializeComponent();
        }
    }
}
