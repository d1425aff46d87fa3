/*
 * Enumerations for inventory item kinds, record change states, entity kinds and image sizes. Each
 * member's value is its position from zero, so inserting or reordering members shifts every later
 * value.
 */
namespace iSiMAN5.Data.Models
{
    /// <summary>
    /// Defines type of the inventory item
    /// </summary>
    public enum InventoryItemTypes
    {
        Tree,
        TreeGroup,
        Shrub,
        ShrubGroup
    }

    /// <summary>
    /// Kinds of change; unlike RecordStates, these also cover adding, restoring, importing and
    /// synchronizing.
    /// </summary>
    public enum EntityState
    {
        Added,
        Modified,
        Deleted,
        Archived,
        ParentRemoved,
        Restored,
        Imported,
        Synchronized
    }

    /// <summary>
    /// Defines type of the entity
    /// </summary>
    public enum EntityType
    {
        Tree,
        TreeGroup,
        Shrub,
        ShrubGroup,
        TreePathogen,
        InventoryItemGroupSpecies,
        Udf,
        InventoryItemNote,
        Work
    }

    /// <summary>
    /// Defines quality of retrieved images
    /// </summary>
    public enum ImageQuality
    {
        Small,
        Medium,
        Large,
        Full
    }
}
