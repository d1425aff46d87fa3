/*
 * HomeView code-behind; the constructor only loads the XAML and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
