/*
 * Code-behind for a view with OK and Close buttons and two text boxes; the constructor loads the
 * markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.ViewModels.Global.EcoMonitor
{
    /// <summary>
    /// Interaction logic for SpeciesSettingsEditView.xaml
    /// </summary>
    public partial class SpeciesSettingsEditView : UserControl
    {
        public SpeciesSettingsEditView()
        {
            InitializeComponent();
        }
    }
}
