/*
 * AttachmentsView code-behind; the constructor only builds the control from its XAML and keeps no
 * state.
 */
using iSiMAN5.ViewModels.Global;
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.Views.Global
{
    /// <summary>
    /// Interaction logic for AttachmentsView.xaml
    /// </summary>
    public partial class AttachmentsView : UserControl
    {
        public AttachmentsView()
        {
            InitializeComponent();
        }
    }
}
