/*
 * LevelChooserView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Level
{
    public partial class LevelChooserView : System.Windows.Controls.UserControl
    {
        public LevelChooserView()
        {
            InitializeComponent();
        }
    }
}
