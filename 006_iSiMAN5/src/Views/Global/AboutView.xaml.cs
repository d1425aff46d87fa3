/*
 * AboutView code-behind; the constructor only builds the control from its XAML and adds no logic.
 */
using iSiMAN5.ViewModels.Global;
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
