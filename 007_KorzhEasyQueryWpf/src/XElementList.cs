/*
 * Observable collection of XElement controls, so bound views update when it changes.
 */
using System.Collections.ObjectModel;

namespace Korzh.EasyQuery.Wpf {
    public class XElementList : ObservableCollection<XElement> {
    }
}
