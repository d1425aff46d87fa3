/*
 * ProjectEditDefaultDataView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project.Edit
{
    public partial class ProjectEditDefaultDataView : System.Windows.Controls.UserControl
    {
        public ProjectEditDefaultDataView()
        {
            InitializeComponent();
        }
    }
}
