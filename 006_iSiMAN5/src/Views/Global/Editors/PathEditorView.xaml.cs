/*
 * WPF user control whose constructor only calls InitializeComponent.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class PathEditorView : UserControl
    {
        public PathEditorView()
        {
            InitializeComponent();
        }
    }
}
