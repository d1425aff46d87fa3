/*
 * Hosts the main shell window. Once the window has loaded, it probes whether a WindowsXamlHost can
 * be created, and records a failure in Program.IsWindowsXamlHostAvailable.
 */
using iSiMAN5.App.Localization;
using iSiMAN5.App;
using MahApps.Metro.Controls;
using System;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using CalroNia.Wpf.Controls;
using static iSiMAN5.App.Settings;

namespace iSiMAN5.Views.Global
{
    public partial class MainWindowView : MetroWindow
    {

        public MainWindowView()
        {
            InitializeComponent();
            Loaded += MainWindowView_Loaded;
        }

        private async void MainWindowView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first probe runs on a thread-pool thread. Any exception there is swallowed
                // by the inner catch, so it never reaches the outer handler or changes the flag.
                await Task.Run(() =>
                {
                    try
                    {
                        Microsoft.Toolkit.Wpf.UI.XamlHost.WindowsXamlHost windowsXamlHost = new Microsoft.Toolkit.Wpf.UI.XamlHost.WindowsXamlHost();
                        windowsXamlHost.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                });

                // The second host is built on the UI thread and stays collapsed inside CenterGrid.
                // If creating or adding it throws, the outer catch marks the host as unavailable.
                Microsoft.Toolkit.Wpf.UI.XamlHost.WindowsXamlHost waterMark = new Microsoft.Toolkit.Wpf.UI.XamlHost.WindowsXamlHost { Visibility = Visibility.Collapsed };
                CenterGrid.Children.Add(waterMark);
            }
            catch (Exception)
            {
                Program.IsWindowsXamlHostAvailable = false;
            }
        }

        /// <summary>
        /// Returns an EmptyWindowAutomationPeer in place of the default window peer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new EmptyWindowAutomationPeer(this);
        }
    }
}
