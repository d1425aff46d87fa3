/*
 * WPF application class; its constructor only loads the resources and components declared in
 * App.xaml.
 */
using System.Windows;
using WPFLocalizeExtension.Engine;

namespace iSiMAN5.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }
    }
}
