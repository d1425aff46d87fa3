/*
 * WPF user control whose only code loads its markup in the constructor.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Editors
{
    public partial class DateTimeEditorView : UserControl
    {
        public DateTimeEditorView()
        {
            InitializeComponent();
        }
    }
}
