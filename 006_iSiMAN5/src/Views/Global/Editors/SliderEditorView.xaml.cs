/*
 * Code-behind of a WPF user control; construction just loads the markup.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class SliderEditorView : UserControl
    {
        public SliderEditorView()
        {
            InitializeComponent();
        }
    }
}
