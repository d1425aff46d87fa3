/*
 * WPF user control code-behind with no behavior besides loading its markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class IntegerEditorView : UserControl
    {
        public IntegerEditorView()
        {
            InitializeComponent();
        }
    }
}
