/*
 * A read-only NMEA log text box that scrolls to its end whenever its text changes.
 */
using System.Windows.Controls;

namespace iSiMAN5.Views.InventoryItem.Detail.Map;

public partial class NmeaLogView : UserControl
{
    public NmeaLogView()
    {
        InitializeComponent();
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        LogTextBox.ScrollToEnd();
    }
}
