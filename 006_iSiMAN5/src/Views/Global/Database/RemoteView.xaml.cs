/*
 * Only loads the XAML form for host, port, username and attachments path.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Database
{
    public partial class RemoteView : UserControl
    {
        public RemoteView()
        {
            InitializeComponent();
        }

    }
}
