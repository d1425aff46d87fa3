/*
 * Code-behind of a WPF user control; the constructor just calls InitializeComponent.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class DecimalEditorView : UserControl
    {
        public DecimalEditorView()
        {
            InitializeComponent();
        }
    }
}
