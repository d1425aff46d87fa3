/*
 * Code-behind for the query parameters view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Queries
{
    public partial class QueryParametersView : UserControl
    {
        public QueryParametersView()
        {
            InitializeComponent();
        }
    }
}
