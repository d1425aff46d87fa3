namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
    /// <summary>
    /// Enum will be set by the Detail viewmodel, when a parent is selected the content should be either a Component (when it is dead tree) or a SubTable.
    /// 
    /// Otherwise for example with an empty list or with a single tree selection Single type is obliged.
    /// </summary>
    public enum BasicViewContentTypes
    {
        /// <summary>
        /// default empty single view
        /// </summary>
        Empty,

        /// <summary>
        /// part of table but nothing selected in table
        /// </summary>
        NothingSelected,

        /// <summary>
        /// not part of table to be shown as single inventoryitem
        /// </summary>
        InventoryItem
    }
}
