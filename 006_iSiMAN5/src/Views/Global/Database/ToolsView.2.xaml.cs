/*
 * Code-behind for the database tools view; its constructor only loads the markup.
 */
namespace iSiMAN5.Views.Global.Database;

public partial class ToolsView
{
    public ToolsView()
    {
        InitializeComponent();
    }
}
