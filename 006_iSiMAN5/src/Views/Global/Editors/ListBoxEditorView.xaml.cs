/*
 * Code-behind of a WPF user control; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class ListBoxEditorView : UserControl
    {
        public ListBoxEditorView()
        {
            InitializeComponent();
        }
    }
}
