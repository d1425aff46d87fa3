/*
 * Code-behind that only loads markup: check, uncheck and reorder buttons, plus Ok and Close.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Admin
{
  /// <summary>
  /// Interaction logic for TranslationSettingsView
  /// </summary>
  public partial class TranslationSettingsView : UserControl
  {
    public TranslationSettingsView()
    {
      InitializeComponent();
    }
  }
}
