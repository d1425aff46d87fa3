/*
 * LevelUdfView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Level
{
    public partial class LevelUdfView : System.Windows.Controls.UserControl
    {
        public LevelUdfView()
        {
            InitializeComponent();
        }
    }
}
