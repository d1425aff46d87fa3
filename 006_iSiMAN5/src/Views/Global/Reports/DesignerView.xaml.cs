/*
 * Window that embeds the FastReport DesignerControl through a WindowsFormsHost. The code-behind
 * loads it and swaps the automation peer.
 */
using FastReport.Design.StandardDesigner;
using MahApps.Metro.Controls;
using CalroNia.Wpf.Controls;
using System.Windows.Automation.Peers;

namespace iSiMAN5.Views.Global.Reports
{
    public partial class DesignerView : MetroWindow
    {
        public DesignerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses EmptyWindowAutomationPeer instead of the default window peer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new EmptyWindowAutomationPeer(this);
        }
    }
}
