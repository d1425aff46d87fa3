/*
 * Code-behind that only loads markup, which is an empty grid.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.DataTemplates
{
  public partial class CategoriesView : UserControl
  {
    public CategoriesView()
    {
      InitializeComponent();
    }
  }
}
