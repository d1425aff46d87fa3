/*
 * Window that embeds the FastReport PreviewControl through a WindowsFormsHost, loading the layout
 * and overriding the automation peer.
 */
using FastReport.Preview;
using MahApps.Metro.Controls;
using CalroNia.Wpf.Controls;
using System.Windows.Automation.Peers;

namespace iSiMAN5.Views.Global.Reports
{
    public partial class PreviewView : MetroWindow
    {
        public PreviewView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Same EmptyWindowAutomationPeer override as the designer window.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new EmptyWindowAutomationPeer(this);
        }

    }
}
