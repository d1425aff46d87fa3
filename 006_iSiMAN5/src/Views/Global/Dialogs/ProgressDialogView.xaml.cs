/*
 * Code-behind that only loads the markup, a single right-aligned Cancel button.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Dialogs
{
  /// <summary>
  /// Interaction logic for ProgressDialogView
  /// </summary>
  public partial class ProgressDialogView : UserControl
  {
    public ProgressDialogView()
    {
      InitializeComponent();
    }
  }
}
