/*
 * EcoMonitorSpeciesSettingsView code-behind: the constructor loads the markup.
 */
namespace iSiMAN5.Views.Global.EcoMonitor
{
    public partial class EcoMonitorSpeciesSettingsView : System.Windows.Controls.UserControl
    {
        public EcoMonitorSpeciesSettingsView()
        {
            InitializeComponent();
        }
    }
}
