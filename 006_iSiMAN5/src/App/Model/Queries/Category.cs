/*
 * Models one node of the saved-query category tree: a named, observable node that keeps its
 * queries, a parent link and a child list kept in natural name order. AddChild and RemoveChild set
 * the parent link and edit the child list together. PathToRoot walks the parent links upward, and
 * ToString and IsExpanded build on that chain. All properties raise change notifications only on
 * real changes, so bound tree views stay in sync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NaturalSort.Extension;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using CalroNia.Wpf.Collections;



namespace iSiMAN5.App.Model.Queries
{
    public class Category : NotifyPropertyChangedBase, ITreeViewItem<Category>
    {
        /// <summary>
        /// Culture-aware comparison that orders digit runs by number, so "Query 2" sorts before
        /// "Query 10"; one instance is shared by every node.
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();
        private string _name;
        private ObservableCollection<QueryDto> _queries= new ObservableCollection<QueryDto>();
        private bool _isSelected;
        private bool _isExpanded=true;
        private bool _higlightedExpander;
        private Category _parentItem;
        private IList<Category> _childItems;


        public Category()
        {
            // Children are ordered by Name with the natural comparer, so siblings appear sorted
            // whatever order they were added in.
            ChildItems = new SortedObservableCollection<Category>(100, Comparer<Category>.Create((x, y) =>
                _comparer.Compare(x.Name, y.Name)));
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public ObservableCollection<QueryDto> Queries
        {
            get => _queries;
            set
            {
                if (Equals(Queries, value)) return;
                _queries = value;
                OnPropertyChanged(nameof(Queries));
            }
        }

        public override string ToString()
        {
            // PathToRoot lists this node first; reversing it puts the root first, so C under B
            // under A prints "A/B/C".
            var path = PathToRoot();
            return string.Join("/", path.Reverse().Select(x => x.Name));
        }


        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    // Expanding recurses through the parent's own setter, so every collapsed
                    // ancestor opens first; collapsing leaves the parent and children untouched.
                    if (value && ParentItem != null && !ParentItem.IsExpanded)
                        ParentItem.IsExpanded = true;

                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }


        public bool HiglightedExpander
        {
            get => _higlightedExpander;
            set
            {
                if (_higlightedExpander == value) return;
                _higlightedExpander = value;
                OnPropertyChanged(nameof(HiglightedExpander));
            }
        }

        public Category ParentItem
        {
            get => _parentItem;
            set
            {
                if (Equals(_parentItem, value)) return;
                _parentItem = value;
                OnPropertyChanged(nameof(ParentItem));
            }
        }

        public IList<Category> ChildItems
        {
            get => _childItems;
            set
            {
                if (Equals(ChildItems, value)) return;
                _childItems = value;
                OnPropertyChanged(nameof(ChildItems));
            }
        }

        public void AddChild(Category child)
        {
            // The parent is set before insertion, so the child already knows its parent when the
            // collection adds it and observers see it.
            child.ParentItem = this;
            ChildItems.Add(child);
        }

        public void RemoveChild(Category child)
        {
            child.ParentItem = null;
            ChildItems.Remove(child);
        }

        public IList<Category> PathToRoot()
        {
            // Recursion ends at the root with a new list; each level on the way back puts itself
            // at index 0, giving [C, B, A] for C under B under A.
            if (ParentItem == null) return new List<Category> {this};
            var list = ParentItem.PathToRoot();
            list.Insert(0, this);
            return list;
        }
    }
}
