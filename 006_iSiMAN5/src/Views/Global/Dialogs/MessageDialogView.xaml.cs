/*
 * Code-behind that only loads markup holding right-aligned Cancel, Yes, No and Custom buttons.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Dialogs
{
  /// <summary>
  /// Interaction logic for MessageDialogView
  /// </summary>
  public partial class MessageDialogView : UserControl
  {
    public MessageDialogView()
    {
      InitializeComponent();
    }
  }
}
