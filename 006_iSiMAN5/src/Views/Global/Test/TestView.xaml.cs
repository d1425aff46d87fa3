/*
 * Code-behind for the test view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Test
{
    public partial class TestView : UserControl
    {
        public TestView()
        {
            InitializeComponent();
        }
    }
}
