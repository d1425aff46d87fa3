/*
 * Order in which the panels list entities (by name) and attributes (by caption) in their menus and
 * trees. None, the default, keeps the order of the model.
 */
namespace Korzh.EasyQuery.Wpf {
    public enum XSortOrder {
        None,
        Ascending,
        Descending
    }
}
