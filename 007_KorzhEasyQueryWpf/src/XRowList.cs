/*
 * Observable collection of XRow items, used as the type of XPanel.Rows.
 */
using System.Collections.ObjectModel;

namespace Korzh.EasyQuery.Wpf {
    public class XRowList : ObservableCollection<XRow> {
    }
}
