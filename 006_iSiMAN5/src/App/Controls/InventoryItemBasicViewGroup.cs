/*
 * Groups inventory detail items and keeps three aggregate states in step with them: HasChanges
 * (any item changed), IsValid with a combined Errors text, and VisibleItems (the visible items
 * while the group is enabled, otherwise null). Items are attached through AddItem, which
 * subscribes to each item's PropertyChanged, SetupChanged and EditEnd events. Item events are
 * forwarded as the group's own SetupChanged and EditEnd with a null sender. Toggling IsEnabled or
 * adding items raises SetupChanged and rebuilds VisibleItems, and RemoveItem unsubscribes the item
 * and recomputes the aggregates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using iSiMAN5.App.Model.Base;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Controls
{
    public class InventoryItemBasicViewGroup : NotifyPropertyChangedBase
    {
        private string id;
        private string title;
        private string shortTitle;
        private bool isEnabled;
        private bool hasChanges;
        /// <summary>
        /// Starts true so an empty group counts as valid, which matches what CheckValidity yields
        /// when there are no items.
        /// </summary>
        private bool isValid = true;
        private string errors;
        private ObservableCollection<ViewModels.Base.BasicViewItemBase> items = new ObservableCollection<ViewModels.Base.BasicViewItemBase>();
        /// <summary>
        /// Null until the first rebuild, and null again whenever the group is disabled.
        /// </summary>
        private ObservableCollection<ViewModels.Base.BasicViewItemBase> visibleItems;

        public InventoryItemBasicViewGroup(string id)
        {
            this.Id = id;
            // Listens to its own PropertyChanged, so any path that changes IsEnabled both
            // announces a setup change and recomputes VisibleItems.
            this.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == "IsEnabled")
                {
                    OnSetupChanged();
                    UpdateVisibleItems();
                }
            };
            
            // Every collection change rebuilds VisibleItems, but only additions raise
            // SetupChanged. Only the collection present at construction is watched.
            this.Items.CollectionChanged += (o, e) =>
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    OnSetupChanged();
                UpdateVisibleItems();
            };
        }

        public string Id
        {
            get => this.id;
            set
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
        public string ShortTitle
        {
            get => this.shortTitle;
            set
            {
                if (string.Equals(this.shortTitle, value)) return;
                this.shortTitle = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                if (this.isEnabled == value) return;
                this.isEnabled = value;
                OnPropertyChanged();
            }
        }
        
        public bool HasChanges
        {
            get => this.hasChanges;
            set
            {
                if (this.hasChanges == value) return;
                this.hasChanges = value;
                OnPropertyChanged();
            }
        }
        
        public bool IsValid
        {
            get => this.isValid;
            set
            {
                if (this.isValid == value) return;
                this.isValid = value;
                OnPropertyChanged();
            }
        }
        
        public string Errors
        {
            get => this.errors;
            private set
            {
                if (string.Equals(this.errors, value)) return;
                this.errors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised with a null sender and empty args, so handlers can't tell which group or item
        /// caused it.
        /// </summary>
        public event EventHandler SetupChanged;
        internal void OnSetupChanged()
        {
            SetupChanged?.Invoke(null, new EventArgs());
        }

        public event EventHandler EditEnd;
        internal void OnEditEnd()
        {
            EditEnd?.Invoke(null, new EventArgs());
        }

        public ObservableCollection<ViewModels.Base.BasicViewItemBase> Items
        {
            get => this.items;
            set
            {
                if (Equals(Items, value)) return;
                this.items = value;
                OnPropertyChanged();
            }
        }
        
        public ObservableCollection<ViewModels.Base.BasicViewItemBase> VisibleItems
        {
            get => visibleItems;
            private set
            {
                if (Equals(VisibleItems, value)) return;
                this.visibleItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The item is added to Items before the subscriptions are made, so the collection handler
        /// runs first. The aggregates are then recomputed explicitly, because adding the item alone
        /// doesn't update HasChanges or IsValid.
        /// </summary>
        public void AddItem(ViewModels.Base.BasicViewItemBase item, int? index = null)
        {
            if (item.Group != null)
            {
                item.Group.RemoveItem(item);
            }
            
            item.Group = this;
            if(index != null)
                this.Items.Insert(index.Value, item);
            else
                this.Items.Add(item);
            
            item.SetupChanged += ItemSetupChanged;
            item.PropertyChanged += ItemPropertyChanged;
            item.EditEnd += ItemEditEnd;
            
            CheckChanges();
            CheckValidity();
        }
        
        public void RemoveItem(ViewModels.Base.BasicViewItemBase item)
        {
            // The aggregates are recomputed after removal, so a removed item that was invalid or
            // changed no longer counts.
            item.Group = null;
            
            this.Items.Remove(item);
            item.SetupChanged -= ItemSetupChanged;
            item.PropertyChanged -= ItemPropertyChanged;
            item.EditEnd -= ItemEditEnd;
            
            CheckChanges();
            CheckValidity();
        }

        /// <summary>
        /// The cast relies on the sender being an item, which holds for the handlers attached in
        /// AddItem.
        /// </summary>
        private void ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ViewModels.Base.BasicViewItemBase item = (ViewModels.Base.BasicViewItemBase) sender;
            if (e.PropertyName == "IsValid" || e.PropertyName == "Errors")
            {
                CheckValidity();
            }
            else if (e.PropertyName == "HasChanges")
            {
                // When an item turns true, the group flag can be set directly; when it turns
                // false, the group needs a rescan because other items may still have changes.
                if(item.HasChanges)
                    this.HasChanges = true;
                else
                    CheckChanges();
            }
            else if (e.PropertyName == "IsVisible")
            {
                UpdateVisibleItems();
            }
        }
        
        private void ItemSetupChanged(object sender, EventArgs e)
        {
            OnSetupChanged();
        }

        private void ItemEditEnd(object sender, EventArgs e)
        {
            OnEditEnd();
        }

        private void CheckChanges()
        {
            this.HasChanges = this.Items.Any(x => x.HasChanges);
        }

        private void CheckValidity()
        {
            // Example: items "Price" with Errors "Required" + NewLine + "Too long" and "Name" with
            // "Empty" give "Price", "  - Required", "  - Too long", "Name", "  - Empty" on
            // separate lines.
            var invalidItems = this.Items.Where(x => x.IsValid == false).ToList();
            if (!invalidItems.Any())
            {
                IsValid = true;
                Errors = null;
            }
            else
            {
                IsValid = false;
                Errors = string.Join(Environment.NewLine, 
                    invalidItems.Select(x => x.Title  + Environment.NewLine + "  - " +
                        x.Errors.Replace(Environment.NewLine, Environment.NewLine + "  - ")));
            }
        }

        private void UpdateVisibleItems()
        {
            // A new collection is built each time, so bindings see VisibleItems replaced rather
            // than changed in place. The snapshot doesn't follow later Items changes until the
            // next rebuild.
            this.VisibleItems = IsEnabled ? this.Items.Where(x => x.IsVisible).ToObservableCollection() : null;
        }
    }
}
