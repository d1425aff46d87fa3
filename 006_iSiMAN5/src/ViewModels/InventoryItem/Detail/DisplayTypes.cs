namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    /// <summary>
    /// Detail viewmodel signals through <see cref="TableView.InventoryItemsDetailEventArgs.DisplayType"/> wether a tree or node selection is made or a dead tree.
    /// </summary>
    /// <remarks>
    /// Based on that the DetailViewmodel either shows a specific page for a single inventory item that can not be shown within a table or
    /// detail information for that row that is represents by a parent or mother row. (as subtable)
    /// </remarks>
    public enum DisplayTypes
    {
        /// <summary>
        /// Display dead tree and is a single (non-table) item
        /// </summary>
        Single,

        /// <summary>
        /// Display subtables because of child/parent selection in a table.
        /// </summary>
        Subtables
    }
}
