/*
 * Represents one pathogen entry of an inventory item as an editable table row: quantity plus
 * references for pathogen type, location, direction and impact. FromDataRow fills an instance from
 * a query row, taking only the result columns whose descriptor alias matches and whose table is
 * the pathogen table. Save writes back one edited column. It loads the inventory item and the
 * pathogen entity, copies the value across by the column's property name, optionally stamps the
 * inspector and date, saves, and then refreshes the row's InventoryItem from the stored item.
 * Nothing is written unless the entity still belongs to the row's item.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using static iSiMAN5.App.Controls.TableColumn;

namespace iSiMAN5.App.Model.Dto.TableView
{
    public class PathogenTableDto : NotifyPropertyChangedBase, ITableViewDto
    {
        #region Private fields

        /// <summary>
        /// <see cref="Guid"/>
        /// </summary>
        private Guid guid;

        /// <summary>
        /// <see cref="Quantity"/>
        /// </summary>
        private int? quantity;

        /// <summary>
        /// <see cref="InventoryItem"/>
        /// </summary>
        private InventoryItemTableDto inventoryItem;

        /// <summary>
        /// <see cref="InventoryItemGuid"/>
        /// </summary>
        private Guid inventoryItemGuid;

        /// <summary>
        /// <see cref="PathogenGuid"/>
        /// </summary>
        private Guid? pathogenGuid;

        /// <summary>
        /// <see cref="PathogenLocationGuid"/>
        /// </summary>
        private Guid? pathogenLocationGuid;

        /// <summary>
        /// <see cref="PathogenDirectionGuid"/>
        /// </summary>
        private Guid? pathogenDirectionGuid;

        /// <summary>
        /// <see cref="PathogenImpactGuid"/>
        /// </summary>
        private Guid? pathogenImpactGuid;
        #endregion

        #region Properties

        /// <summary>
        /// Table to which the model belongs
        /// </summary>
        public Tables DatabaseTable => Tables.Pathogen;

        /// <summary>
        /// Identifier of the item from the data bse
        /// </summary>
        public Guid Guid
        {
            // The private setter keeps outside code from changing the id that Save uses to find
            // the pathogen entity.
            get => this.guid;
            private set
            {
                if (this.guid == value)
                    return;

                this.guid = value;
                OnPropertyChanged(nameof(Guid));
            }
        }

        /// <summary>
        /// Quantity
        /// </summary>
        public int? Quantity
        {
            get => this.quantity;
            set
            {
                if (this.quantity == value)
                    return;

                this.quantity = value;
                OnPropertyChanged(nameof(Quantity));
            }
        }

        /// <summary>
        /// Item to which the item belongs
        /// </summary>
        public InventoryItemTableDto InventoryItem
        {
            get => this.inventoryItem;
            set
            {
                if (Equals(this.inventoryItem, value))
                    return;

                this.inventoryItem = value;
                OnPropertyChanged(nameof(InventoryItem));
            }
        }

        /// <summary>
        /// Identifier of the item from the data bse
        /// </summary>
        public Guid InventoryItemGuid
        {
            get => this.inventoryItemGuid;
            set
            {
                if (this.inventoryItemGuid == value)
                    return;

                this.inventoryItemGuid = value;
                OnPropertyChanged(nameof(InventoryItemGuid));
            }
        }

        /// <summary>
        /// Type of pathogen
        /// </summary>
        public Guid? PathogenGuid
        {
            get => this.pathogenGuid;
            set
            {
                if (this.pathogenGuid == value)
                    return;

                this.pathogenGuid = value;
                OnPropertyChanged(nameof(PathogenGuid));
            }
        }

        /// <summary>
        /// Location of the Pathogen on the tree
        /// </summary>
        public Guid? PathogenLocationGuid
        {
            get => this.pathogenLocationGuid;
            set
            {
                if (this.pathogenLocationGuid == value)
                    return;

                this.pathogenLocationGuid = value;
                OnPropertyChanged(nameof(PathogenLocationGuid));
            }
        }

        /// <summary>
        /// Direction of the Pathogen of the tree
        /// </summary>
        public Guid? PathogenDirectionGuid
        {
            get => this.pathogenDirectionGuid;
            set
            {
                if (this.pathogenDirectionGuid == value)
                    return;

                this.pathogenDirectionGuid = value;
                OnPropertyChanged(nameof(PathogenDirectionGuid));
            }
        }

        /// <summary>
        /// Impact of the Pathogen of the tree
        /// </summary>
        public Guid? PathogenImpactGuid
        {
            get => this.pathogenImpactGuid;
            set
            {
                if (this.pathogenImpactGuid == value)
                    return;

                this.pathogenImpactGuid = value;
                OnPropertyChanged(nameof(PathogenImpactGuid));
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Saves the model to the given repository
        /// </summary>
        public async Task Save(TableColumn column, IRepository repository, System.Collections.Generic.List<InventoryItemTableDto> duplicateItems, bool autoUpdateInspectionDate)
        {
            // A column from any other table throws here, before any database access.
            if (column.DatabaseTable != Tables.Pathogen)
                throw new InvalidOperationException("This item cannot be saved.");

            // The inventory item is loaded by InventoryItemGuid, and the pathogen entity by this
            // row's Guid. Either can come back missing, and that case is handled below.
            var item = await repository.GetAsync<InventoryItem>(InventoryItemGuid);
            var value = await repository.GetAsync<TreePathogen>(Guid);

            // If either record is missing, or the pathogen or the loaded item is not the row's
            // InventoryItem, the method returns without saving. InventoryItem is
            // dereferenced once both records are found.
            if (item != null && value != null && InventoryItem.Guid == value.InventoryItemGuid && item.Guid == InventoryItem.Guid)
            {
                // Update the model
                var dtoProperty = GetType().GetPropertyInfo(column.DatabaseColumnName);
                // The DTO and entity properties are resolved by the same DatabaseColumnName. For
                // example, a PathogenImpactGuid column reads this PathogenImpactGuid and writes
                // the entity's property of that name. If either property is missing, or the DTO's
                // cannot be read or the entity's cannot be written, nothing is saved.
                var modelProperty = value.GetType().GetPropertyInfo(column.DatabaseColumnName);

                if (dtoProperty != null && dtoProperty.CanRead &&
                    modelProperty != null && modelProperty.CanWrite)
                {
                    var val = dtoProperty.GetValue(this);
                    // A null reaches the entity only for a non-required column. For a required
                    // column the entity keeps its old value, and the save still runs.
                    if (column.IsRequired == false || val != null)
                    {
                        value.SetPropertyValue(modelProperty, val);
                    }

                    // Stamping depends on the context having pending changes, so writing a value
                    // equal to the stored one does not change the inspection date.
                    if (autoUpdateInspectionDate && repository.Context.HasChanges())
                    {
                        // The inspector comes from the program settings, and the inspection date
                        // is the local current time.
                        item.Inspector = Program.Settings.Inspector;
                        item.InspectionDate = DateTime.Now;
                    }

                    // Save to database
                    await repository.SaveAsync();

                    // After saving, the item is mapped as its base type onto the row's
                    // InventoryItem so that the table shows the new inspector and date.
                    item.MapTo(item.GetType().BaseType, InventoryItem, InventoryItem.GetType());
                }
            }

        }

        /// <summary>
        /// Mapping of parts of the id type from the database to values in the model
        /// </summary>
        public static PathogenTableDto FromDataRow(DataRow row, System.Collections.Generic.IList<IDataItem> columns, bool trimTime = false)
        {
            var result = new PathogenTableDto();

            foreach (DataColumn datacolumn in row.Table.Columns)
            {
                // The first descriptor with the exact alias wins. Columns without a descriptor, or
                // belonging to another table, are skipped, and their properties keep their
                // defaults.
                var column = columns.Where(x => x.DatabaseAlias == datacolumn.ColumnName).FirstOrDefault();

                if (column != null &&
                    column.DatabaseTable == Tables.Pathogen)
                {
                    var instance = result;
                    var propertyInfo = column.ValuePropertyInfo;

                    if (instance != null && propertyInfo != null && propertyInfo.CanWrite)
                    {
                        var value = row[datacolumn].ConvertDbValue(propertyInfo);


                        // When trimTime is set, date-time values are reduced to the start of their
                        // day, so 09:15 becomes 00:00 on the same date.
                        if (trimTime == true && value is DateTime)
                            value = ((DateTime)value).Date;

                        instance.SetPropertyValue(propertyInfo, value);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
