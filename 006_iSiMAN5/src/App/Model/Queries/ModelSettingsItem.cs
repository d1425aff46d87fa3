/*
 * Forms a tree of items for query model settings. Each item knows its parent and holds an
 * observable list of children. AddChild and RemoveChild keep the parent link in step with the
 * child list, and PathToRoot follows the parent links upward. Only Id, IsEnabled and ChildItems
 * take part in XML serialization; Name, the flags for attribute, expansion, selection and
 * highlighting, and the parent link are skipped.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;

namespace iSiMAN5.App.Model.Queries
{
    public class ModelSettingsItem : NotifyPropertyChangedBase, ITreeViewItem<ModelSettingsItem>
    {
        private string _name;
        private string _id;
        /// <summary>
        /// New items start enabled.
        /// </summary>
        private bool _isEnabled = true;
        private bool _isAttribute;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _higlightedExpander;
        private ModelSettingsItem _parentItem;
        /// <summary>
        /// Starts as an ObservableCollection, so adds and removes raise collection change events
        /// for bound views.
        /// </summary>
        private IList<ModelSettingsItem> _childItems = new ObservableCollection<ModelSettingsItem>();

        #region Properties

        [XmlIgnore]
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, System.StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public string Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value, System.StringComparison.Ordinal))
                    return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        [XmlIgnore]
        public bool IsAttribute
        {
            get => _isAttribute;
            set
            {
                if (_isAttribute == value)
                    return;
                _isAttribute = value;
                OnPropertyChanged(nameof(IsAttribute));
            }
        }
        [XmlIgnore]
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
        [XmlIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        [XmlIgnore]
        public bool HiglightedExpander
        {
            get => _higlightedExpander;
            set
            {
                if (_higlightedExpander == value)
                    return;
                _higlightedExpander = value;
                OnPropertyChanged(nameof(HiglightedExpander));
            }
        }
        /// <summary>
        /// Not serialized, so the XML holds no parent links; only AddChild, RemoveChild or direct
        /// assignment set them.
        /// </summary>
        [XmlIgnore]
        public ModelSettingsItem ParentItem
        {
            get => _parentItem;
            set
            {
                if (Equals(_parentItem, value))
                    return;
                _parentItem = value;
                OnPropertyChanged(nameof(ParentItem));
            }
        }
        public IList<ModelSettingsItem> ChildItems
        {
            get => _childItems;
            set
            {
                // Reference comparison. Assigning a new list does not set ParentItem on the
                // children it holds.
                if (Equals(ChildItems, value))
                    return;
                _childItems = value;
                OnPropertyChanged(nameof(ChildItems));
            }
        }

        #endregion

        public ModelSettingsItem() { }

        /// <summary>
        /// Sets the parent before adding, so handlers reacting to the addition already see the
        /// link. Nothing checks for duplicates or for an earlier parent.
        /// </summary>
        public void AddChild(ModelSettingsItem child)
        {
            child.ParentItem = this;
            ChildItems.Add(child);
        }
        /// <summary>
        /// Clears the parent even when the child is not in this list.
        /// </summary>
        public void RemoveChild(ModelSettingsItem child)
        {
            child.ParentItem = null;
            ChildItems.Remove(child);
        }
        /// <summary>
        /// Recursive, returning this item first and the root last. E.g. for root R with child A and
        /// grandchild B, R returns [R], A inserts itself to make [A, R], and B makes [B, A, R].
        /// </summary>
        public IList<ModelSettingsItem> PathToRoot()
        {
            if (ParentItem == null)
                return new List<ModelSettingsItem>() { this };
            else
            {
                var list = ParentItem.PathToRoot();
                list.Insert(0, this);
                return list;
            }
        }
    }
}
