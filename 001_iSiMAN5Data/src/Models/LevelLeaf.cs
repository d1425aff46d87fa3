/*
 * Names of the V_LevelLeaf view, which the schema scripts create: one row for a level (the leaf,
 * LeafGuid) and each level above it, with that level's columns, its LevelSettingsGuid and Depth.
 */
namespace iSiMAN5.Data.Models
{
    public static class LevelLeaf
    {
        public const string TABLE_NAME = "V_LevelLeaf";
        public const string DEF_LeafGuid = "LeafGuid";
    }
}
