/*
 * PrintView code-behind; the class has no fields or handlers, and its constructor only builds the
 * control from XAML.
 */
using iSiMAN5.ViewModels.Global;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for PrintView.xaml
    /// </summary>
    public partial class PrintView : UserControl
    {

        public PrintView()
        {
            InitializeComponent();
        }
    }
}
