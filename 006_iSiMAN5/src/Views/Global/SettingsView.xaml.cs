/*
 * SettingsView code-behind; the class holds no fields or handlers, and its constructor only builds
 * the control from XAML.
 */
using iSiMAN5.ViewModels.Global;
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
