/*
 * LoginView code-behind; the constructor only loads the XAML and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
