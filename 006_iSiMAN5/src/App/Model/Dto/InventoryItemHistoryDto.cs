/*
 * Shows one change-history entry of an inventory item as localized text: which kind of object
 * changed (ObjectType), what happened (Action), which property changed (ItemName), and its old and
 * new values. The raw enum, property-name and value fields are mapped from the model. The display
 * properties are computed from them on every read, so each setter raises notifications for the
 * computed properties that depend on it. LocalizePropertyName and GetValue hold the translation
 * rules shared by ItemName, OldValue and NewValue.
 */
using System;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Models;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.App.Model.Dto
{
    /// <summary>
    ///     DTO class implementation for <see cref="InventoryItemHistory" /> instances handling.
    /// </summary>
    public class InventoryItemHistoryDto : BaseModelDto<InventoryItemHistory>
    {
        /////////
        /// Fields
        private readonly ProjectDto _projectDto;
        private Guid _inventoryItemGuid;
        private DateTime _date;
        private string _author;
        private Guid? _relatedEntityGuid;
        private EntityType _entityType;
        private EntityState _entityState;
        private string _propertyName;
        private string _oldValue;
        private Guid? _oldValueGuid;
        private string _newValue;
        private Guid? _newValueGuid;



        public InventoryItemHistoryDto(InventoryItemHistory history,
            ProjectDto projectDto) : base(history)
        {
            MapFromModelObject();
            _projectDto = projectDto;
        }

        public Guid InventoryItemGuid
        {
            get => _inventoryItemGuid;
            set
            {
                if (_inventoryItemGuid == value)
                {
                    return;
                }

                _inventoryItemGuid = value;
                OnPropertyChanged(nameof(InventoryItemGuid));
            }
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                if (DateTime.Equals(_date, value))
                {
                    return;
                }

                _date = value;
                OnPropertyChanged(nameof(Date));
            }
        }

        public string Author
        {
            get => _author;
            set
            {
                if (string.Equals(_author, value, StringComparison.Ordinal))
                {
                    return;
                }

                _author = value;
                OnPropertyChanged(nameof(Author));
            }
        }

        public Guid? RelatedEntityGuid
        {
            get => _relatedEntityGuid;
            set
            {
                if (Nullable.Equals(RelatedEntityGuid, value))
                {
                    return;
                }

                _relatedEntityGuid = value;
                OnPropertyChanged(nameof(RelatedEntityGuid));
            }
        }

        public EntityType EntityType
        {
            get => _entityType;
            set
            {
                if (_entityType == value)
                {
                    return;
                }

                // ObjectType, ItemName and both values depend on EntityType, through group heights
                // and Note entries, so their bindings are refreshed too.
                _entityType = value;
                OnPropertyChanged(nameof(ObjectType));
                OnPropertyChanged(nameof(ItemName));
                OnPropertyChanged(nameof(OldValue));
                OnPropertyChanged(nameof(NewValue));
                OnPropertyChanged(nameof(EntityType));
            }
        }

        /// <summary>
        /// Maps each entity kind to a localization key. Work uses the "TreeWork" key, and kinds not
        /// listed show an empty string.
        /// </summary>
        public string ObjectType
        {
            get
            {
                switch (EntityType)
                {
                    case EntityType.Tree:
                        return LocalizationHelper.GetLocalized("Tree");
                    case EntityType.TreeGroup:
                        return LocalizationHelper.GetLocalized("TreeGroup");
                    case EntityType.Shrub:
                        return LocalizationHelper.GetLocalized("Shrub");
                    case EntityType.ShrubGroup:
                        return LocalizationHelper.GetLocalized("ShrubGroup");
                    case EntityType.TreePathogen:
                        return LocalizationHelper.GetLocalized("TreePathogen");
                    case EntityType.InventoryItemGroupSpecies:
                        return LocalizationHelper.GetLocalized("GroupSpecies");
                    case EntityType.Udf:
                        return LocalizationHelper.GetLocalized("Udf");
                    case EntityType.InventoryItemNote:
                        return LocalizationHelper.GetLocalized("Note");
                    case EntityType.Work:
                        return LocalizationHelper.GetLocalized("TreeWork");
                    default:
                        return string.Empty;
                }
            }
        }

        public EntityState EntityState
        {
            get => _entityState;
            set
            {
                if (_entityState == value)
                {
                    return;
                }

                _entityState = value;
                OnPropertyChanged(nameof(Action));
                OnPropertyChanged(nameof(EntityState));
            }
        }

        /// <summary>
        /// Maps each change kind to its localization key; states not listed show an empty string.
        /// </summary>
        public string Action
        {
            get
            {
                switch (EntityState)
                {
                    case EntityState.Added:
                        return LocalizationHelper.GetLocalized("Added");
                    case EntityState.Modified:
                        return LocalizationHelper.GetLocalized("Modified");
                    case EntityState.Deleted:
                        return LocalizationHelper.GetLocalized("Deleted");
                    case EntityState.Archived:
                        return LocalizationHelper.GetLocalized("Archived");
                    case EntityState.ParentRemoved:
                        return LocalizationHelper.GetLocalized("ParentRemoved");
                    case EntityState.Restored:
                        return LocalizationHelper.GetLocalized("Restored");
                    case EntityState.Imported:
                        return LocalizationHelper.GetLocalized("Imported");
                    case EntityState.Synchronized:
                        return LocalizationHelper.GetLocalized("Synchronized");
                    default:
                        return string.Empty;
                }
            }
        }

        public string PropertyName
        {
            get => _propertyName;
            set
            {
                if (string.Equals(_propertyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _propertyName = value;
                // ItemName and both values are computed from PropertyName, so they are refreshed
                // along with it.
                OnPropertyChanged(nameof(ItemName));
                OnPropertyChanged(nameof(OldValue));
                OnPropertyChanged(nameof(NewValue));
                OnPropertyChanged(nameof(PropertyName));
            }
        }

        public string ItemName => LocalizePropertyName(PropertyName);

        /// <summary>
        /// The getter returns the display text from GetValue, not the stored text, while the setter
        /// compares against the stored text.
        /// </summary>
        public string OldValue
        {
            get => GetValue(_oldValue);
            set
            {
                if (string.Equals(_oldValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _oldValue = value;
                OnPropertyChanged(nameof(OldValue));
            }
        }

        public Guid? OldValueGuid
        {
            get => _oldValueGuid;
            set
            {
                if (Nullable.Equals(OldValueGuid, value))
                {
                    return;
                }

                _oldValueGuid = value;
                OnPropertyChanged(nameof(OldValueGuid));
            }
        }

        public string NewValue
        {
            get => GetValue(_newValue);
            set
            {
                if (string.Equals(_newValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _newValue = value;
                // OldValue is notified too, because for Note entries GetValue builds both values
                // from _newValue.
                OnPropertyChanged(nameof(OldValue));
                OnPropertyChanged(nameof(NewValue));
            }
        }

        public Guid? NewValueGuid
        {
            get => _newValueGuid;
            set
            {
                if (Nullable.Equals(NewValueGuid, value))
                {
                    return;
                }

                _newValueGuid = value;
                OnPropertyChanged(nameof(NewValueGuid));
            }
        }

        /// <summary>
        /// Tries translations in order, keeps the first result that is not null, and falls back to
        /// the raw name. A null or empty name gives an empty string.
        /// </summary>
        private string LocalizePropertyName(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return string.Empty;
            }

            var res = LocalizationHelper.GetLocalized(propertyName, false);

            // For tree and shrub groups, "Height" is shown under the AvgHeight key instead of its
            // own translation.
            if (propertyName == "Height")
            {
                if (EntityType == EntityType.TreeGroup || EntityType == EntityType.ShrubGroup)
                {
                    res = LocalizationHelper.GetLocalized("AvgHeight");
                }
            }

            // Names ending in "Guid" are looked up without that suffix, so "SpeciesGuid" is tried
            // as "Species". The length check keeps the bare name "Guid" from becoming empty.
            if (res == null && propertyName.EndsWith("Guid") && propertyName.Length > 4)
            {
                res = LocalizationHelper.GetLocalized(propertyName.Remove(propertyName.Length - 4), false);
            }

            // Names starting with StemDiam use the StemDiam text, with the rest of the name as the
            // second argument, so "StemDiam2" passes "2". Replace removes every occurrence, not
            // only the prefix; the CrownDiam case below works the same way.
            if (res == null && propertyName.StartsWith("StemDiam"))
            {
                res = LocalizationHelper.GetLocalized("StemDiam", propertyName.Replace("StemDiam", ""));
            }

            if (res == null && propertyName.StartsWith("CrownDiam"))
            {
                res = LocalizationHelper.GetLocalized("CrownDiam", propertyName.Replace("CrownDiam", ""));
            }

            return res ?? propertyName;
        }

        /// <summary>
        /// Formats a stored value for display. Note entries and date properties are translated, and
        /// anything else is returned unchanged.
        /// </summary>
        private string GetValue(string value)
        {
            // For a Note whose changed property is "PropertyName", the value is itself a property
            // name. Both OldValue and NewValue then show the localized _newValue.
            if (EntityType == EntityType.InventoryItemNote && PropertyName == "PropertyName")
            {
                return LocalizePropertyName(_newValue);
            }

            // Any property whose name contains "date", in any case, is treated as a date. The text
            // is parsed with FromInvariantDateString and, when that yields a value, shown with the
            // current culture's "G" pattern (short date plus long time). Text that cannot be
            // parsed is returned as stored.
            if (!string.IsNullOrEmpty(PropertyName) && !string.IsNullOrEmpty(value) && PropertyName.ToLower().Contains("date"))
            {
                DateTime? result = value.FromInvariantDateString();
                if (result != null)
                {
                    return result.Value.ToString("G");
                }
            }

            return value;
        }
    }
}
