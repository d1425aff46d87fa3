/*
 * Only loads the XAML layout with check, reorder, restore, save and close buttons.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Queries
{
	public partial class ModelSettingsView : UserControl
	{
		public ModelSettingsView()
		{
			InitializeComponent();
		}
	}
}
