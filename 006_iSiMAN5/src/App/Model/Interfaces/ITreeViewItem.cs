/*
 * Tree node contract with expansion and selection flags, parent and child links, and a PathToRoot
 * walk.
 */
namespace iSiMAN5.App.Model.Interfaces
{
    using System.Collections.Generic;

    interface ITreeViewItem<T> where T : class
    {
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        bool HiglightedExpander { get; set; }
        T ParentItem { get; set; }
        IList<T> ChildItems { get; }

        void AddChild(T child);
        void RemoveChild(T child);

        IList<T> PathToRoot();
    }
}
