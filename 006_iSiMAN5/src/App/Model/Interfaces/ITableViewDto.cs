namespace iSiMAN5.App.Model.Interfaces
{
    using iSiMAN5.App.Controls;
    using iSiMAN5.App.Model.Dto.TableView;
    using iSiMAN5.Data.Repositories;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Internal interface that is an amendment to the InventoryItemTableDto and should be implemented/extended in different tableview dtos representing
    /// different data for the table views.
    /// </summary>
    interface ITableViewDto
    {
        /// <summary>
        /// Method used to save the changes of the table view column to the specific database table.
        /// </summary>
        /// <param name="column">The column that should be used to find the value that should be changed within the database.</param>
        /// <param name="repository">The repository of the active database</param>
        /// <param name="duplicateItems">The list of duplicate rows within this tableview that have been accidentally changed by the user and should be excluded from this database insert (updates themselves).</param>
        /// <param name="autoUpdateInspectionDate">When true the DateInspection column fieldis also updated to the current datetime when value column changes as well.</param>
        /// <returns></returns>
        Task Save(TableColumn column, IRepository repository, List<InventoryItemTableDto> duplicateItems, bool autoUpdateInspectionDate);

        /// <summary>
        /// The specific database table this class has connected itself to.
        /// </summary>
        TableColumn.Tables DatabaseTable { get; }

        /// <summary>
        /// Value used for identifying which table of inventoryitem this represents.
        /// </summary>
        System.Guid Guid { get; }

        /// <summary>
        /// The InventoryItem this data class is linked to.
        /// </summary>
        InventoryItemTableDto InventoryItem { get; }
    }
}
