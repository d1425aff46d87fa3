/*
 * WPF user control code-behind; the constructor simply loads its markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class TextEditorView : UserControl
    {
        public TextEditorView()
        {
            InitializeComponent();
        }
    }
}
