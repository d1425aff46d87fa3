/*
 * BinView code-behind; construction only loads the XAML, and the class holds no state.
 */
using iSiMAN5.ViewModels.Global;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for BinView.xaml
    /// </summary>
    public partial class BinView : UserControl
    {
        public BinView()
        {
            InitializeComponent();
        }
    }
}
