/*
 * WhatsNewView code-behind; the constructor only loads the control's XAML and adds nothing more.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for WhatsNewView.xaml
    /// </summary>
    public partial class WhatsNewView : UserControl
    {
        public WhatsNewView()
        {
            InitializeComponent();
        }
    }
}
