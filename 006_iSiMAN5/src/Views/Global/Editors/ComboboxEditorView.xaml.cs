/*
 * WPF user control code-behind; construction does nothing but load the markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class ComboboxEditorView : UserControl
    {
        public ComboboxEditorView()
        {
            InitializeComponent();
        }
    }
}
