/*
 * Holds an ordered, observable set of table columns under one id and localized title. It turns
 * both column additions and each member column's own setup changes into a single SetupChanged
 * event. AddItem moves a column out of any previous group before attaching it, so through this API
 * a column belongs to at most one group. The event's reordered flag is true for additions and
 * false when a member column reports its own change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace iSiMAN5.App.Controls
{
    public class TableColumnGroup : Model.Base.NotifyPropertyChangedBase
    {
        private string id;
        private string title;
        private ObservableCollection<TableColumn> items = new ObservableCollection<TableColumn>();
        
        /// <summary>
        /// When setTitle is true, Title is localized from titleKey, falling back to the id when
        /// titleKey is null or empty; e.g. new TableColumnGroup("stock") localizes with the key
        /// "stock".
        /// </summary>
        public TableColumnGroup(string id, bool setTitle = true, string titleKey = null)
        {
            Id = id;
            if (setTitle)
                Localization.LocalizationHelper.Localize(this, string.IsNullOrEmpty(titleKey) ? id : titleKey, "Title");
            
            // Only Add actions raise SetupChanged(true); removals, moves and resets raise nothing
            // here. The handler is attached to the collection present at construction, so a
            // collection assigned later through Items is not watched.
            this.Items.CollectionChanged += (o, e) =>
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    OnSetupChanged(true);
            };
        }

        public string Id
        {
            get => this.id;
            private set
            {
                if (string.Equals(this.id, value)) return;
                this.id = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => this.title;
            set
            {
                if (string.Equals(this.title, value)) return;
                this.title = value;
                OnPropertyChanged();
            }
        }

        public delegate void SetupChangedEventHandler(bool reordered);
        public event SetupChangedEventHandler SetupChanged;
        private void OnSetupChanged(bool reordered)
        {
            SetupChanged?.Invoke(reordered);
        }

        public ObservableCollection<TableColumn> Items
        {
            get => this.items;
            set
            {
                if (Equals(Items, value)) return;
                this.items = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Removing the item from its old group first also unhooks that group's handler, so the
        /// item is never subscribed to two groups.
        /// </summary>
        public TableColumn AddItem(TableColumn item, int? index = null)
        {
            if (item.Group != null)
            {
                item.Group.RemoveItem(item);
            }
            item.Group = this;
            if(index.HasValue)
                this.Items.Insert(index.Value, item);
            else   
                this.Items.Add(item);

            item.SetupChanged += ItemSetupChanged;
            return item;
        }

        public void RemoveItem(TableColumn item)
        {
            item.Group = null;
            
            this.Items.Remove(item);
            item.SetupChanged -= ItemSetupChanged;
        }

        /// <summary>
        /// Only columns marked configurable are toggled; the others keep their current state.
        /// </summary>
        public void CheckAll()
        {
            this.Items.Where(x => x.IsConfigurable).ForEach(x => x.IsEnabled = true);
        }

        public void UnCheckAll()
        {
            this.Items.Where(x => x.IsConfigurable).ForEach(x => x.IsEnabled = false);
        }

        private void ItemSetupChanged(object sender, EventArgs e)
        {
            OnSetupChanged(false);
        }
    }
}
