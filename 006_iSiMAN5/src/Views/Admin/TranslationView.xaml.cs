/*
 * Code-behind that only loads markup holding a single data grid.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Admin
{
  public partial class TranslationView : UserControl
  {
    public TranslationView()
    {
      InitializeComponent();
    }
  }
}
