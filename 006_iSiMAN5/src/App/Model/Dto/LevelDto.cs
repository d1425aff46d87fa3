/*
 * Models one node of a location tree shown in a WPF tree view, and keeps its check, expand,
 * selection and search-highlight flags consistent across the whole tree. Children are held in a
 * collection kept in natural name order. AddChild and RemoveChild attach and detach them, setting
 * ParentItem and then re-deriving this node's check and highlight state. Checking spreads down to
 * every descendant and up through SetChecking, so a parent is checked only while all its children
 * are. Selecting or expanding a node expands its ancestors, and search flags bubble upward so each
 * ancestor's expander marks a hit somewhere below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using NaturalSort.Extension;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Model.Dto
{
    /// <summary>
    /// Describes a location within a property relative to a tree
    /// </summary>
    public class LevelDto : BaseModelDto<Level>, ITreeViewItem<LevelDto>
    {
        #region Static

        /// <summary>
        /// Comparer to sort alphanumeric names including digits
        /// </summary>
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        #endregion

        #region Fields

        /// <summary>
        /// <see cref="Name"/>
        /// </summary>
        private string name;

        /// <summary>
        /// <see cref="Comments"/>
        /// </summary>
        private string comments;

        /// <summary>
        /// <see cref="IsChecked"/>
        /// </summary>
        private bool _isChecked;

        /// <summary>
        /// <see cref="IsExpanded"/>
        /// </summary>
        private bool _isExpanded;

        /// <summary>
        /// <see cref="IsSelected"/>
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// <see cref="HiglightedExpander"/>
        /// </summary>
        private bool higlightedExpander;

        /// <summary>
        /// <see cref="IsSearched"/>
        /// </summary>
        private bool isSearched;

        /// <summary>
        /// <see cref="IsHighlighted"/>
        /// </summary>
        private bool isHighlighted;

        /// <summary>
        /// <see cref="DisplayCheckmark"/>
        /// </summary>
        private bool displayCheckmark;

        /// <summary>
        /// <see cref="Depth"/>
        /// </summary>
        private int depth;

        /// <summary>
        /// <see cref="CheckWhenSelected"/>
        /// </summary>
        private bool checkWhenSelected = true;

        /// <summary>
        /// <see cref="RecordState"/>
        /// </summary>
        private RecordStates recordState;

        /// <summary>
        /// <see cref="ParentItem"/>
        /// </summary>
        private LevelDto parentItem;

        /// <summary>
        /// <see cref="ChildItems"/>
        /// </summary>
        private IList<LevelDto> childItems;

        #endregion

        #region Constructors

        public LevelDto(Level level)
            : base(level)
        {
            // Children are ordered by Name with a culture-aware natural comparer, so digit runs
            // compare by value: "Row 2" sorts before "Row 10", where plain string order would put
            // "Row 10" first.
            ChildItems = new CalroNia.Wpf.Collections.SortedObservableCollection<LevelDto>(
                100,
                Comparer<LevelDto>.Create((x, y) => _comparer.Compare(x.Name, y.Name)));

            // A change to any of the three highlight flags recomputes this node's expander and
            // then its parent's. If the parent's HiglightedExpander changes, this same handler
            // fires on the parent, so a hit on a leaf lights every expander up to the root, and
            // clearing it turns them off the same way.
            PropertyChanged += ( o, e ) =>
            {
                if (e.PropertyName == nameof(IsSearched) ||
                    e.PropertyName == nameof(IsHighlighted) ||
                    e.PropertyName == nameof(HiglightedExpander))
                {
                    UpdateHighlighting();

                    if (ParentItem != null)
                        ParentItem.UpdateHighlighting();
                }
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Name of the level
        /// </summary>
        public string Name
        {
            get => this.name;
            set
            {
                if (string.Equals(this.name, value))
                    return;

                this.name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Comments for the level
        /// </summary>
        public string Comments
        {
            get => this.comments;
            set
            {
                if (string.Equals(this.comments, value))
                    return;

                this.comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        /// <summary>
        /// Whether the item is checked
        /// </summary>
        public bool IsChecked
        {
            get => this._isChecked;
            set
            {
                if (this._isChecked == value)
                    return;

                // SetChecking stores the value, pushes it to all descendants and re-derives every
                // ancestor.
                SetChecking(value);
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Whether the item is expanded (for a treeview)
        /// </summary>
        public bool IsExpanded
        {
            get => this._isExpanded;
            set
            {
                if (this._isExpanded == value)
                    return;

                // Setting the parent's IsExpanded re-enters this setter one level up, so expanding
                // any node expands the whole chain of ancestors. Collapsing leaves the ancestors
                // as they are.
                if (value && this.ParentItem != null && this.ParentItem.IsExpanded == false)
                    this.ParentItem.IsExpanded = true;

                this._isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Whether the item is selected
        /// </summary>
        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (this._isSelected == value)
                    return;

                // Selecting expands the parent, and through it every ancestor, so the selected
                // node is visible. The node itself is not expanded.
                if (value && this.ParentItem != null && this.ParentItem.IsExpanded == false)
                    this.ParentItem.IsExpanded = true;

                this._isSelected = value;
                OnPropertyChanged(nameof(IsSelected));

                // Set checkmark
                if(CheckWhenSelected)
                {
                    // The checkmark follows the selection both ways, so deselecting also unchecks
                    // the node along with its descendants and ancestors.
                    IsChecked = this._isSelected;

                    // If selected, uncheck any other checked items which are not selected and not descendants
                    if (this._isSelected)
                    {
                        // The sweep covers the whole tree from the root. OrderByDescending buffers
                        // the filtered nodes before the loop starts. Deepest nodes come first, so
                        // a node's checked children are handled before the node itself.
                        foreach (var item in GetRoot()
                            .FlattenPreOrder(x => x.ChildItems)
                            .Where(x => x.IsChecked == true && x.IsSelected == false)
                            .OrderByDescending(x => x.Depth))
                        {
                            // Descendants of the selected node stay checked. IsChecked is read
                            // again because the list was built before any change, and unchecking a
                            // deeper node already unchecks its ancestors. UpdateChecking then
                            // re-derives the node from its children, so an ancestor whose only
                            // child is the selected node ends up checked again.
                            if (IsDescendant(item) == false && item.IsChecked == true)
                            {
                                item.SetChecking(false, false);
                                item.UpdateChecking();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Whether the expander should be highlighted
        /// </summary>
        public bool HiglightedExpander
        {
            get => this.higlightedExpander;
            set
            {
                if (this.higlightedExpander == value)
                    return;

                this.higlightedExpander = value;
                OnPropertyChanged(nameof(HiglightedExpander));
            }
        }

        /// <summary>
        /// Whether the item is searched
        /// </summary>
        public bool IsSearched
        {
            get => this.isSearched;
            set
            {
                if (this.isSearched == value)
                    return;

                this.isSearched = value;
                OnPropertyChanged(nameof(IsSearched));
            }
        }

        /// <summary>
        /// Whether the item is highlighted
        /// </summary>
        public bool IsHighlighted
        {
            get => this.isHighlighted;
            set
            {
                if (this.isHighlighted == value)
                    return;

                this.isHighlighted = value;
                OnPropertyChanged(nameof(IsHighlighted));
            }
        }

        /// <summary>
        /// Whether the checkbox should be displayed (checkmark)
        /// </summary>
        public bool DisplayCheckmark
        {
            get => this.displayCheckmark;
            set
            {
                if (this.displayCheckmark == value)
                    return;

                this.displayCheckmark = value;
                OnPropertyChanged(nameof(DisplayCheckmark));
            }
        }

        /// <summary>
        /// Depth of the item down the tree
        /// </summary>
        public int Depth
        {
            get => this.depth;
            set
            {
                if (this.depth == value)
                    return;

                this.depth = value;
                OnPropertyChanged(nameof(Depth));
            }
        }

        /// <summary>
        /// Whether the level is checked when the level becomes the selected 
        /// item in the treeview
        /// </summary>
        public bool CheckWhenSelected
        {
            // Defaults to true. When false, selection leaves checkmarks alone and the uncheck
            // sweep in IsSelected does not run.
            get => this.checkWhenSelected;
            set
            {
                if (this.checkWhenSelected == value)
                    return;

                this.checkWhenSelected = value;
                OnPropertyChanged(nameof(CheckWhenSelected));
            }
        }

        /// <summary>
        /// State of the record in the database
        /// </summary>
        public RecordStates RecordState
        {
            get => this.recordState;
            set
            {
                if (this.recordState == value)
                    return;

                this.recordState = value;
                OnPropertyChanged(nameof(RecordState));
            }
        }

        /// <summary>
        /// Reference to the parent
        /// </summary>
        public LevelDto ParentItem
        {
            get => this.parentItem;
            set
            {
                // Only the reference is stored. The parents' ChildItems are not touched here, and
                // AddChild and RemoveChild keep the two in step.
                if (Equals(this.parentItem, value))
                    return;

                this.parentItem = value;
                OnPropertyChanged(nameof(ParentItem));
            }
        }

        /// <summary>
        /// Children objects
        /// </summary>
        public IList<LevelDto> ChildItems
        {
            get => this.childItems;
            set
            {
                if (Equals(this.ChildItems, value))
                    return;

                this.childItems = value;
                OnPropertyChanged(nameof(ChildItems));
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Adds the child item to this item
        /// </summary>
        public void AddChild(LevelDto child)
        {
            child.ParentItem = this;
            ChildItems.Add(child);
            // The node stays or becomes checked only if every child, the new one included, is
            // checked. Adding an unchecked child to a checked node therefore unchecks it and its
            // ancestors.
            UpdateChecking();
            UpdateHighlighting();
        }

        /// <summary>
        /// Removes the child from the item
        /// </summary>
        public void RemoveChild(LevelDto child)
        {
            child.ParentItem = null;
            ChildItems.Remove(child);
            // Removing the last child leaves the count at zero, so this node becomes unchecked
            // even if it was checked. Removing the only unchecked child of a node whose other
            // children are all checked makes the node checked.
            UpdateChecking();
            UpdateHighlighting();
        }

        /// <summary>
        /// Gets a collection containing the nodes between this item and the root
        /// </summary>
        public IList<LevelDto> PathToRoot()
        {
            // The method recurses to the root and prepends on the way back, so the list runs from
            // this node to the root. A row under a block under a site yields [row, block, site]. A
            // root yields a one-element list.
            if (ParentItem == null)
            {
                return new List<LevelDto> { this };
            }
            else
            {
                var path = ParentItem.PathToRoot();
                path.Insert(0, this);
                return path;
            }
        }

        /// <summary>
        /// Checks whether the child object should be high lighted
        /// </summary>
        private void UpdateHighlighting()
        {
            // Only children count, so a node's own IsSearched does not light its own expander. A
            // child's HiglightedExpander also counts, which carries a hit upward from any depth.
            HiglightedExpander = ChildItems.Any(x => x.IsSearched ||
                                                     x.HiglightedExpander ||
                                                     x.IsHighlighted);
        }

        /// <summary>
        /// Attempts to check the the current item's state & the state of the parent
        /// </summary>
        private void UpdateChecking()
        {
            // A node with no children always ends up unchecked, and a node with children is
            // checked only when every child is. Neither call pushes the state down to the
            // children.
            if (ChildItems.Count > 0)
            {
                if (ChildItems.All(x => x.IsChecked == true))
                {
                    SetChecking(true, false);
                    return;
                }
            }

            SetChecking(false, false);
        }

        /// <summary>
        /// Sets the checking state for this item & it's children
        /// </summary>
        private void SetChecking( bool state, bool propagateDown = true)
        {
            // An ancestor already in the target state stops the upward walk here, and no event is
            // raised when nothing changes.
            if (this._isChecked == state)
                return;

            // The field is set before the children are visited. Each child's IsChecked setter
            // calls back up into this node, so during a downward check this node briefly reads
            // unchecked after the first child. It becomes checked again once the last child is
            // set.
            this._isChecked = state;
            
            // Set the state for all child items
            if (propagateDown)
                ChildItems.ForEach(x => x.IsChecked = state);

            // Attempt to set the parent item
            if (ParentItem != null)
            {
                // When checked, the parent becomes checked only if all its children now are, and
                // is unchecked otherwise. When unchecked, the parent is always unchecked. Each
                // parent call repeats this one level higher.
                if (state == true)
                {
                    // If all siblings are checked, set the parent as checked
                    if (ParentItem.ChildItems.All(x => x.IsChecked == true))
                        ParentItem.SetChecking(true, false);
                    else
                        ParentItem.SetChecking(false, false);
                }
                else
                {
                    // Uncheck parents
                    ParentItem.SetChecking(false, false);
                }
            }

            OnPropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Gets the root object for this item, may be itself
        /// </summary>
        private LevelDto GetRoot()
        {
            if (this.ParentItem == null)
                return this;

            return this.ParentItem.GetRoot();
        }

        /// <summary>
        /// Determines whether the given item is a descendant of this item
        /// </summary>
        private bool IsDescendant(LevelDto level)
        {
            // Only nodes below this one are searched, so a node is not its own descendant.
            return ChildItems
                .FlattenPreOrder(x => x.ChildItems)
                .Contains(level);
        }

        /// <summary>
        /// Creates an item from the given level and takes over its depth
        /// </summary>
        public static LevelDto Create(Level level)
        {
            var result = new LevelDto(level);
            level.MapTo(result);
            // Depth is read from the level's settings after mapping, so LevelSettings must be
            // loaded or this line throws. Depth sets the deepest-first order of the uncheck sweep
            // in IsSelected.
            result.Depth = level.LevelSettings.Depth;
            return result;
        }

        #endregion
    }
}
