/*
 * SearchResultsView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Project
{
    public partial class SearchResultsView : System.Windows.Controls.UserControl
    {
        public SearchResultsView()
        {
            InitializeComponent();
        }
    }
}
