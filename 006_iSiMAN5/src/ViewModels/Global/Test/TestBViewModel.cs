/*
 * Minimal tab view model for the test screens, with only the fixed title "B".
 */
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Test;

public class TestBViewModel : ViewModelBase
{
    /// <summary>
    /// Gets the title of the tab.
    /// </summary>
    /// <value>The tab title.</value>
    public string Title => "B";
}
