/*
 * Tree node wrapping an Entity or EntityAttr that exposes the caption, tooltip, children, and
 * check, expansion and visibility state the entity tree binds to. Changing IsChecked cascades:
 * every descendant gets the same value, every ancestor is checked when the node is checked, and an
 * ancestor is unchecked once none of its children remain checked. Ancestors are updated through
 * SetChecked, which changes the flag without cascading down again.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using EasyData;

namespace Korzh.EasyQuery.Wpf
{
    public class EntityTreeNode : INotifyPropertyChanged
    {
        /// <summary>
        /// Entity, EntityAttr or any other object; other types yield an empty caption and tooltip.
        /// </summary>
        private object data;

        private EntityTreeNode parent;

        private bool isChecked = false;

        public object Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
        public string Caption
        {
            get
            {
                if (data == null)
                    return string.Empty;

                if (data is Entity)
                    return ((Entity)data).Name;
                
                if (data is EntityAttr)
                    return ((EntityAttr)data).Caption;
                
                return string.Empty;
            }
        }

        public string Tooltip
        {
            get
            {
                if (data is EntityAttr)
                    return ((EntityAttr)data).Description;
                
                if (data is Entity)
                    return ((Entity)data).Description;
                
                return string.Empty;
            }
        }

        
        /// <summary>
        /// False when Description is null or empty, or when the data is neither type.
        /// </summary>
        public bool ShowTooltip 
        {
            get
            {
                return !string.IsNullOrEmpty(Tooltip);
            }
        }

        public ObservableCollection<EntityTreeNode> Children { get { return children; } } 
        ObservableCollection<EntityTreeNode> children = new ObservableCollection<EntityTreeNode>();
        
        public EntityTreeNode(EntityTreeNode parent, object data)
        {
            this.data = data;
            this.parent = parent;
        }

        public EntityTreeNode Parent
        {
            get
            {
                return parent;
            }
        }
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Changes the flag without cascading; the empty property name tells WPF bindings that
        /// every property may have changed.
        /// </summary>
        public void SetChecked(bool value)
        {
            isChecked = value;
            OnPropertyChanged("");
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            if (propertyName == "IsChecked")
            {
                // Each child's setter cascades further down and also walks back up to the
                // ancestors.
                foreach (EntityTreeNode child in this.Children)
                {
                    child.IsChecked = this.IsChecked;
                }

                if (this.Parent != null && this.IsChecked)
                {
                    EntityTreeNode node = this.Parent;
                    while (node != null)
                    {
                        node.SetChecked(true);
                        node = node.Parent;
                    }
                }

                if (this.Parent != null && !this.IsChecked)
                {
                    EntityTreeNode node = this.Parent;
                    while (node != null)
                    {
                        // Example: a parent P with children A (checked) and B; unchecking B breaks
                        // at A, so P stays checked. Unchecking A as well reaches the last index
                        // with none checked, and P is unchecked. The walk continues to the root
                        // either way.
                        for (int i = 0; i < node.Children.Count; i++)
                        {
                            if (node.Children[i].IsChecked)
                            {
                                break;
                            }
                            else if (i == node.Children.Count - 1)
                            {
                                node.SetChecked(false);
                            }

                        }
                        node = node.Parent;
                    }
                }



            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isExpanded;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// New nodes start as Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _visibility;

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

    }
}
