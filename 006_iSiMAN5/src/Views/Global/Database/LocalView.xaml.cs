/*
 * Only loads the XAML form for opening or creating a database file.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Database
{
    public partial class LocalView : UserControl
    {
        public LocalView()
        {
            InitializeComponent();
        }
    }
}
