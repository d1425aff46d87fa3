/*
 * SearchReplaceView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Level
{
    public partial class SearchReplaceView : System.Windows.Controls.UserControl
    {
        public SearchReplaceView()
        {
            InitializeComponent();
        }
    }
}
