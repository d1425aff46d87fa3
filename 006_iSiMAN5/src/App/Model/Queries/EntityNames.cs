/*
 * Ids of the query model's entities. Ids starting with D_ or L_ are table names (matched against
 * the loaded tables); the others group sub-entities or extra attributes.
 */
namespace iSiMAN5.App.Model.Queries
{
    public static class EntityNames
    {
        public const string ENTITY_D_PROJECT = "D_Project";
        public const string ENTITY_D_INVENTORY_ITEM = "D_InventoryItem";
        public const string ENTITY_D_INVENTORY_ITEM_GROUP_SPECIES = "D_InventoryItemGroupSpecies";
        public const string ENTITY_D_TREE_PATHOGEN = "D_TreePathogen";
        public const string ENTITY_D_UDF_DATA = "D_UdfData";
        public const string ENTITY_D_WORK = "D_Work";
        public const string ENTITY_D_WORK_ORDER = "D_WorkOrder";
        public const string ENTITY_INVENTORY_ITEM = "InventoryItem";
        public const string ENTITY_INVENTORY_ITEM_LOOKUPTABLES = "InventoryItemLookuptables";
        public const string ENTITY_LEVELS = "Levels";
        public const string ENTITY_TREE_WORK = "TreeWork";
        public const string ENTITY_UDF = "Udfs";
    }

    /// <summary>
    /// Id prefixes of extra attributes; "Udf" is the table part the database's lookup list reads
    /// as a UDF settings Guid.
    /// </summary>
    public static class ExtraAttributeNames
    {
        public static class Notes
        {
            public const string ENTITY_NAME = "Notes";
        }

        public static class UDFS
        {
            public const string ENTITY_NAME = "Udf";
        }
    }
}
