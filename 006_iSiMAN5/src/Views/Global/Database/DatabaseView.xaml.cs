/*
 * Only loads the XAML layout, a single ContentControl named CategoriesVM.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.Global.Database
{
    public partial class DatabaseView : UserControl
    {
        public DatabaseView()
        {
            InitializeComponent();
            
        }

    }
}
