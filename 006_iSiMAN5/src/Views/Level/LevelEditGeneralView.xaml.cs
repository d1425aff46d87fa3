/*
 * LevelEditGeneralView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Level
{
    public partial class LevelEditGeneralView : System.Windows.Controls.UserControl
    {
        public LevelEditGeneralView()
        {
            InitializeComponent();
        }
    }
}
