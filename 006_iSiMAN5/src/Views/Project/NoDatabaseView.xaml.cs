/*
 * NoDatabaseView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project
{
    public partial class NoDatabaseView : System.Windows.Controls.UserControl
    {
        public NoDatabaseView()
        {
            InitializeComponent();
        }
    }
}
