/*
 * WPF user control whose constructor just calls InitializeComponent.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class ColorEditorView : UserControl
    {
        public ColorEditorView()
        {
            InitializeComponent();
        }
    }
}
