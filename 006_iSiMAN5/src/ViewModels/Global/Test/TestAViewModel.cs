/*
 * Minimal tab view model for the test screens whose only member is the fixed title "A".
 */
using iSiMAN5.ViewModels.Base;

namespace iSiMAN5.ViewModels.Global.Test
{
    public class TestAViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets the title of the tab.
        /// </summary>
        /// <value>The tab title.</value>
        public string Title => "A";
    }
}
