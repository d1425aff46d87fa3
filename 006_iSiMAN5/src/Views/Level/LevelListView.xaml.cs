/*
 * LevelListView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Level
{
    public partial class LevelListView : System.Windows.Controls.UserControl
    {
        public LevelListView()
        {
            InitializeComponent();
        }
    }
}
