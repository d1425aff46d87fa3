/*
 * Stores a named view preset, optionally tied to an inventory item type, as a list of groups. Each
 * group holds enabled flags for editor entries keyed by string ids. Only the preset raises change
 * notifications; groups and editors are plain property bags.
 */
using iSiMAN5.App.Model.Base;
using iSiMAN5.Data.Models;
using System.Collections.Generic;

namespace iSiMAN5.App.Model.Settings
{
    public class ViewPreset : NotifyPropertyChangedBase
    {
        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                if (string.Equals(_Name, value, System.StringComparison.Ordinal))
                    return;
                _Name = value;
                OnPropertyChanged();
            }
        }

        private InventoryItemTypes? _InventoryItemType;
        public InventoryItemTypes? InventoryItemType
        {
            get => _InventoryItemType;
            set
            {
                if (_InventoryItemType == value)
                    return;
                _InventoryItemType = value;
                OnPropertyChanged();
            }
        }

        private List<ViewGroupSettings> _Groups;
        public List<ViewGroupSettings> Groups
        {
            get => _Groups;
            set
            {
                // List does not override Equals, so this compares references. Changing items
                // inside the same list raises nothing; only assigning another list instance
                // notifies.
                if (Equals(_Groups, value))
                    return;
                _Groups = value;
                OnPropertyChanged();
            }
        }
    }

    public class ViewGroupSettings
    {
        public string Id { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Starts as an empty list so that editors can be added to a new group without a null
        /// check.
        /// </summary>
        public List<EditorSettings> Items { get; set; } = new List<EditorSettings>();
    }

    public class EditorSettings
    {
        public string Id { get; set; }
        public bool IsEnabled { get; set; }
    }
}
