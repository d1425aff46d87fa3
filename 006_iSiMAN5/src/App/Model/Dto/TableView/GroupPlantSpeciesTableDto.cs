/*
 * Represents one plant-species group entry of an inventory item as an editable table row, and
 * writes an edited cell back to the database. FromDataRow builds an instance from a query row by
 * matching each result column to a column descriptor by alias, and fills only the properties that
 * belong to the group-species table. Save loads the inventory item and the group-species entity,
 * copies the edited column's value from this object to the entity by property name, and optionally
 * stamps the inspector and inspection date. It then saves and maps the stored item back onto the
 * row's InventoryItem.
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
    public class GroupPlantSpeciesTableDto : NotifyPropertyChangedBase, ITableViewDto
    {
        #region Private fields

        /// <summary>
        /// <see cref="Guid"/>
        /// </summary>
        private Guid guid;

        /// <summary>
        /// <see cref="Count"/>
        /// </summary>
        private int? count;

        /// <summary>
        /// <see cref="InventoryItem"/>
        /// </summary>
        private InventoryItemTableDto inventoryItem;

        /// <summary>
        /// <see cref="InventoryItemGuid"/>
        /// </summary>
        private Guid inventoryItemGuid;

        /// <summary>
        /// <see cref="PlantSpeciesGuid"/>
        /// </summary>
        private Guid? plantSpeciesGuid;
        #endregion

        #region Properties

        /// <summary>
        /// Table to which the model belongs
        /// </summary>
        public Tables DatabaseTable => Tables.GroupPlantSpecies;

        /// <summary>
        /// Identifier of the item from the data bse
        /// </summary>
        public Guid Guid
        {
            // The setter is private, so outside code cannot reassign the id that Save uses to load
            // the entity.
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
        /// Count
        /// </summary>
        public int? Count
        {
            get => this.count;
            set
            {
                if (this.count == value)
                    return;

                this.count = value;
                OnPropertyChanged(nameof(Count));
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
        /// Plant species
        /// </summary>
        public Guid? PlantSpeciesGuid
        {
            get => this.plantSpeciesGuid;
            set
            {
                if (this.plantSpeciesGuid == value)
                    return;

                this.plantSpeciesGuid = value;
                OnPropertyChanged(nameof(PlantSpeciesGuid));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Saves the model to the given repository
        /// </summary>
        public async Task Save(TableColumn column, IRepository repository, System.Collections.Generic.List<InventoryItemTableDto> duplicateItems, bool autoUpdateInspectionDate)
        {
            // Only columns of the group-species table can be saved through this row. Any other
            // column throws before anything is loaded.
            if (column.DatabaseTable != Tables.GroupPlantSpecies)
                throw new InvalidOperationException("This item cannot be saved.");

            // The inventory item is read by InventoryItemGuid, and the group-species entity by
            // this row's Guid.
            var item = await repository.GetAsync<InventoryItem>(InventoryItemGuid);
            var value = await repository.GetAsync<InventoryItemGroupSpecies>(Guid);

            // The write happens only when both records exist and the entity and the loaded item
            // are the item shown in the row, compared through InventoryItem.Guid. Otherwise the
            // method returns without saving.
            if (item != null && value != null && InventoryItem.Guid == value.InventoryItemGuid && item.Guid == InventoryItem.Guid)
            {
                // Update the model
                var dtoProperty = GetType().GetPropertyInfo(column.DatabaseColumnName);
                // Both sides are looked up by the column's DatabaseColumnName, so the names must
                // match: a "Count" column reads this Count and writes the entity's Count. A name
                // missing on either side skips the save.
                var modelProperty = value.GetType().GetPropertyInfo(column.DatabaseColumnName);

                if (dtoProperty != null && dtoProperty.CanRead &&
                    modelProperty != null && modelProperty.CanWrite)
                {
                    var val = dtoProperty.GetValue(this);
                    // A null is not written to a required column, but the save below still runs.
                    if (column.IsRequired == false || val != null)
                    {
                        value.SetPropertyValue(modelProperty, val);
                    }

                    // The inspector and date are stamped only when the context reports pending
                    // changes, so an unchanged value does not restamp them.
                    if (autoUpdateInspectionDate && repository.Context.HasChanges())
                    {
                        item.Inspector = Program.Settings.Inspector;
                        item.InspectionDate = DateTime.Now;
                    }

                    // Save to database
                    await repository.SaveAsync();

                    // The saved item is mapped as its base type onto the row's InventoryItem, so
                    // the table shows the updated inspection values.
                    item.MapTo(item.GetType().BaseType, InventoryItem, InventoryItem.GetType());
                }
            }

        }

        /// <summary>
        /// Mapping of parts of the id type from the database to values in the model
        /// </summary>
        public static GroupPlantSpeciesTableDto FromDataRow(DataRow row, System.Collections.Generic.IList<IDataItem> columns, bool trimTime = false)
        {
            var result = new GroupPlantSpeciesTableDto();

            foreach (DataColumn datacolumn in row.Table.Columns)
            {
                // Columns are matched by exact alias. A result column with no descriptor, or whose
                // descriptor belongs to another table, is ignored, so a row joined from several
                // tables fills only this table's properties.
                var column = columns.Where(x => x.DatabaseAlias == datacolumn.ColumnName).FirstOrDefault();

                if (column != null &&
                    column.DatabaseTable == Tables.GroupPlantSpecies)
                {
                    var instance = result;
                    var propertyInfo = column.ValuePropertyInfo;

                    if (instance != null && propertyInfo != null && propertyInfo.CanWrite)
                    {
                        var value = row[datacolumn].ConvertDbValue(propertyInfo);

                        // With trimTime set, a date-time value is cut to midnight of its day, so
                        // 14:35 becomes 00:00 on the same date. A nullable DateTime that holds a
                        // value also passes this test.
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
