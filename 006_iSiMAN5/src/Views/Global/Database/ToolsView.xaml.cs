/*
 * Only loads the XAML layout: buttons for multimedia storage, optimizing and closing the database.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Database
{
    public partial class ToolsView : UserControl
    {
        public ToolsView()
        {
            InitializeComponent();
        }
    }
}
