/*
 * LevelSettingsEditView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Level
{
    public partial class LevelSettingsEditView : System.Windows.Controls.UserControl
    {
        public LevelSettingsEditView()
        {
            InitializeComponent();
        }
    }
}
