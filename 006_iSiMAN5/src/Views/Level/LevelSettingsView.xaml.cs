/*
 * LevelSettingsView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Level
{
    public partial class LevelSettingsView : System.Windows.Controls.UserControl
    {
        public LevelSettingsView()
        {
            InitializeComponent();
        }
    }
}
