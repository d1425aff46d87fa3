/*
 * Holds one work record as a bindable row whose setters return early on an unchanged value and
 * otherwise raise a change notification, so the grid only reacts to real edits. FromDataRow fills
 * a new row from a query result by matching result columns to column definitions through their
 * alias. Save goes the other way for a single edited column: it loads the tree and the work
 * entity, copies that one property across by reflection, and commits. It then copies the tree
 * entity's state back onto the InventoryItem row object. Clone copies all properties onto a new
 * instance through MapTo.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static iSiMAN5.App.Controls.TableColumn;
using static iSiMAN5.Data.Models.Base.RecordStates;
using static CalroNia.Wpf.Extensions.ConversionExtensions;

namespace iSiMAN5.App.Model.Dto.TableView
{
    /// <summary>
    /// A row of the work table view; the alert flag, the reflection-based save and the row loading
    /// all rely on the property names here matching the database column names.
    /// </summary>
    public class WorkTableDto : NotifyPropertyChangedBase, ITableViewDto
    {
        private Guid guid;
        private DateTime createdDate;
        private DateTime? doneDate;
        private DateTime? plannedDate;
        private DateTime? acceptanceDate;
        private string author;
        private string acceptor;
        private string worker;
        private decimal? timeRequirements;
        private decimal? quantity;
        private decimal? cost;
        private string account;
        private string comments;
        private int? repetition;
        private string geoTags;

        /// <summary>
        /// Row object of the tree this work belongs to; Save reads its Guid and overwrites its
        /// values afterwards, so it must be set before Save is called.
        /// </summary>
        private InventoryItemTableDto inventoryItem;
        /// <summary>
        /// Key that Save uses to load the tree entity; it is kept apart from the InventoryItem row
        /// object.
        /// </summary>
        private Guid inventoryItemGuid;
        private Guid? technologyGuid;
        private Guid? priorityGuid;
        private Guid? executionGuid;
        private Guid? toolAdviceGuid;
        private Guid? accessGuid;
        private Guid? workLimitationsGuid;

        /// <summary>
        /// Save and FromDataRow only handle columns whose table matches this value.
        /// </summary>
        public Tables DatabaseTable => Tables.TreeWork;

        /// <summary>
        /// True while no done date is set, so unfinished work is flagged in the grid.
        /// </summary>
        public bool RowAlert => !DoneDate.HasValue;

        public Guid Guid
        {
            get
            {
                return guid;
            }
            private set
            {
                if (guid == value)
                {
                    return;
                }
                guid = value;
                OnPropertyChanged();
            }
        }

        [RequiredLocalized]
        public DateTime CreatedDate
        {
            get
            {
                return createdDate;
            }
            set
            {
                if (DateTime.Equals(createdDate, value))
                {
                    return;
                }
                createdDate = value;
                OnPropertyChanged();
            }
        }

        public DateTime? DoneDate
        {
            get
            {
                return doneDate;
            }
            set
            {
                if (Nullable.Equals(DoneDate, value))
                {
                    return;
                }
                doneDate = value;
                // RowAlert is computed from DoneDate and has no setter of its own, so it must be
                // announced here or the flag would stay stale after the date is entered or
                // cleared.
                OnPropertyChanged(nameof(RowAlert));
                OnPropertyChanged();
            }
        }

        public DateTime? PlannedDate
        {
            get
            {
                return plannedDate;
            }
            set
            {
                if (Nullable.Equals(PlannedDate, value))
                {
                    return;
                }
                plannedDate = value;
                OnPropertyChanged();
            }
        }

        public DateTime? AcceptanceDate
        {
            get
            {
                return acceptanceDate;
            }
            set
            {
                if (Nullable.Equals(AcceptanceDate, value))
                {
                    return;
                }
                acceptanceDate = value;
                OnPropertyChanged();
            }
        }

        public string Author
        {
            get
            {
                return author;
            }
            set
            {
                // Ordinal comparison, so a change of letter case counts as an edit, and null and
                // an empty string are treated as different values.
                if (String.Equals(author, value, StringComparison.Ordinal))
                {
                    return;
                }
                author = value;
                OnPropertyChanged();
            }
        }

        public string Acceptor
        {
            get
            {
                return acceptor;
            }
            set
            {
                if (String.Equals(acceptor, value, StringComparison.Ordinal))
                {
                    return;
                }
                acceptor = value;
                OnPropertyChanged();
            }
        }

        public string Worker
        {
            get
            {
                return worker;
            }
            set
            {
                if (String.Equals(worker, value, StringComparison.Ordinal))
                {
                    return;
                }
                worker = value;
                OnPropertyChanged();
            }
        }

        public decimal? TimeRequirements
        {
            get
            {
                return timeRequirements;
            }
            set
            {
                if (Nullable.Equals(TimeRequirements, value))
                {
                    return;
                }
                timeRequirements = value;
                OnPropertyChanged();
            }
        }

        [RequiredLocalized]
        public decimal? Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                if (Nullable.Equals(Quantity, value))
                {
                    return;
                }
                quantity = value;
                OnPropertyChanged();
            }
        }

        public decimal? Cost
        {
            get
            {
                return cost;
            }
            set
            {
                if (Nullable.Equals(Cost, value))
                {
                    return;
                }
                cost = value;
                OnPropertyChanged();
            }
        }

        public string Account
        {
            get
            {
                return account;
            }
            set
            {
                if (String.Equals(account, value, StringComparison.Ordinal))
                {
                    return;
                }
                account = value;
                OnPropertyChanged();
            }
        }

        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                if (String.Equals(comments, value, StringComparison.Ordinal))
                {
                    return;
                }
                comments = value;
                OnPropertyChanged();
            }
        }

        public int? Repetition
        {
            get
            {
                return repetition;
            }
            set
            {
                if (Nullable.Equals(Repetition, value))
                {
                    return;
                }
                repetition = value;
                OnPropertyChanged();
            }
        }

        public string GeoTags
        {
            get
            {
                return geoTags;
            }
            set
            {
                if (String.Equals(geoTags, value, StringComparison.Ordinal))
                {
                    return;
                }
                geoTags = value;
                OnPropertyChanged();
            }
        }

        public InventoryItemTableDto InventoryItem
        {
            get
            {
                return inventoryItem;
            }
            set
            {
                // Uses object.Equals, so assigning another instance that is not equal still raises
                // a notification even when it describes the same tree.
                if (object.Equals(inventoryItem, value))
                {
                    return;
                }
                inventoryItem = value;
                OnPropertyChanged();
            }
        }

        public Guid InventoryItemGuid
        {
            get
            {
                return inventoryItemGuid;
            }
            set
            {
                if (inventoryItemGuid == value)
                {
                    return;
                }
                inventoryItemGuid = value;
                OnPropertyChanged();
            }
        }

        [RequiredLocalized]
        public Guid? TechnologyGuid
        {
            get
            {
                return technologyGuid;
            }
            set
            {
                if (Nullable.Equals(TechnologyGuid, value))
                {
                    return;
                }
                technologyGuid = value;
                OnPropertyChanged();
            }
        }

        [RequiredLocalized]
        public Guid? PriorityGuid
        {
            get
            {
                return priorityGuid;
            }
            set
            {
                if (Nullable.Equals(PriorityGuid, value))
                {
                    return;
                }
                priorityGuid = value;
                OnPropertyChanged();
            }
        }

        public Guid? ExecutionGuid
        {
            get
            {
                return executionGuid;
            }
            set
            {
                if (Nullable.Equals(ExecutionGuid, value))
                {
                    return;
                }
                executionGuid = value;
                OnPropertyChanged();
            }
        }

        public Guid? ToolAdviceGuid
        {
            get
            {
                return toolAdviceGuid;
            }
            set
            {
                if (Nullable.Equals(ToolAdviceGuid, value))
                {
                    return;
                }
                toolAdviceGuid = value;
                OnPropertyChanged();
            }
        }

        public Guid? AccessGuid
        {
            get
            {
                return accessGuid;
            }
            set
            {
                if (Nullable.Equals(AccessGuid, value))
                {
                    return;
                }
                accessGuid = value;
                OnPropertyChanged();
            }
        }

        public Guid? WorkLimitationsGuid
        {
            get
            {
                return workLimitationsGuid;
            }
            set
            {
                if (Nullable.Equals(WorkLimitationsGuid, value))
                {
                    return;
                }
                workLimitationsGuid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes back only the property named by the column, then saves, applies any
        /// auto-archiving and refreshes the row's tree. autoUpdateInspectionDate stamps the tree
        /// with the configured inspector and the current time when the save holds changes.
        /// </summary>
        public async Task Save(TableColumn column, IRepository repository, List<InventoryItemTableDto> duplicateItems, Boolean autoUpdateInspectionDate)
        {
            // Columns of other tables belong to other row types, so they are rejected here and not
            // skipped.
            if (column.DatabaseTable != Tables.TreeWork)
            {
                throw new InvalidOperationException("This item cannot be saved.");
            }

            // If either entity is missing, or the work now points to another tree, the method
            // returns without saving anything.
            var inventoryItem = await repository.GetAsync<Data.Models.InventoryItem>(InventoryItemGuid);
            var work = await repository.GetAsync<Data.Models.Work>(Guid);

            if (inventoryItem != null && work != null && inventoryItem.Guid == work.InventoryItemGuid && InventoryItem.Guid == inventoryItem.Guid)
            {
                // The property is looked up on both sides by the column's database name. If the
                // DTO has no readable property or the entity has no writable one with that name,
                // the whole save is skipped.
                var sourceProperty = GetType().GetPropertyInfo(column.DatabaseColumnName);
                var targetProperty = work.GetType().GetPropertyInfo(column.DatabaseColumnName);

                if (sourceProperty != null && sourceProperty.CanRead && targetProperty != null && targetProperty.CanWrite)
                {
                    var value = sourceProperty.GetValue(this);

                    // A required column with a null value leaves the entity unchanged, but the
                    // steps below still run. For example, clearing Quantity keeps the stored
                    // quantity, and SaveAsync still commits any other pending change.
                    if (!column.IsRequired || value != null)
                    {
                        work.SetPropertyValue(targetProperty, value);
                    }

                    // A worker name typed in the cell is added to the project's worker list so it
                    // can be picked later.
                    if (column.DatabaseColumnName == nameof(Worker))
                    {
                        var projectGuid = inventoryItem.ProjectGuid;
                        var worker = value as String;

                        // Empty names are never stored as workers.
                        if (worker != null && !String.IsNullOrEmpty(worker))
                        {
                            // Exact name match within the tree's project; the same name in another
                            // project still gets its own entry.
                            if (repository.GetQueryable<Worker>().FirstOrDefault(x => x.ProjectGuid == projectGuid && x.Name == worker) == null)
                            {
                                // Inserted before SaveAsync below, so the new worker is committed
                                // in the same save as the cell value.
                                repository.Insert(new Worker() { ProjectGuid = projectGuid, Name = worker });
                            }
                        }
                    }

                    // Set before the save but acted on after it, because the state change runs as
                    // a separate query.
                    var archive = false;

                    // Auto-archiving applies only to a single tree in the Active state whose
                    // work has a done date and whose technology has AutoArchive set. Trees that
                    // are already archived or in another state are never touched.
                    if (inventoryItem.IsSingle && inventoryItem.RecordState == Active)
                    {
                        if (work.DoneDate.HasValue && work.Technology.AutoArchive)
                        {
                            // The felling date is stored as text in the current culture's short
                            // date pattern, not as a DateTime.
                            inventoryItem.FellingDate = work.DoneDate.Value.ToString("d");
                            archive = true;
                        }
                    }

                    // HasChanges is checked before the stamp is made. A save that changes nothing
                    // leaves the inspector and inspection date as they were, and when the stamp is
                    // made it goes into the same save.
                    if (autoUpdateInspectionDate && repository.Context.HasChanges())
                    {
                        inventoryItem.Inspector = Program.Settings.Inspector;
                        inventoryItem.InspectionDate = DateTime.Now;
                    }

                    // Commits the cell value, any new worker, the felling date and the inspection
                    // stamp together.
                    await repository.SaveAsync();

                    if (archive)
                    {
                        // Runs only after the save so that the felling date is already stored when
                        // the state changes. The entity's RecordState is then set by hand so the
                        // copy below carries the new state.
                        await repository.Database.Queries.InventoryItemChangeState(new List<Guid>() { inventoryItem.Guid }, Archived);
                        inventoryItem.RecordState = Archived;
                    }

                    // Copies the base-type properties of the loaded tree onto the row's
                    // InventoryItem, so the grid shows the new felling date, inspection data and
                    // state without reloading.
                    inventoryItem.MapTo(inventoryItem.GetType().BaseType, InventoryItem, InventoryItem.GetType());
                }
            }
        }

        public WorkTableDto Clone()
        {
            // Filled through MapTo rather than by copying fields one by one, so a new property is
            // included as long as MapTo handles it.
            var clone = new WorkTableDto();
            this.MapTo(clone);
            return clone;
        }

        /// <summary>
        /// Builds a row from one result row. Each result column is matched to a definition by
        /// DatabaseAlias, and only TreeWork definitions with a writable property are used. With
        /// trimTime set, DateTime values keep their date and lose the time of day.
        /// </summary>
        public static WorkTableDto FromDataRow(DataRow row, IList<IDataItem> columns, Boolean trimTime = false)
        {
            var item = new WorkTableDto();

            foreach (DataColumn dataColumn in row.Table.Columns)
            {
                // If several definitions share an alias, the first one wins. Result columns
                // without a definition are ignored, so their properties keep their defaults.
                var column = columns.Where(x => x.DatabaseAlias == dataColumn.ColumnName).FirstOrDefault();

                if (column != null && column.DatabaseTable == Tables.TreeWork)
                {
                    var sourceObject = item as Object;
                    var targetProperty = column.ValuePropertyInfo;

                    if (sourceObject != null && targetProperty != null && targetProperty.CanWrite)
                    {
                        // The raw database value is converted for the type of the target property
                        // before it is assigned.
                        var value = row[dataColumn].ConvertDbValue(targetProperty);

                        if (trimTime && value is DateTime time)
                        {
                            value = time.Date;
                        }

                        // The value is written through the definition's property info and not by
                        // name, so the definition decides which property receives it.
                        sourceObject.SetPropertyValue(targetProperty, value);
                    }
                }
            }

            return item;
        }
    }
}
