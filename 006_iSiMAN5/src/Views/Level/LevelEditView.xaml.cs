/*
 * LevelEditView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Level
{
    public partial class LevelEditView : System.Windows.Controls.UserControl
    {
        public LevelEditView()
        {
            InitializeComponent();
        }
    }
}
