/*
 * Code-behind of a WPF user control with no logic beyond InitializeComponent.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class ComboboxEditorSimpleView : UserControl
    {
        public ComboboxEditorSimpleView()
        {
            InitializeComponent();
        }
    }
}
